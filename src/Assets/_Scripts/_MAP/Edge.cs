using UnityEngine;

[ExecuteInEditMode]
public class Edge : MonoBehaviour {

	public float maxSpeed = 80f;			//max speed of the edge
	public int priority;					//this is the priority of the intersection - the lower the value the more rights it has (-1 means that there is no priority)
	public string intersectionGroup;		//this is the name of the intersection d- if the intersection doesn't have a name it will be empty
	public bool closed;						//this is whether the edge is closed for driving on	- has no visual effect at the moment
	public bool blocked;					//this is whether the node is blocked and needs to be drirven around - the car will find another pass for driving
	public float width=2f;					//this is the width of the edge (usually the width of the road)

	public bool DELETE_EDGE;				//this is a button that can be used to delete an edge

	public bool SPLIT_EDGE;					//this is whether the edge will be split into two

	public bool cars=true;					//whether this edge is open for cars
	public bool largeVehicles=true;			//whether this egde is open for large vehicles
	public bool pedestrians=true;			//whether this edge is open for pedestrians
	public bool bicycles=true;				//whether this edge is open for bicycles
	public bool trams=true;					//whether this edge is open for trams
	public bool rightParking=false;			//whether cars try to park on the right or on the left side of this edge (only for vehicles)

	public DirectionLabel direction;		//direction of the edge (left, straight or right) - part of the finite state automata
	public Mesh leftArrow;					//this mesh is used to indicate that the edge turns left
	public Mesh rightArrow;
	private Mesh original;

	[HideInInspector]
	public int index;						//index of the edge
	[HideInInspector]
	public CompiledGraph graph;				//the compiled graph

	public Material blockedMat;				//this material indicates that the edge is blocked
	public Material normalMat;				//this material is the normal material for an edge
	public Material intersectionMat;		//this material indicates that this edge is an intersection
	public Material whiteMat;				//the material for indicating that the intersection has priority 0 or priority 1
	public Material greenMat;				//the material for indicating the priority 2
	public Material yellowMat;				//the material for indicating the priority 3
	public Material redMat;					//the material for indicating the priority 4
	public Material magentaMat;				//the material for indicating the priority 5
	public Material cyanMat;				//the material for indicating the priority 6
	public Material blackMat;				//the material for indicating the priority 7

	private static int nodeIndex;
	private static bool positionNodeNextUpdate;
	private static Vector3 myPos;

	public float length=-1f;				//length of the edge
	// Use this for initialization
	//this method initialises all variables with values from the compiled graph
	void Start () {
		priority = graph.GetPriority(index);
		maxSpeed = graph.GetMaxSpeed(index);
		intersectionGroup = graph.GetIntersectionGroup(index);
		closed = graph.IsEdgeClosed(index);
		blocked = graph.IsEdgeBlocked(index);
		width = graph.GetEdgeWidth(index);

		cars = graph.AllowsVehicleType(index, VehicleType.Car);
		largeVehicles = graph.AllowsVehicleType(index, VehicleType.LargeVehicle);
		pedestrians = graph.AllowsVehicleType(index, VehicleType.Pedestrians);
		bicycles = graph.AllowsVehicleType(index, VehicleType.Bicycle);
		trams = graph.AllowsVehicleType(index, VehicleType.Tram);
		rightParking = graph.IsRightParking(index);
		direction = graph.GetEdgeDirection (index);

		original = GetComponent<MeshFilter> ().sharedMesh;

		/*******************************************************
		 * the edge object now gets a new transform and shape  *
		 * the object is positioned in the middle of both nodes and looks at the goal node
		 */
		length = (graph.GetGoalNodePosition (index) - graph.GetStartNodePosition (index)).magnitude;
		Vector3 posEdge = (((graph.GetGoalNodePosition (index) - graph.GetStartNodePosition (index)) / 2f)) + graph.GetStartNodePosition (index);
		transform.position = posEdge;
		transform.LookAt (graph.GetGoalNodePosition (index));

		//set norma material and change that later if needed
		GetComponent<Renderer> ().material = normalMat;

		if (direction == DirectionLabel.Left) {

			GetComponent<MeshFilter> ().sharedMesh = leftArrow;

		} 
		if (direction == DirectionLabel.Right) {

			GetComponent<MeshFilter> ().sharedMesh = rightArrow;

		}
		if (direction == DirectionLabel.Straight) {

			GetComponent<MeshFilter> ().sharedMesh = original;

		}
		//mark blocked edges
		if (blocked) {
			GetComponent<Renderer> ().material = blockedMat;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (direction == DirectionLabel.Left) {

			GetComponent<MeshFilter> ().sharedMesh = leftArrow;

		} 
		if (direction == DirectionLabel.Right) {

			GetComponent<MeshFilter> ().sharedMesh = rightArrow;

		}
		if (direction == DirectionLabel.Straight) {

			GetComponent<MeshFilter> ().sharedMesh = original;

		}

		GetComponent<Renderer>().material = normalMat;
		//mark intersections - black, red u.s.w. is the priority
		if (!string.IsNullOrEmpty (intersectionGroup)) {
			GetComponent<Renderer> ().sharedMaterial = intersectionMat;
		}
		//intersection
		if (!string.IsNullOrEmpty (intersectionGroup)) {
			GetComponent<Renderer> ().sharedMaterial = intersectionMat;
			switch (graph.GetPriority (index)) {
			case 0:
				GetComponent<Renderer> ().sharedMaterial = whiteMat;
				break;
			case 1:
				GetComponent<Renderer> ().sharedMaterial = whiteMat;
				break;
			case 2:
				GetComponent<Renderer> ().sharedMaterial = greenMat;
				break;
			case 3:
				GetComponent<Renderer> ().sharedMaterial = yellowMat;
				break;
			case 4:
				GetComponent<Renderer> ().sharedMaterial = redMat;
				break;
			case 5:
				GetComponent<Renderer> ().sharedMaterial = magentaMat;
				break;
			case 6:
				GetComponent<Renderer> ().sharedMaterial = cyanMat;
				break;
			case 7:
				GetComponent<Renderer> ().sharedMaterial = blackMat;
				break;
			}
		}
		//mark blocked edges
		if (blocked) {
			GetComponent<Renderer> ().material = blockedMat;
		}
		//set changed values for graph edge
		graph.SetPriority (index, priority);
		graph.SetMaxSpeed (index, maxSpeed);
		graph.SetIntersectionGroup (index, intersectionGroup);
		graph.SetEdgeClosed (index, closed);
		graph.SetEdgeBlocked (index, blocked);
		graph.SetEdgeWidth (index, width);

		graph.SetAllowsVehicleType (index, VehicleType.Car, cars);
		graph.SetAllowsVehicleType (index, VehicleType.LargeVehicle, largeVehicles);
		graph.SetAllowsVehicleType (index, VehicleType.Pedestrians, pedestrians);
		graph.SetAllowsVehicleType (index, VehicleType.Bicycle, bicycles);
		graph.SetAllowsVehicleType (index, VehicleType.Tram, trams);
		graph.SetRightParking (index, rightParking);

		//set new transforms for geometry
		length = (graph.GetGoalNodePosition (index) - graph.GetStartNodePosition (index)).magnitude;
		graph.SetEdgeLength (index, length);
		Vector3 posEdge = (((graph.GetGoalNodePosition (index) - graph.GetStartNodePosition (index)) / 2f)) + graph.GetStartNodePosition (index);
		transform.position = posEdge;
		graph.SetEdgeDirection (index, direction);
		transform.LookAt (graph.GetGoalNodePosition (index));

		//delte button
		if (DELETE_EDGE) {
			graph.DeleteEdge (index, true);
		}


		if (positionNodeNextUpdate) {
			positionNodeNextUpdate = false;
			Node n = FindNodeInScene (nodeIndex);
			n.transform.position = myPos;
		}

		if (SPLIT_EDGE) {
			SPLIT_EDGE = false;
			Node n = FindNodeInScene (graph.GetStartNode (index));
			if (n != null) {
				myPos = transform.position;
				graph.ExtendNode (n.index, n);
				graph.AddEdge (graph.GetNodeCount () - 1, graph.GetGoalNode (index), false, this);
				graph.DeleteEdge (index, true);
				nodeIndex = graph.GetNodeCount() - 1;
				positionNodeNextUpdate = true;
			}
		}
	}

	//helper function
	private Node FindNodeInScene(int nodeIndex) {
		GameObject[] nodeObjects = GameObject.FindGameObjectsWithTag("Node");

		foreach (GameObject g in nodeObjects) {
			Node n = g.GetComponent<Node> ();
			if (n != null) {
				if (n.index == nodeIndex) {
					return n;
				}
			}
		}
		return null;
	}



	void OnDrawGizmos () {
		
	}
}
