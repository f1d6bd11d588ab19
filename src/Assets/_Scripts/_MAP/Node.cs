using UnityEngine;

[ExecuteInEditMode]
public class Node : MonoBehaviour {

	[HideInInspector]
	public int index=-1;							//index of the node
	[HideInInspector]
	public CompiledGraph graph;						//compiled graph

	/* do not delete these bools in unity editor!
	 * they are used to spawn new node in the editor of unity during play mode and scene*/
	public bool DELETE_NODE;
	public bool DEL_AND_CONNECT;
	public bool CONNECT_NODE;
	public bool EXTEND_NODE;

	public bool stopSign;							//does this node has a stop sign - means that vehicles have to stop at this node
	public bool stopStation;						//does this node has a stop station - means that vehicle have to stop here for passenger exchange
	public bool open=true;							//is this node open for driving
	public string nodeGroup;						//group name - not used but can be used as alternative for priority in intersections
	public float stopStationTime=10f;				//time for the stop at the stop station in seconds
	public string objectiveID;						//name for the objective node for passengers - passenger vehicles will only stop at nodes that have the same id as the destination id of the passenger
	private Edge incoming;							//one of the incoming edges - used for material assignment

	// Use this for initialization
	//update the transform position of the node and check for an existing sign (stop sign or station sign - indicator for the centainty of interaction with the passenger system)
	void Start () {
		open = graph.IsNodeOpen (index);
		stopSign = graph.NodeHasStopSign (index);
		stopStation = graph.IsStopStation (index);
		stopStationTime = graph.GetNodeStopStationTime (index);

		transform.position = graph.GetNodePosition (index);
		nodeGroup = graph.GetNodeGroup (index);
		objectiveID = graph.GetObjectiveID (index);
		FixPosition ();
		incoming = FindIncomingInScene ();
	}

	//this method is always checked to change the editor behaviour
	void Update () {

		FixPosition ();

		//update variables in graph component
		if (index >= 0) {
			graph.SetNodeOpen(index, open);
			graph.SetNodeHasStopSign (index, stopSign);
			graph.SetStopStation (index, stopStation);
			graph.SetNodeStopStationTime(index, stopStationTime);
			graph.SetNodePosition (index, transform.position);
			graph.SetNodeGroup(index, nodeGroup);
			graph.SetObjectiveID (index, objectiveID);
		}
		//set material according to the incoming edge in editor
		if (incoming != null)
			GetComponent<Renderer> ().sharedMaterial = incoming.GetComponent<Renderer> ().sharedMaterial;

		//spawn new node in the middle of the edge with the index of the incoming node - reset the connections
		if (EXTEND_NODE) {
			EXTEND_NODE = false;
			graph.ExtendNode (index, this);
			GameObject newNodeObj = null;

			GameObject[] nodeObjects = GameObject.FindGameObjectsWithTag ("Node");
			foreach (GameObject g in nodeObjects) {
				if (newNodeObj == null || newNodeObj.GetComponent<Node> ().index < g.GetComponent<Node>().index) {
					newNodeObj = g;
				}
			}
		}
		//delete button
		if (DELETE_NODE) {
			graph.DeleteNode (index, true);
		}

		//save connections first, delete node, delte edges outgoing and incoming and draw edges to the remaining nodes - replaces both edges
		if (DEL_AND_CONNECT) {
			DEL_AND_CONNECT = false;
		
			if (graph.GetIncomingEdges (index).Count > 0 && graph.GetOutgoingEdges (index).Count > 0) {
				Edge et = FindOutgoingInScene ();
				graph.AddEdge(graph.GetStartNode(graph.GetIncomingEdges(index)[0]), graph.GetGoalNode(graph.GetOutgoingEdges(index)[0]), false, et==null?FindIncomingInScene():et);
				graph.DeleteNode (index, true);
			}
		}
	}

	void OnDrawGizmos () {
		
	}

	//helper method to get the corresponding edge in the unity scene
	private Edge FindIncomingInScene() {
		if (graph.GetIncomingEdges (index).Count == 0)
			return null;
		GameObject[] edgeObjects = GameObject.FindGameObjectsWithTag("Edge");

		foreach (GameObject g in edgeObjects) {
			Edge e = g.GetComponent<Edge> ();

			if (e != null) {
				if (e.index == graph.GetIncomingEdges(index)[0]) {
					return e;
				}
			}
		}
		return null;
	}
	//same ans above
	private Edge FindOutgoingInScene() {
		GameObject[] edgeObjects = GameObject.FindGameObjectsWithTag("Edge");

		foreach (GameObject g in edgeObjects) {
			Edge e = g.GetComponent<Edge> ();

			if (e != null) {
				if (e.index == graph.GetOutgoingEdges(index)[0]) {
					return e;
				}
			}
		}
		return null;
	}

	//helper method to fit the node on the road
	void FixPosition() {
		Vector3 inpPos = transform.position + Vector3.up * 100f;
		Ray r = new Ray (inpPos, -Vector3.up);
		RaycastHit hit;
		//find surface via raycasting
		if (Physics.Raycast (r, out hit) && hit.collider.tag.Equals("Ground")) {
			Vector3 newPos = transform.position;
			newPos.y = hit.point.y;
			transform.position = newPos;
		}

	}
}
