/*
 * Stores a road and path network as parallel arrays, one set per node and one per edge, where each
 * edge joins a start node to a goal node by index, and keeps them consistent through add, delete,
 * extend and split operations. Queries for incoming edges, outgoing edges, intersection groups,
 * allowed vehicle types and watch lists are built lazily into private caches, which
 * RebuildGeneratedLists clears whenever an edge is added or removed. Intersection logic follows
 * chains of edges sharing a group name to decide which edges conflict, which approach yields, and
 * whether paths cross in the XZ plane.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets Update run in the editor as well, so the node and edge counts shown in the inspector follow
/// edits without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class CompiledGraph : MonoBehaviour {

	public bool editMode = false;
	public float gizmoSize = 0.5f;
	public GameObject edgePrefab;
	public GameObject nodePrefab;
	public bool fixNodeHeights = false;
	public bool drawLines = false, drawPedestriansLines = false, drawGeneralLines = false;
	public float editorRadious = 50;
	public float minEdgeLength = 1.5f;
	public bool DELETE_SHORT_EDGES = false;
	public bool DEL_ALL_SELECTED = false;
	public bool REBUILD_GENERATED_LISTS = false;

	// <HideInInspector> pero accesibles por el compilador en otros assemblies
	[HideInInspector] public float[] n_stopStatioTime;
	/// <summary>
	/// Together with n_stopStatioTime, the n_ arrays are parallel: entry i of each describes node
	/// i, so every resize or removal must treat all of them alike to keep them the same length.
	/// </summary>
	[HideInInspector] public bool[] n_open;
	[HideInInspector] public bool[] n_stopSign;
	[HideInInspector] public bool[] n_stopStation;
	[HideInInspector] public string[] n_objectiveID;
	[HideInInspector] public string[] n_nodeGroup;
	[HideInInspector] public Vector3[] n_position;
	/// <summary>
	/// The e_ arrays are parallel in the same way, per edge; e_start and e_goal hold node indices,
	/// and an edge runs from its start node to its goal node.
	/// </summary>
	[HideInInspector] public int[] e_priority;
	[HideInInspector] public float[] e_maxSpeed;
	[HideInInspector] public string[] e_intersectionGroup;
	/// <summary>
	/// Runtime-only list of vehicles per edge, allocated lazily by GetCarsList; being private and
	/// unmarked, Unity does not serialize it.
	/// </summary>
	List<TrafficVehicle>[] e_carsOnEdge;
	[HideInInspector] public bool[] e_closed;
	[HideInInspector] public bool[] e_blocked;
	[HideInInspector] public float[] e_width;
	[HideInInspector] public bool[] e_rightParking;
	[HideInInspector] public bool[] e_cars;
	[HideInInspector] public bool[] e_largeVehicles;
	[HideInInspector] public bool[] e_pedestrians;
	[HideInInspector] public bool[] e_bicycles;
	[HideInInspector] public bool[] e_trams;
	[HideInInspector] public DirectionLabel[] e_direction;
	[HideInInspector] public int[] e_start;
	[HideInInspector] public int[] e_goal;
	[HideInInspector] public float[] e_length;
	/// <summary>
	/// Snapshot that PositionChanged compares against and then updates.
	/// </summary>
	[HideInInspector] public Vector3 lastPosition;
	[HideInInspector] public float lastRadius;
	/// <summary>
	/// Overwritten every Update from the array lengths.
	/// </summary>
	public int numberOfEdges;
	public int numberOfNodes;

	//Referenced stuff
	List<VehicleType>[] e_allowedVehicleTypes;
	List<int>[] groupEdges;
	List<int>[] n_incoming;
	List<int>[] n_outgoing;

	/// <summary>
	/// Per edge, the other edges of the same intersection group it conflicts with, filled pairwise
	/// by CheckAndAdd.
	/// </summary>
	List<int>[] e_watchList;

	/// <summary>
	/// Grows every edge array by one slot, copying old entries; the new edge gets default values
	/// (false, 0, null, start and goal node 0). The length of e_priority is taken as the edge
	/// count, so all edge arrays must match it.
	/// </summary>
	void ExtendEdges(){
		int newSize = e_priority.Length + 1;
		int[] e_priorityExt = new int[newSize];
		float[] e_maxSpeedExt = new float[newSize];
		string[] e_intersectionGroupExt = new string[newSize];
		bool[] e_closedExt = new bool[newSize];
		bool[] e_blockedExt = new bool[newSize];
		float[] e_widthExt = new float[newSize];
		bool[] e_carsExt = new bool[newSize];
		bool[] e_largeVehiclesExt = new bool[newSize];
		bool[] e_pedestriansExt = new bool[newSize];
		bool[] e_bicyclesExt = new bool[newSize];
		bool[] e_tramsExt = new bool[newSize];
		DirectionLabel[] e_directionExt = new DirectionLabel[newSize];
		bool[] e_rightParkingExt = new bool[newSize];
		int[] e_startExt = new int[newSize];
		int[] e_goalExt = new int[newSize];
		float[] e_lengthExt = new float[newSize];
		List<TrafficVehicle>[] e_carsOnEdgeExt = new List<TrafficVehicle>[newSize];

		for (int i = 0; i < e_priority.Length; i++) {
			e_priorityExt[i] = e_priority[i];
			e_maxSpeedExt[i] = e_maxSpeed[i];
			e_intersectionGroupExt[i] = e_intersectionGroup[i];
			e_closedExt[i] = e_closed[i];
			e_blockedExt[i] = e_blocked[i];
			e_rightParkingExt[i] = e_rightParking[i];
			e_widthExt[i] = e_width[i];
			e_carsExt[i] = e_cars[i];
			e_largeVehiclesExt[i] = e_largeVehicles[i];
			e_pedestriansExt[i] = e_pedestrians[i];
			e_bicyclesExt[i] = e_bicycles[i];
			e_tramsExt[i] = e_trams[i];
			e_directionExt[i] = e_direction[i];
			e_startExt[i] = e_start[i];
			e_goalExt[i] = e_goal[i];
			e_lengthExt[i] = e_length[i];
			// The vehicle lists may not exist yet; the new slot stays null until GetCarsList
			// creates it.
			e_carsOnEdgeExt[i] = e_carsOnEdge != null ? e_carsOnEdge[i] : null;
		}

		e_priority = e_priorityExt;
		e_maxSpeed = e_maxSpeedExt;
		e_intersectionGroup = e_intersectionGroupExt;
		e_closed = e_closedExt;
		e_blocked = e_blockedExt;
		e_rightParking = e_rightParkingExt;
		e_width = e_widthExt;
		e_cars = e_carsExt;
		e_largeVehicles = e_largeVehiclesExt;
		e_pedestrians = e_pedestriansExt;
		e_bicycles = e_bicyclesExt;
		e_trams = e_tramsExt;
		e_direction = e_directionExt;
		e_start = e_startExt;
		e_goal = e_goalExt;
		e_length = e_lengthExt;
		e_carsOnEdge = e_carsOnEdgeExt;
		// Edge-indexed caches are sized to the old count, so they are dropped here and rebuilt on
		// next use.
		RebuildGeneratedLists();
	}

	/// <summary>
	/// Grows every node array by one with defaults. Node caches are not cleared here;
	/// GetIncomingEdges and GetOutgoingEdges notice the changed node count and reallocate.
	/// </summary>
	void ExtendNodes(){
		int newSize = n_stopStatioTime.Length + 1;
		float[] n_stopStatioTimeExt = new float[newSize];
		bool[] n_openExt = new bool[newSize];
		bool[] n_stopSignExt = new bool[newSize];
		bool[] n_stopStationExt = new bool[newSize];
		Vector3[] n_positionExt = new Vector3[newSize];
		string[] n_nodeGroupExt = new string[newSize];
		string[] n_objectiveIDExt = new string[newSize];

		for (int i = 0; i < n_stopStatioTime.Length; i++) {
			n_stopStatioTimeExt[i] = n_stopStatioTime[i];
			n_openExt[i] = n_open[i];
			n_stopSignExt[i] = n_stopSign[i];
			n_stopStationExt[i] = n_stopStation[i];
			n_positionExt[i] = n_position[i];
			n_nodeGroupExt[i] = n_nodeGroup[i];
			n_objectiveIDExt[i] = n_objectiveID[i];
		}

		n_stopStatioTime = n_stopStatioTimeExt;
		n_open = n_openExt;
		n_stopSign = n_stopSignExt;
		n_stopStation = n_stopStationExt;
		n_position = n_positionExt;
		n_nodeGroup = n_nodeGroupExt;
		n_objectiveID = n_objectiveIDExt;
	}

	/// <summary>
	/// Removes a node, its edges, and its slot, then renumbers edge endpoints. Indices outside the
	/// node range are ignored.
	/// </summary>
	public void DeleteNode(int index, bool refresh){
		if(index < 0 || index >= n_position.Length){
			return;
		}

		// Walks backward so that deleting edge i only shifts edges already visited; a forward walk
		// would skip the edge that slides into slot i.
		for(int i = e_length.Length - 1; i >= 0; i--){
			if(e_start[i] == index){
				DeleteEdge(i,false);
			}
		}

		for(int i = e_length.Length - 1; i >= 0; i--){
			if(e_goal[i] == index){
				DeleteEdge(i,false);
			}
		}

		// Builds the node arrays one shorter, copying every slot except index.
		int newSize = n_position.Length - 1;
		float[] n_stopStatioTimeExt = new float[newSize];
		bool[] n_openExt = new bool[newSize];
		bool[] n_stopSignExt = new bool[newSize];
		bool[] n_stopStationExt = new bool[newSize];
		Vector3[] n_positionExt = new Vector3[newSize];
		string[] n_nodeGroupExt = new string[newSize];
		string[] n_objectiveIDExt = new string[newSize];

		int j = 0;
		for (int i = 0; i < n_position.Length; i++) {
			if(i != index){
				n_stopStatioTimeExt[j] = n_stopStatioTime[i];
				n_openExt[j] = n_open[i];
				n_stopSignExt[j] = n_stopSign[i];
				n_stopStationExt[j] = n_stopStation[i];
				n_positionExt[j] = n_position[i];
				n_nodeGroupExt[j] = n_nodeGroup[i];
				n_objectiveIDExt[j] = n_objectiveID[i];
				j++;
			}
		}
		// Every node after the removed one moved down by one, so endpoints above index are
		// decremented; with index 2, an edge from node 3 to node 4 becomes 2 to 3.
		for(int i = 0; i < e_length.Length; i++){
			if(e_start[i] > index){
				e_start[i]--;
			}
			if(e_goal[i] > index){
				e_goal[i]--;
			}
		}

		n_stopStatioTime = n_stopStatioTimeExt;
		n_open = n_openExt;
		n_stopSign = n_stopSignExt;
		n_stopStation = n_stopStationExt;
		n_position = n_positionExt;
		n_nodeGroup = n_nodeGroupExt;
		n_objectiveID = n_objectiveIDExt;
	}

	/// <summary>
	/// Removes one edge slot from every edge array, keeping the order of the rest, so every edge
	/// after index has its index reduced by one. Out-of-range indices are ignored.
	/// </summary>
	public void DeleteEdge(int index, bool refresh){
		if(index < 0 || index >= e_length.Length){
			return;
		}

		int newSize = e_length.Length - 1;
		int[] e_priorityExt = new int[newSize];
		float[] e_maxSpeedExt = new float[newSize];
		string[] e_intersectionGroupExt = new string[newSize];
		bool[] e_closedExt = new bool[newSize];
		bool[] e_blockedExt = new bool[newSize];
		bool[] e_rightParkingExt = new bool[newSize];
		float[] e_widthExt = new float[newSize];
		bool[] e_carsExt = new bool[newSize];
		bool[] e_largeVehiclesExt = new bool[newSize];
		bool[] e_pedestriansExt = new bool[newSize];
		bool[] e_bicyclesExt = new bool[newSize];
		bool[] e_tramsExt = new bool[newSize];
		DirectionLabel[] e_directionExt = new DirectionLabel[newSize];
		int[] e_startExt = new int[newSize];
		int[] e_goalExt = new int[newSize];
		float[] e_lengthExt = new float[newSize];
		
		int j = 0;
		for (int i = 0; i < e_length.Length; i++) {
			if(i != index){
				e_priorityExt[j] = e_priority[i];
				e_maxSpeedExt[j] = e_maxSpeed[i];
				e_intersectionGroupExt[j] = e_intersectionGroup[i];
				e_closedExt[j] = e_closed[i];
				e_blockedExt[j] = e_blocked[i];
				e_rightParkingExt[j] = e_rightParking[i];
				e_widthExt[j] = e_width[i];
				e_carsExt[j] = e_cars[i];
				e_largeVehiclesExt[j] = e_largeVehicles[i];
				e_pedestriansExt[j] = e_pedestrians[i];
				e_bicyclesExt[j] = e_bicycles[i];
				e_tramsExt[j] = e_trams[i];
				e_directionExt[j] = e_direction[i];
				e_startExt[j] = e_start[i];
				e_goalExt[j] = e_goal[i];
				e_lengthExt[j] = e_length[i];
				j++;
			}
		}
		
		e_priority = e_priorityExt;
		e_maxSpeed = e_maxSpeedExt;
		e_intersectionGroup = e_intersectionGroupExt;
		e_closed = e_closedExt;
		e_blocked = e_blockedExt;
		e_rightParking = e_rightParkingExt;
		e_width = e_widthExt;
		e_cars = e_carsExt;
		e_largeVehicles = e_largeVehiclesExt;
		e_pedestrians = e_pedestriansExt;
		e_bicycles = e_bicyclesExt;
		e_trams = e_tramsExt;
		e_direction = e_directionExt;
		e_start = e_startExt;
		e_goal = e_goalExt;
		e_length = e_lengthExt;
		// Cached edge and node lists hold old indices, so they are cleared.
		RebuildGeneratedLists();
	}

	/// <summary>
	/// True if any edge joins the two nodes in either direction, found by a linear scan over all
	/// edges.
	/// </summary>
	public bool NodesConnected(int n1, int n2){
		for(int i = 0;i < GetEdgeCount();i++){
			if(GetStartNode(i) == n1 && GetGoalNode(i) == n2 || GetStartNode(i) == n2 && GetGoalNode(i) == n1){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds a node copied from newNode and an edge from nodeIndex to it, then moves the new node a
	/// short step beyond nodeIndex.
	/// </summary>
	public void ExtendNode(int nodeIndex, Node newNode){
		AddNode(newNode,false);
		AddEdge(nodeIndex, (n_position.Length-1), false, null);

		// With an incoming edge, the new node continues along the first incoming edge's direction
		// by at most 5 units: for an incoming vector of (0,0,10), the node lands 5 units further
		// along z. Without one it is offset by one unit in x and z.
		Vector3 newNodePos = n_position[nodeIndex];  
		if(GetIncomingEdges(nodeIndex).Count > 0){
			Vector3 dir = GetEdgeVector(GetIncomingEdges(nodeIndex)[0]);
			newNodePos += dir.normalized*Mathf.Min(5f, dir.magnitude);
		} else {
			newNodePos.x += 1f;
			newNodePos.z += 1f;
		}
		
		// AddNode placed the node at the prefab's transform position and AddEdge measured from
		// that, so both the position and the new edge's length are overwritten here.
		n_position[n_position.Length - 1] = newNodePos;
		e_length[e_length.Length - 1] = Vector3.Distance(n_position[nodeIndex], newNodePos);
	}

	/// <summary>
	/// Adds a node whose fields are all defaults except open, and returns its index, which is the
	/// last slot.
	/// </summary>
	public int AddNewNode(){
		ExtendNodes();
		int nodeIndex = GetNodeCount() - 1;
		SetNodeOpen(nodeIndex, true);
		return nodeIndex;
	}

	/// <summary>
	/// Appends a node whose values are copied from the Node component, including its transform
	/// position; returns the new index, or -1 when n is null and nothing is added.
	/// </summary>
	public int AddNode(Node n, bool refresh){
		if(n != null){
			ExtendNodes();
			int newNodeIndex = n_position.Length - 1;
			n_open[newNodeIndex] = n.open;
			n_position[newNodeIndex] = n.transform.position;
			n_stopSign[newNodeIndex] = n.stopSign;
			n_stopStation[newNodeIndex] = n.stopStation;
			n_stopStatioTime[newNodeIndex] = n.stopStationTime;
			n_nodeGroup[newNodeIndex] = n.nodeGroup;
			n_objectiveID[newNodeIndex] = n.objectiveID;
			return newNodeIndex;
		}
		return -1;
	}

	/// <summary>
	/// Appends an edge with default attributes and only its endpoints set; its stored length stays
	/// 0 until GetEdgeLength computes it.
	/// </summary>
	public int ConnectNodes(int startNode, int goalNode){
		ExtendEdges();
		int newEdgeIndex = GetEdgeCount() - 1;
		SetEdgeStartNode(newEdgeIndex, startNode);
		SetEdgeGoalNode(newEdgeIndex, goalNode);
		return newEdgeIndex;
	}

	/// <summary>
	/// Copies attributes only; start, goal and length of the destination are left unchanged.
	/// </summary>
	public void CopyEdgeData(int source, int destination){
		e_bicycles[destination] = e_bicycles[source];
		e_blocked[destination] = e_blocked[source];
		e_cars[destination] = e_cars[source];
		e_closed[destination] = e_closed[source];
		e_direction[destination] = e_direction[source];
		e_intersectionGroup[destination] = e_intersectionGroup[source];
		e_largeVehicles[destination] = e_largeVehicles[source];
		e_maxSpeed[destination] = e_maxSpeed[source];
		e_pedestrians[destination] = e_pedestrians[source];
		e_priority[destination] = e_priority[source];
		e_rightParking[destination] = e_rightParking[source];
		e_trams[destination] = e_trams[source];
		e_width[destination] = e_width[source];
	}

	/// <summary>
	/// Appends an edge between two nodes, creates an Edge object from edgePrefab pointing back at
	/// this graph, and may seed the edge's attributes from a nearby edge. Returns the new edge
	/// index.
	/// </summary>
	public int AddEdge(int startNode, int goalNode, bool refresh, Edge source = null){
		ExtendEdges();
		int newEdgeIndex = e_bicycles.Length - 1;
		Edge e = GameObject.Instantiate(edgePrefab).GetComponent<Edge>();
		e.index = newEdgeIndex;
		e.graph = this;
		int sourceIndex = -1;

		// Attribute source in order: the given Edge; else the first outgoing edge of goalNode when
		// it belongs to an intersection group; else the first incoming edge of startNode; else
		// none, leaving defaults and a stored length of 0.
		if(source != null){
			sourceIndex = source.index;
		} else if(GetOutgoingEdges(goalNode).Count > 0 && !string.IsNullOrEmpty(GetIntersectionGroup(GetOutgoingEdges(goalNode)[0]))){
			sourceIndex = GetOutgoingEdges(goalNode)[0];
		} else if(GetIncomingEdges(startNode).Count > 0){
			sourceIndex = GetIncomingEdges(startNode)[0];
		}

		if(sourceIndex != -1){
			e.bicycles = e_bicycles[sourceIndex];
			e.blocked = e_blocked[sourceIndex];
			e.rightParking = e_rightParking[sourceIndex];
			e.cars = e_cars[sourceIndex];
			e.closed = e_closed[sourceIndex];
			e.intersectionGroup = e_intersectionGroup[sourceIndex];
			e.largeVehicles = e_largeVehicles[sourceIndex];
			e.maxSpeed = e_maxSpeed[sourceIndex];
			e.pedestrians = e_pedestrians[sourceIndex];
			e.priority = e_priority[sourceIndex];
			e.trams = e_trams[sourceIndex];
			e.direction = e_direction[sourceIndex];
			e.width = e_width[sourceIndex];

			e_bicycles[newEdgeIndex] = e.bicycles;
			e_blocked[newEdgeIndex] = e.blocked;
			e_rightParking[newEdgeIndex] = e.rightParking;
			e_cars[newEdgeIndex] = e.cars;
			e_closed[newEdgeIndex] = e.closed;
			e_goal[newEdgeIndex] = goalNode;
			// The copied values go to the Edge object, but in the arrays the new edge gets no
			// intersection group, a max speed of 30 and priority 0.
			e_intersectionGroup[newEdgeIndex] = null;
			e_largeVehicles[newEdgeIndex] = e.largeVehicles;
			e_length[newEdgeIndex] = Vector3.Distance(GetNodePosition(startNode),GetNodePosition(goalNode));
			e_maxSpeed[newEdgeIndex] = 30;
			e_pedestrians[newEdgeIndex] = e.pedestrians;
			e_priority[newEdgeIndex] = 0;
			e_start[newEdgeIndex] = startNode;
			e_trams[newEdgeIndex] = e.trams;
			e_direction[newEdgeIndex] = e.direction;
			e_width[newEdgeIndex] = e.width;
		}
		// Endpoints are set in every case, also when no source edge was found.
		e_start[newEdgeIndex] = startNode;
		e_goal[newEdgeIndex] = goalNode;
		// The source lookup above built node caches while the new edge still had the default
		// endpoints 0 and 0, so the caches are cleared again to reflect the real endpoints.
		RebuildGeneratedLists();

		return newEdgeIndex;
	}

	/// <summary>
	/// Replaces one edge with two through a new node at its midpoint, carrying the old edge's
	/// attributes over to both halves.
	/// </summary>
	public void SplitEdge(int edgeIndex){
		int unsplitedGoalNode =  GetGoalNode(edgeIndex);
		int unsplitedStartNode = GetStartNode(edgeIndex);
		bool bicycles = AllowsVehicleType(edgeIndex, VehicleType.Bicycle), blocked = IsEdgeBlocked(edgeIndex), rightParking = IsRightParking(edgeIndex);
		bool cars = AllowsVehicleType(edgeIndex, VehicleType.Car), closed = IsEdgeClosed(edgeIndex), largeVehicles = AllowsVehicleType(edgeIndex, VehicleType.LargeVehicle);
		bool pedestrians = AllowsVehicleType(edgeIndex, VehicleType.Pedestrians), trams = AllowsVehicleType(edgeIndex, VehicleType.Tram);
		string intersectionGroup = GetIntersectionGroup(edgeIndex);
		float maxSpeed = GetMaxSpeed(edgeIndex), width = GetEdgeWidth(edgeIndex);
		int priority = GetPriority(edgeIndex);
		// Attributes are read before this call because deleting shifts every later edge index down
		// by one.
		DeleteEdge(edgeIndex, false);

		int newNodeIndex = AddNewNode();
		n_position[newNodeIndex] = Vector3.Lerp(GetNodePosition(unsplitedStartNode), GetNodePosition(unsplitedGoalNode), 0.5f);
		AddEdge(newNodeIndex, unsplitedGoalNode, false, null);
		AddEdge(unsplitedStartNode, newNodeIndex, false, null);

		// AddEdge appends, so the last edge (e1) runs from the old start to the new node and the
		// one before it (e2) from the new node to the old goal.
		int e1 = e_length.Length - 1, e2 = e_length.Length - 2;

		e_bicycles[e1] = e_bicycles[e2] = bicycles;
		e_blocked[e1] = e_blocked[e2] = blocked;
		e_rightParking[e1] = e_rightParking[e2] = rightParking;
		e_cars[e1] = e_cars[e2] = cars;
		e_closed[e1] = e_closed[e2] = closed;
		e_intersectionGroup[e1] = e_intersectionGroup[e2] = intersectionGroup;
		e_largeVehicles[e1] = e_largeVehicles[e2] = largeVehicles;
		e_length[e1] = Vector3.Distance(GetStartNodePosition(e1),GetGoalNodePosition(e1));
		e_length[e2] = Vector3.Distance(GetStartNodePosition(e2),GetGoalNodePosition(e2));
		e_maxSpeed[e1] = e_maxSpeed[e2] = maxSpeed;
		e_pedestrians[e1] = e_pedestrians[e2] = pedestrians;
		e_priority[e1] = e_priority[e2] = priority;
		e_trams[e1] = e_trams[e2] = trams;
		e_direction[e1]=e_direction[e2] = DirectionLabel.none;
		e_width[e1] = e_width[e2] = width;
	}

	/// <summary>
	/// Same split as above, but the new node's values come from the given Node and its position
	/// from the argument, and edge attributes are taken from the Edge component's own fields rather
	/// than from the arrays.
	/// </summary>
	public void SplitEdge(Edge original, Node prefab, Vector3 position){
		int unsplitedGoalNode =  GetGoalNode(original.index);
		int unsplitedStartNode = GetStartNode(original.index);
		DeleteEdge(original.index, false);
		AddNode(prefab, false);
		
		int newNodeIndex = n_position.Length-1;
		n_position[newNodeIndex] = position;
		AddEdge(newNodeIndex, unsplitedGoalNode, false, null);
		AddEdge(unsplitedStartNode, newNodeIndex, false, null);
		
		int e1 = e_length.Length - 1, e2 = e_length.Length - 2;
		
		e_bicycles[e1] = e_bicycles[e2] = original.bicycles;
		e_blocked[e1] = e_blocked[e2] = original.blocked;
		e_rightParking[e1] = e_rightParking[e2] = original.rightParking;
		e_cars[e1] = e_cars[e2] = original.cars;
		e_closed[e1] = e_closed[e2] = original.closed;
		e_intersectionGroup[e1] = e_intersectionGroup[e2] = original.intersectionGroup;
		e_largeVehicles[e1] = e_largeVehicles[e2] = original.largeVehicles;
		e_length[e1] = Vector3.Distance(GetStartNodePosition(e1),GetGoalNodePosition(e1));
		e_length[e2] = Vector3.Distance(GetStartNodePosition(e2),GetGoalNodePosition(e2));
		e_maxSpeed[e1] = e_maxSpeed[e2] = original.maxSpeed;
		e_pedestrians[e1] = e_pedestrians[e2] = original.pedestrians;
		e_priority[e1] = e_priority[e2] = original.priority;
		e_trams[e1] = e_trams[e2] = original.trams;
		e_direction[e1]=e_direction[e2] = DirectionLabel.none;
		e_width[e1] = e_width[e2] = original.width;
	}

	/// <summary>
	/// Vector from start node to goal node; its length is the straight-line edge length.
	/// </summary>
	public Vector3 GetEdgeVector(int edgeIndex){
		return n_position[e_goal[edgeIndex]] - n_position[e_start[edgeIndex]];
	}

	public bool OnlyPedestrians(int edgeIndex){
		return e_pedestrians[edgeIndex] 
			&& !e_cars[edgeIndex] 
				&& !e_bicycles[edgeIndex] 
					&& !e_largeVehicles[edgeIndex] 
						&& !e_trams[edgeIndex];
	}
	
	public bool OnlyPedestriansAndBicycles(int edgeIndex){
		return e_pedestrians[edgeIndex] 
			&& !e_cars[edgeIndex] 
				&& e_bicycles[edgeIndex] 
					&& !e_largeVehicles[edgeIndex] 
						&& !e_trams[edgeIndex];
	}
	
	public bool OnlyBicycles(int edgeIndex){
		return !e_pedestrians[edgeIndex] 
			&& !e_cars[edgeIndex] 
				&& e_bicycles[edgeIndex] 
					&& !e_largeVehicles[edgeIndex] 
						&& !e_trams[edgeIndex];
	}

	public bool EdgeExists(int node1, int node2){
		for(int i = 0; i < e_start.Length; i++){
			if(GetStartNode(i) == node1 && GetGoalNode(i) == node2 
				|| GetStartNode(i) == node2 && GetGoalNode(i) == node1){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Lenient check with the type first: bicycles are also allowed on any edge open to
	/// pedestrians, and Special is always allowed. The overload taking the edge index first is
	/// strict.
	/// </summary>
	public bool AllowsVehicleType(VehicleType vt, int edgeIndex){
		if(vt == VehicleType.Special)return true;
		switch(vt){
		case VehicleType.Bicycle:return e_bicycles[edgeIndex] || e_pedestrians[edgeIndex];
		case VehicleType.Car: return e_cars[edgeIndex];
		case VehicleType.LargeVehicle: return e_largeVehicles[edgeIndex];
		case VehicleType.Tram: return e_trams[edgeIndex];
		case VehicleType.Pedestrians: return e_pedestrians[edgeIndex];
		default: return false;
		}
	}

	/// <summary>
	/// Returns the live list of vehicles on an edge, creating the array and the list on first
	/// access; callers add to and remove from this same list.
	/// </summary>
	public List<TrafficVehicle> GetCarsList(int edgeIndex){
		if(e_carsOnEdge == null){
			e_carsOnEdge = new List<TrafficVehicle>[e_length.Length];
		}
		if(e_carsOnEdge[edgeIndex] == null){
			e_carsOnEdge[edgeIndex] = new List<TrafficVehicle>();
		}
		return e_carsOnEdge[edgeIndex];
	}

	/// <summary>
	/// Vehicles per unit of stored length, skipping null entries: 3 vehicles on an edge of length
	/// 60 give 0.05. Returns 0 when no list exists yet.
	/// </summary>
	public float GetDensity(int edgeIndex){
		int density = 0;
		if(e_carsOnEdge == null || e_carsOnEdge[edgeIndex] == null){
			return 0;
		}

		foreach(TrafficVehicle t in e_carsOnEdge[edgeIndex]){
			if(t != null){
				density ++;
			}
		}
		return (float)density / e_length[edgeIndex];
	}
	
	/// <summary>
	/// For two consecutive edges, the angle between the reversed incoming edge and the outgoing
	/// edge, so going straight on gives 180 and a full turn back gives 0. When neither edge ends
	/// where the other starts, both vectors stay zero.
	/// </summary>
	public float GetAngle(int edgeA, int edgeB){
		Vector3 v1= Vector3.zero;
		Vector3 v2 = Vector3.zero;
		if(e_start[edgeB] == e_goal[edgeA]){
			v1 = - GetEdgeVector(edgeA);
			v2 = GetEdgeVector(edgeB);
		} else if(e_start[edgeA] == e_goal[edgeB]){
			v1 = - GetEdgeVector(edgeB);
			v2 = GetEdgeVector(edgeA);
		}
		return Vector3.Angle(v1,v2);
	}

	public float GetMaxSpeed(int edgeIndex){
		return e_maxSpeed[edgeIndex];
	}
	
	public void SetMaxSpeed(int edgeIndex, float speed){
		e_maxSpeed[edgeIndex] = speed;
	}

	public Vector3 GetEdgePosition(int edgeIndex){
		return GetStartNodePosition(edgeIndex) 
			+ (GetGoalNodePosition(edgeIndex) - GetStartNodePosition(edgeIndex))*0.5f;
	}

	/// <summary>
	/// Compares directions in the XZ plane only; B counts as from the right when the angle is in
	/// [45,135) and the cross product's y is negative. With A heading +z and B heading -x, y is
	/// 1*(-1) - 0 = -1, so true: B travels leftward across A's path.
	/// </summary>
	public bool IsFromRight(int edgeA, int edgeB){
		Vector3 v1 = GetEdgeVector(edgeA);
		v1.y = 0;
		Vector3 v2 = GetEdgeVector(edgeB);
		v2.y = 0;
		
		float angle = Vector3.Angle(v1,v2);
		if(angle >= 45 && angle < 135){
			return (Vector3.Cross(v1,v2).y < 0 );
		}
		return false;
	}

	public bool IsFromLeft(int edgeA, int edgeB){
		Vector3 v1 = GetEdgeVector(edgeA);
		v1.y = 0;
		Vector3 v2 = GetEdgeVector(edgeB);
		v2.y = 0;
		
		float angle = Vector3.Angle(v1,v2);
		if(angle >= 45 && angle < 135){
			return (Vector3.Cross(v1,v2).y > 0 );
		}
		return false;
	}
	
	/// <summary>
	/// True when the flattened directions differ by 135 degrees or more, that is, edges heading
	/// roughly toward each other.
	/// </summary>
	public bool IsFromOpposite(int edgeA, int edgeB){
		Vector3 v1 = GetEdgeVector(edgeA);
		v1.y = 0;
		Vector3 v2 = GetEdgeVector(edgeB);
		v2.y = 0;
		
		float angle = Vector3.Angle(v1,v2);
		return (angle >= 135);
	}

	/// <summary>
	/// Cached list of all edges whose intersection group equals this edge's, the edge itself
	/// included.
	/// </summary>
	public List<int> GetIntersectionGroupEdges(int edgeIndex){
		if(groupEdges == null || groupEdges.Length != e_length.Length){
			groupEdges = new List<int>[e_intersectionGroup.Length];
		}
		if (groupEdges[edgeIndex] == null) {
			groupEdges[edgeIndex] = new List<int>();
			for (int i = 0; i < e_intersectionGroup.Length; i++) {
				// Equals is called on this edge's own group, so the edge must have a non-null
				// group.
				if(e_intersectionGroup[edgeIndex].Equals(e_intersectionGroup[i])){
					groupEdges[edgeIndex].Add(i);
				}
			}
		}
		return groupEdges[edgeIndex];
	}

	/// <summary>
	/// Edges whose goal is this node, built by a scan over all edges on first request; the cache is
	/// reallocated when the node count changes. The returned list is the cached one itself.
	/// </summary>
	public List<int> GetIncomingEdges(int nodeIndex){
		if(n_incoming == null || n_incoming.Length != n_position.Length){
			n_incoming = new List<int>[n_position.Length];
		}
		if(n_incoming[nodeIndex] == null){
			n_incoming[nodeIndex] = new List<int>();
			for(int i = 0; i < e_goal.Length; i++){
				if(e_goal[i] == nodeIndex){
					n_incoming[nodeIndex].Add(i);
				}
			}
		}
		return n_incoming[nodeIndex];
	}

	public List<int> GetOutgoingEdges(int nodeIndex){
		if(n_outgoing == null || n_outgoing.Length != n_position.Length){
			n_outgoing = new List<int>[n_position.Length];
		}
		if(n_outgoing[nodeIndex] == null){
			n_outgoing[nodeIndex] = new List<int>();
			for(int i = 0; i < e_start.Length; i++){
				if(e_start[i] == nodeIndex){
					n_outgoing[nodeIndex].Add(i);
				}
			}
		}
		return n_outgoing[nodeIndex];
	}

	public int GetStartNode(int edgeIndex){
		return e_start[edgeIndex];
	}

	public int GetGoalNode(int edgeIndex){
		return e_goal[edgeIndex];
	}

	public Vector3 GetNodePosition(int nodeIndex){
		return n_position[nodeIndex];
	}
	
	public void SetNodePosition(int index, Vector3 position){
		n_position[index] = position;
	}

	public string GetIntersectionGroup(int edgeIndex){
		return e_intersectionGroup[edgeIndex];
	}

	public void SetIntersectionGroup(int edgeIndex, string value){
		e_intersectionGroup[edgeIndex] = value;
	}

	public Vector3 GetStartNodePosition(int edgeIndex){
		return GetNodePosition(GetStartNode(edgeIndex));
	}

	public Vector3 GetGoalNodePosition(int edgeIndex){
		return GetNodePosition(GetGoalNode(edgeIndex));
	}

	/// <summary>
	/// A stored length of zero or less is treated as unknown and replaced by the distance between
	/// the endpoints, which covers edges made by ConnectNodes or by AddEdge without a source.
	/// </summary>
	public float GetEdgeLength(int edgeIndex){
		if(e_length[edgeIndex] <= 0){
			e_length[edgeIndex] = Vector3.Distance(GetStartNodePosition(edgeIndex),GetGoalNodePosition(edgeIndex));
		}
		return e_length[edgeIndex];
	}

	public void SetEdgeLength(int edgeIndex, float length){
		e_length[edgeIndex] = length;
	}

	public float GetEdgeWidth(int edgeIndex){
		return e_width[edgeIndex];
	}

	public void SetEdgeWidth(int edgeIndex, float width){
		e_width[edgeIndex] = width;
	}

	public bool HasStopSign(int nodeIndex){
		return n_stopSign[nodeIndex];
	}

	/// <summary>
	/// Cached list of the types whose flags were set at first request; SetAllowsVehicleType does
	/// not clear it, so it reflects later changes only after an edge is added or removed.
	/// </summary>
	public List<VehicleType> GetAllowedVehicleTypes(int edgeIndex){
		if(e_allowedVehicleTypes == null || e_allowedVehicleTypes.Length != e_length.Length){
			e_allowedVehicleTypes = new List<VehicleType>[e_length.Length];
		}
		if(e_allowedVehicleTypes[edgeIndex] == null){
			e_allowedVehicleTypes[edgeIndex] = new List<VehicleType>();
			List<VehicleType> list = e_allowedVehicleTypes[edgeIndex];
			if(e_bicycles[edgeIndex])list.Add(VehicleType.Bicycle);
			if(e_cars[edgeIndex])list.Add(VehicleType.Car);
			if(e_largeVehicles[edgeIndex])list.Add(VehicleType.LargeVehicle);
			if(e_pedestrians[edgeIndex])list.Add(VehicleType.Pedestrians);
			if(e_trams[edgeIndex])list.Add(VehicleType.Tram);
		}
		return e_allowedVehicleTypes[edgeIndex];
	}

	public bool IsStopStation(int nodeIndex){
		return n_stopStation[nodeIndex];
	}
	
	public float GetStopStationTime(int nodeIndex){
		return n_stopStatioTime[nodeIndex];
	}

	public int GetPriority(int edgeIndex){
		return e_priority[edgeIndex];
	}
	
	public void SetPriority(int edgeIndex, int priority){
		e_priority[edgeIndex] = priority;
	}
	
	/// <summary>
	/// New list of outgoing edges that are not blocked and admit the type, using the lenient check,
	/// so bicycles also get pedestrian edges.
	/// </summary>
	public List<int> GetOutgoingOfType(VehicleType vType, int nodeIndex){
		List<int> edgesOfType = new List<int>();
		foreach(int possibleEdge in GetOutgoingEdges(nodeIndex)){
			if(!e_blocked[possibleEdge]
			   && AllowsVehicleType(vType, possibleEdge)){
				edgesOfType.Add(possibleEdge);
			}
		}
		return edgesOfType;
	}

	/// <summary>
	/// Indices of nodes whose group equals groupName; nodes with a null or empty group never match.
	/// </summary>
	public List<int> GetGroupNodes(string groupName){
		List<int> result = new List<int>();
		for(int i = 0;i < n_nodeGroup.Length;i++){
			if(!string.IsNullOrEmpty(n_nodeGroup[i])
			   && n_nodeGroup[i].Equals(groupName)){
				result.Add(i);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the edges that conflict with this one inside its intersection group.
	/// </summary>
	public List<int> GetWatchListEdges(int edgeIndex){
		if(e_watchList == null || e_watchList.Length != e_length.Length){
			e_watchList = new List<int>[e_start.Length];
		}
		// One pass tests every ordered pair in the group, and CheckAndAdd writes both sides, so a
		// single call fills the lists of all group members; an edge with no conflicts stays null
		// and gets an empty list below.
		if(e_watchList[edgeIndex] == null){
			List<int> group = GetIntersectionGroupEdges(edgeIndex);
			for(int i = 0; i < group.Count; i++){
				for(int j = 0; j < group.Count; j++){
					if(i != j){
						CheckAndAdd(group[i], group[j]);
					}
				}
			}
		}
		if(e_watchList[edgeIndex] == null){
			e_watchList[edgeIndex] = new List<int>();
		}
		return e_watchList[edgeIndex];
	}
	
	/// <summary>
	/// True when both edges start at the same node, or when walking backward from each start along
	/// single incoming edges of that edge's own group reaches the same node, i.e. both paths enter
	/// the intersection at one point.
	/// </summary>
	public bool ShareStartNode(int e1, int e2){
		int stepLimit = 10000;
		int s1 = e_start[e1];
		int s2 = e_start[e2];

		if(s1 == s2){
			return true;
		}
		int steps = 0;

		if(GetIncomingEdges(s1).Count > 0){
			// The walk stops at a node with zero or several incoming edges or at an edge outside
			// the group; the step limit is shared by both walks and stops a loop of group edges
			// from running forever.
			while(steps++ < stepLimit && GetIncomingEdges(s1).Count == 1 
			   && !string.IsNullOrEmpty(e_intersectionGroup[GetIncomingEdges(s1)[0]]) 
			   && e_intersectionGroup[GetIncomingEdges(s1)[0]].Equals(e_intersectionGroup[e1])){
				s1 = e_start[GetIncomingEdges(s1)[0]];
			}
		}
		if(GetIncomingEdges(s2).Count > 0){
			while(steps++ < stepLimit && GetIncomingEdges(s2).Count == 1 
			   && !string.IsNullOrEmpty(e_intersectionGroup[GetIncomingEdges(s2)[0]]) 
			   && e_intersectionGroup[GetIncomingEdges(s2)[0]].Equals(e_intersectionGroup[e2])){
				s2 = e_start[GetIncomingEdges(s2)[0]];
			}
		}
		return s2 == s1;
	}
	
	/// <summary>
	/// Forward counterpart of ShareStartNode: follows single outgoing edges in the same group from
	/// each goal and compares the nodes where both chains end.
	/// </summary>
	public bool ShareTargetNode(int e1, int e2){
		int stepLimit = 10000;
		int g1 = e_goal[e1];
		int g2 = e_goal[e2];
		if(g1 == g2){
			return true;
		}
		int steps = 0;

		while(steps++ < stepLimit && GetOutgoingEdges(g1).Count == 1 
		   && !string.IsNullOrEmpty(e_intersectionGroup[GetOutgoingEdges(g1)[0]]) 
		   && e_intersectionGroup[GetOutgoingEdges(g1)[0]].Equals(e_intersectionGroup[e1])){
			g1 = e_goal[GetOutgoingEdges(g1)[0]];
		}
		while(steps++ < stepLimit && GetOutgoingEdges(g2).Count == 1 
		   && !string.IsNullOrEmpty(e_intersectionGroup[GetOutgoingEdges(g2)[0]]) 
		   && e_intersectionGroup[GetOutgoingEdges(g2)[0]].Equals(e_intersectionGroup[e2])){
			g2 = e_goal[GetOutgoingEdges(g2)[0]];
		}
		return g2 == g1;
	}

	/// <summary>
	/// Follows edge1 forward through its group chain, and for each step tests its XZ segment
	/// against every edge on edge2's chain, first forward then backward, returning true on the
	/// first crossing.
	/// </summary>
	public bool CheckPathsIntersection(int edge1, int edge2){
		while(!string.IsNullOrEmpty(GetIntersectionGroup(edge1))){
			int auxEdge2 = edge2;
			while(!string.IsNullOrEmpty(GetIntersectionGroup(auxEdge2))){
				Vector2 p1 = new Vector2(n_position[e_start[edge1]].x, n_position[e_start[edge1]].z);
				Vector2 p2 = new Vector2(n_position[e_goal[edge1]].x, n_position[e_goal[edge1]].z);
				Vector2 p3 = new Vector2(n_position[e_start[auxEdge2]].x, n_position[e_start[auxEdge2]].z);
				Vector2 p4 = new Vector2(n_position[e_goal[auxEdge2]].x, n_position[e_goal[auxEdge2]].z);
				if(CheckIntersection(p1,p2,p3,p4)){
					return true;
				}
				// Indexing [0] requires that a grouped edge's goal has an outgoing edge, and in
				// the backward loop that a grouped edge's start has an incoming one.
				auxEdge2 = GetOutgoingEdges(GetGoalNode(auxEdge2))[0];
			}

			auxEdge2 = edge2;
			while(!string.IsNullOrEmpty(GetIntersectionGroup(auxEdge2))){
				Vector2 p1 = new Vector2(n_position[e_start[edge1]].x, n_position[e_start[edge1]].z);
				Vector2 p2 = new Vector2(n_position[e_goal[edge1]].x, n_position[e_goal[edge1]].z);
				Vector2 p3 = new Vector2(n_position[e_start[auxEdge2]].x, n_position[e_start[auxEdge2]].z);
				Vector2 p4 = new Vector2(n_position[e_goal[auxEdge2]].x, n_position[e_goal[auxEdge2]].z);
				if(CheckIntersection(p1,p2,p3,p4)){
					return true;
				}
				auxEdge2 = GetIncomingEdges(GetStartNode(auxEdge2))[0];
			}
			edge1 = GetOutgoingEdges(GetGoalNode(edge1))[0];
		}
		return false;
	}

	/// <summary>
	/// Decides whether edge1 and edge2 of one group must watch each other, and records the pair in
	/// both directions without duplicates. e_watchList must already be allocated, as
	/// GetWatchListEdges ensures.
	/// </summary>
	private void CheckAndAdd(int edge1, int edge2){
		// Paths that share an entry point but end at different exits are not recorded; paths that
		// share both entry and exit, or do not share an entry, continue to the checks below.
		if(ShareStartNode(edge1, edge2) && !ShareTargetNode(edge1, edge2)){
			return;
		}

		// If edge1 lies on edge2's own chain, forward or backward within the group, both are parts
		// of one path and nothing is recorded.
		int auxEdge2 = edge2;
		while(!string.IsNullOrEmpty(GetIntersectionGroup(auxEdge2))){
			if(auxEdge2 == edge1){
				return;
			}
			List<int> outE2 = GetOutgoingEdges(GetGoalNode(auxEdge2));
			if(outE2.Count > 0){
				auxEdge2 = outE2[0];
			} else {
				break;
			}
		}

		auxEdge2 = edge2;
		while(!string.IsNullOrEmpty(GetIntersectionGroup(auxEdge2))){
			if(auxEdge2 == edge1){
				return;
			}
			List<int> inE2 = GetIncomingEdges(GetStartNode(auxEdge2));
			if(inE2.Count > 0){
				auxEdge2 = inE2[0];
			} else {
				break;
			}
		}

		// Any pair reaching this point is recorded for both edges.
		if(e_watchList[edge1] == null){
			e_watchList[edge1] = new List<int>();
		}
		if(!e_watchList[edge1].Contains(edge2)){
			e_watchList[edge1].Add(edge2);
		}

		if(e_watchList[edge2] == null){
			e_watchList[edge2] = new List<int>();
		}
		if(!e_watchList[edge2].Contains(edge1)){
			e_watchList[edge2].Add(edge1);
		}
	}
	
	/// <summary>
	/// Segment test for p1-p2 against p3-p4 with parameters s and t written as fractions sharing
	/// one denominator; both must lie in [0,1], checked by comparing numerators with the
	/// denominator by sign to avoid division, and touching endpoints count. For (0,0)-(2,0) and
	/// (1,-1)-(1,1): denominator 4, both numerators 2, so s = t = 0.5 and the segments cross at
	/// (1,0).
	/// </summary>
	private bool CheckIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4){
		Vector2 res = p2 - p1;
		Vector2 v3 = p3 - p4;
		Vector2 v4 = p1 - p3;
		
		float sNumer = (v3.y * v4.x) - (v3.x * v4.y);
		float tNumer = ((res.x * v4.y) - (res.y * v4.x));
		
		float sDenom = ((res.y * v3.x) - (res.x * v3.y));
		float tDenom = ((res.y * v3.x) - (res.x * v3.y));

		bool intersects = true;
		// A zero denominator means parallel or collinear segments, which are reported as not
		// crossing.
		if(tDenom == 0 || sDenom == 0){
			intersects = false;
		} else {
			// With a positive denominator the numerator must lie in [0, denom]; with a negative
			// one in [denom, 0].
			if(tDenom > 0){
				if(sNumer < 0 || sNumer > tDenom){
					intersects = false;
				}
			}else{
				if(sNumer > 0 || sNumer < tDenom){
					intersects = false;
				}
			}
			
			if(intersects){
				if(sDenom > 0){
					if(tNumer < 0 || tNumer > sDenom){
						intersects = false;
					}
				}else{
					if(tNumer > 0 || tNumer < sDenom){
						intersects = false;
					}
				}
			}
		}

		return intersects;
	}

	/// <summary>
	/// Keeps the inspector counts equal to the array lengths.
	/// </summary>
	void Update(){

		numberOfEdges = e_length.Length;
		numberOfNodes = n_position.Length;

	}

	/// <summary>
	/// Draws each edge as two debug lines in the scene view, coloured by traffic type or priority,
	/// filtered by drawGeneralLines for mixed edges and drawPedestriansLines for pedestrian-only
	/// ones.
	/// </summary>
	void RedrawLines(){
		Vector3[] oldLinesStart = new Vector3[n_position.Length];
		Vector3[] oldLinesEnd = new Vector3[n_position.Length];

		for(int i = 0; i < e_start.Length; i++){
			Color lineColor = Color.magenta;
			bool onlyPedestrians = OnlyPedestrians(i);
			if((drawGeneralLines && !onlyPedestrians) || (drawPedestriansLines && onlyPedestrians) ){
				if( onlyPedestrians ){
					lineColor = Color.magenta;
				} else if( OnlyPedestriansAndBicycles(i)){
					lineColor = Color.cyan;
				} else if( OnlyBicycles(i)){
					lineColor = Color.blue;
				} else {
					// Priorities 0 to 7 map to colours; any other value keeps the magenta set
					// above.
					switch(e_priority[i]){
					case 0: lineColor = Color.white; break;
					case 1: lineColor = Color.white; break;
					case 2: lineColor = Color.green; break;
					case 3: lineColor = Color.yellow; break;
					case 4: lineColor = Color.red; break;
					case 5: lineColor = Color.magenta; break;
					case 6: lineColor = Color.cyan; break;
					case 7: lineColor = Color.black; break;
					default: break;
					}
				}
				
				Vector3 s = GetStartNodePosition(i);
				Vector3 e = GetGoalNodePosition(i);
				int startNode = GetStartNode(i);
				int goalNode = GetGoalNode(i);
				
				Vector3 sl, el, sr, er;
				// Offset along the edge of 0.33 times its width, turned sideways by the 90-degree
				// rotations, so the two lines sit on either side of the centre line: width 6 puts
				// each about 1.98 units out.
				Vector3 displace = GetEdgeVector(i).normalized*(e_width[i] * 0.66f / 2);
				
				sl = s + Quaternion.Euler(0,90,0)*displace;
				el = e + Quaternion.Euler(0,-90,0)*-displace;
				sr = s + Quaternion.Euler(0,-90,0)*displace;
				er = e + Quaternion.Euler(0,90,0)*-displace;
				
				Debug.DrawLine(sl,el,lineColor);
				Debug.DrawLine(sr,er,lineColor);
			}
		}
		Color l = new Color(1f,0.5f,0f);
		for(int i = 0; i < oldLinesEnd.Length; i++){
			Debug.DrawLine(oldLinesEnd[i], oldLinesStart[i], l);
		}
	}

	/// <summary>
	/// Removes all objects tagged Edge or Node and every object named __EDITOR_ROOT.
	/// DestroyImmediate is used because Destroy is not allowed in edit mode.
	/// </summary>
	void ClearAllNodesAndEdges(){
		foreach(GameObject go in GameObject.FindGameObjectsWithTag("Edge")){
			DestroyImmediate(go);
		}
		foreach(GameObject go in GameObject.FindGameObjectsWithTag("Node")){
			DestroyImmediate(go);
		}
		GameObject root = GameObject.Find("__EDITOR_ROOT");
		// Find returns one object at a time, so the loop repeats until none with that name remain.
		while(root != null){
			DestroyImmediate(root);
			root = GameObject.Find("__EDITOR_ROOT");
		}
	}

	/// <summary>
	/// Reports whether the transform or editorRadious differ from the stored snapshot and, if so,
	/// records the new values, so a second call with nothing moved returns false. Unity's Vector3
	/// equality is approximate, so tiny moves count as unchanged.
	/// </summary>
	bool PositionChanged(){
		if(lastPosition == transform.position && lastRadius == editorRadious){
			return false;
		} else {
			lastRadius = editorRadious;
			lastPosition = transform.position;
			return true;
		}
	}

	/// <summary>
	/// True when every edge touching the node is pedestrian-only; a node with no edges also returns
	/// true.
	/// </summary>
	bool IsPedestriansNode(int nodeIndex){
		foreach(int e in GetIncomingEdges(nodeIndex)){
			if(!OnlyPedestrians(e)){
				return false;
			}
		}
		foreach(int e in GetOutgoingEdges(nodeIndex)){
			if(!OnlyPedestrians(e)){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Drops every cache; each is rebuilt lazily on its next request. The setters in this class do
	/// not call it, so cached lists made earlier keep old endpoints or groups until an edge is
	/// added or removed.
	/// </summary>
	void RebuildGeneratedLists(){
		e_allowedVehicleTypes = null;
		groupEdges = null;
		n_incoming = null;
		n_outgoing = null;
		e_watchList = null;
	}

	public float GetNodeStopStationTime(int nodeIndex){
		return n_stopStatioTime[nodeIndex];
	}
	
	public void SetNodeStopStationTime(int nodeIndex, float value){
		n_stopStatioTime[nodeIndex] = value;
	}

	public bool IsNodeOpen(int index){
		return n_open[index];
	}
	
	public void SetNodeOpen(int index, bool value){
		n_open[index] = value;
	}

	public bool NodeHasStopSign(int index){
		return n_stopSign[index];
	}
	
	public void SetNodeHasStopSign(int index, bool value){
		n_stopSign[index] = value;
	}

	public void SetStopStation(int index, bool value){
		n_stopStation[index] = value;
	}

	public int GetNodeCount(){
		return n_position.Length;
	}

	public int GetEdgeCount(){
		return e_length.Length;
	}

	public string GetObjectiveID(int nodeIndex){
		return n_objectiveID[nodeIndex];
	}
	
	public void SetObjectiveID(int nodeIndex, string value){
		n_objectiveID[nodeIndex] = value;
	}

	public string GetNodeGroup(int index){
		return n_nodeGroup[index];
	}
	
	public void SetNodeGroup(int index, string value){
		n_nodeGroup[index] = value;
	}

	public bool IsEdgeClosed(int index){
		return e_closed[index];
	}
	
	public void SetEdgeClosed(int index, bool closed){
		e_closed[index] = closed;
	}

	public bool IsEdgeBlocked(int index){
		return e_blocked[index];
	}
	
	public void SetEdgeBlocked(int index, bool blocked){
		e_blocked[index] = blocked;
	}

	public bool IsRightParking(int edgeIndex){
		return e_rightParking[edgeIndex];
	}
	
	public void SetRightParking(int edgeIndex, bool value){
		e_rightParking[edgeIndex] = value;
	}

	/// <summary>
	/// Strict check with the edge index first: each type reads only its own flag, and Special is
	/// always allowed.
	/// </summary>
	public bool AllowsVehicleType(int edgeIndex, VehicleType vType){
		switch(vType){
		case VehicleType.Bicycle: return e_bicycles[edgeIndex];
		case VehicleType.Car: return e_cars[edgeIndex];
		case VehicleType.LargeVehicle: return e_largeVehicles[edgeIndex];
		case VehicleType.Pedestrians: return e_pedestrians[edgeIndex];
		case VehicleType.Special: return true;
		case VehicleType.Tram: return e_trams[edgeIndex];
		default: return false;
		}
	}

	/// <summary>
	/// Returns the vehicle closest to the edge's goal, skipping null entries; null when the list is
	/// empty or holds only nulls.
	/// </summary>
	public TrafficVehicle GetFirstOnEdge(int edge){
		List<TrafficVehicle> vehiclesOnEdge = GetCarsList(edge);
		if(vehiclesOnEdge.Count == 0){
			return null;
		}
		TrafficVehicle mostAdvanced = null;
		float mostAdvancedDist = 0;
		foreach(TrafficVehicle tv in vehiclesOnEdge){
			if(tv == null){
				continue;
			}
			float distToGoal = tv.GetDistanceToGoal();
			if(mostAdvanced == null
			   || distToGoal < mostAdvancedDist){
				mostAdvancedDist = distToGoal;
				mostAdvanced = tv;
			}
		}
		return mostAdvanced;
	}

	/// <summary>
	/// Special has no flag and is ignored, as is any other type.
	/// </summary>
	public void SetAllowsVehicleType(int edgeIndex, VehicleType vType, bool allowed){
		switch(vType){
		case VehicleType.Bicycle: e_bicycles[edgeIndex] = allowed; break;
		case VehicleType.Car: e_cars[edgeIndex] = allowed; break;
		case VehicleType.LargeVehicle: e_largeVehicles[edgeIndex] = allowed; break;
		case VehicleType.Pedestrians: e_pedestrians[edgeIndex] = allowed; break;
		case VehicleType.Tram: e_trams[edgeIndex] = allowed; break;
		}
	}

	/// <summary>
	/// Looks only at the first incoming and first outgoing edge: an entrance has an ungrouped edge
	/// in and a grouped edge out. IsCrossingExit is the reverse.
	/// </summary>
	public bool IsCrossingEntrance(int nodeIndex){
		List<int> inEdges = GetIncomingEdges(nodeIndex);
		List<int> outEdges = GetOutgoingEdges(nodeIndex);
		return inEdges.Count > 0 && outEdges.Count > 0 
			&& string.IsNullOrEmpty(GetIntersectionGroup(inEdges[0])) 
			&& !string.IsNullOrEmpty(GetIntersectionGroup(outEdges[0]));
	}

	/// <summary>
	/// First outgoing edge of this edge's goal, or -1 at a dead end; inside intersection chains the
	/// first edge is taken as the continuation.
	/// </summary>
	public int GetNextEdge(int currentEdge){
		List<int> list = GetOutgoingEdges(GetGoalNode(currentEdge));
		if(list.Count > 0){
			return list[0];
		} else {
			return -1;	
		}
	}

	public int GetPreviousEdge(int currentEdge){
		List<int> list = GetIncomingEdges(GetStartNode(currentEdge));
		if(list.Count > 0){
			return list[0];
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Lists the approach edges of the intersection ahead that this entrance must yield to, or null
	/// when the next edge is missing or belongs to no group.
	/// </summary>
	public List<int> GetEntrancesWithHigherPriority(int myEntranceEdge){
		int exit = GetNextEdge(myEntranceEdge);
		if(exit == -1 || string.IsNullOrEmpty(GetIntersectionGroup(exit)) ){
			return null;
		}
		string intersectionGroup = GetIntersectionGroup(exit);
		List<int> result = new List<int>();
		for(int i = 0; i < GetEdgeCount(); i++){
			// Picks every edge of that group whose preceding edge has no group, i.e. the first
			// edge of each approach inside the intersection; each such edge must have a preceding
			// edge, as -1 is not a valid index.
			if(intersectionGroup.Equals(GetIntersectionGroup(i)) && string.IsNullOrEmpty(GetIntersectionGroup(GetPreviousEdge(i)))){
				// A smaller priority number wins. With my priority 2, an approach with priority 1
				// is listed, one with priority 2 only when it comes from my right, and priority 3
				// never.
				if(GetPriority(i) < GetPriority(myEntranceEdge)){
					result.Add(i);
				} else if(GetPriority(i) == GetPriority(myEntranceEdge) && IsFromRight(myEntranceEdge,i)){
					result.Add(i);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Mirror of IsCrossingEntrance: grouped edge in and ungrouped edge out, judged by the first
	/// edge of each list.
	/// </summary>
	public bool IsCrossingExit(int nodeIndex){
		List<int> inEdges = GetIncomingEdges(nodeIndex);
		List<int> outEdges = GetOutgoingEdges(nodeIndex);
		return inEdges.Count > 0 && outEdges.Count > 0 
			&& string.IsNullOrEmpty(GetIntersectionGroup(outEdges[0])) 
			&& !string.IsNullOrEmpty(GetIntersectionGroup(inEdges[0]));
	}

	public DirectionLabel GetEdgeDirection(int index){
		return e_direction[index];
	}
	
	public void SetEdgeDirection(int index, DirectionLabel direction){
		e_direction[index] = direction;
	}

	public void SetEdgeStartNode(int edgeIndex, int startNodeIndex){
		e_start[edgeIndex] = startNodeIndex;
	}

	public void SetEdgeGoalNode(int edgeIndex, int goalNodeIndex){
		e_goal[edgeIndex] = goalNodeIndex;
	}
	
	public void SetEdgeSignalingDirection(int edgeIndex, DirectionLabel direction){
		e_direction[edgeIndex] = direction;
	}
}
