using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(TrafficVehicle))]
public class TrafficGenerator : MonoBehaviour {
	int currentElements = 0;
	private CompiledGraph graph=null;
	public bool simulationMode = false; //circle around the map
	private List<TrafficVehicle> allVehicles;
	private List<TrafficVehicle> cache;
	public bool generateWhenPlayerStops;
	public bool generateOnVisibleNodes;
	public List<GameObject> vehiclesPrefabs = null;
	public int maxPedestrians = 20;
	public int maxNonPedestrians = 40;
	public int maxTrams = 2;
	public float bicycleRatio = 0.25f; //that fraction of non-pedestrians is additionally constrained to bicycles
	public float pauseGenerationTime = 0;
	public float distanceBetweenPedestrians = 40f;
	public float distanceBetweenCars = 10f;
	public float distanceBetweenTrams = 30f;
	public float maxGenerationDistance = 45f; //for non-pedestrians, that is  (they generate only near the player)
	public float playerViewDistance=350;
	public TextMesh pedesteriansCountDisplay; //display counted pedestrians
	public TextMesh vehiclesCountDisplay; //display counted vehicles
	private List<VehicleType> availableTypes;
	private TrafficVehicle playerBicycle;
	//ordered list of nodes where generation is possible: those with one outgoing edge on a public pavement, free of other cars in distanceBetweenPedestrians radius
	//second, those near the player (distance each chosen randomly)
	private List<int> entrances;
	private int entranceIndex;
	private int globalCounter = 1;
	private Vector3 lastPosition;
	private GlobalCarList carList;
	public float generationsPerFrame = 5;
	private bool reachedEntrancesListEnd;
	private Camera cam;
	private List<GameObject> sublist;
	private Dictionary<float, TrafficVehicle> activationQueue = new Dictionary<float, TrafficVehicle>();
	
	void Start() {
		playerBicycle = GetComponent<TrafficVehicle>();
		availableTypes = new List<VehicleType>();
		graph = GlobalSceneManager.GetGraph();
		ReinitializeGenerationEntrances(0, graph.GetNodeCount());
		cache = new List<TrafficVehicle>();
		if (maxPedestrians > 10) {
			for (int i = 0; i < graph.GetEdgeCount(); i++) {
				// Goes with the 2.25× pedestrian speed in GetFromCache, which uses the same
				// maxPedestrians > 10 condition.
				if (graph.OnlyPedestrians(i)) {
					graph.SetMaxSpeed(i, 20f);
				}
			}
		}
	}
	
	public void ReinitializeGenerationEntrances(int fromNode, int toNode) {
		carList = GlobalSceneManager.GetCarList();
		allVehicles = carList.allVehicles; //all vehicles (other than with edge==-1) have to be registered in this list!
		entrances = new List<int>();
		bool accepted;
		for (int i = fromNode; i < toNode; i++) {
			accepted = string.IsNullOrEmpty(graph.GetNodeGroup(i));
			if (accepted) { //nodes that are just like "on the way" cannot get entrances
				//if there's any incoming crossing edge, the node is disqualified
				foreach (int outEdge in graph.GetOutgoingEdges(i)) {
					if (!string.IsNullOrEmpty(graph.GetIntersectionGroup(outEdge))) {
						accepted = false;
						break;
					}
				}
			}
			if (accepted) {
				foreach (int inEdge in graph.GetIncomingEdges(i)) {
					if (!string.IsNullOrEmpty(graph.GetIntersectionGroup(inEdge))) {
						accepted = false;
						break;
					}
				}
			}
			if (accepted && graph.GetOutgoingEdges(i).Count > 0) {
				//cluster ahead
				float clusterAhead = 0f;
				int clusterEdge = graph.GetOutgoingEdges(i)[0];
				int aheadOrigin = clusterEdge;
				clusterAhead = graph.GetEdgeLength(clusterEdge);
				int counter = 256;
				// The walk follows only the first outgoing edge of each node and stops at the
				// first intersection edge. It also stops after 256 steps, or on returning to the
				// start edge in a closed loop.
				while (counter-->0 && graph.GetOutgoingEdges(graph.GetGoalNode(clusterEdge)).Count > 0 && string.IsNullOrEmpty(graph.GetIntersectionGroup(graph.GetOutgoingEdges(graph.GetGoalNode(clusterEdge))[0]))) {
					clusterEdge = graph.GetOutgoingEdges(graph.GetGoalNode(clusterEdge))[0];
					if (clusterEdge == aheadOrigin) {
						break;
					}
					clusterAhead += graph.GetEdgeLength(clusterEdge);
				}
				//check behind
				clusterEdge = graph.GetOutgoingEdges(i)[0];
				counter = 256;
				// The length behind is added to the same total, so the check uses the whole
				// intersection-free run through this node.
				while (counter-->0 && graph.GetIncomingEdges(graph.GetStartNode(clusterEdge)).Count > 0 && string.IsNullOrEmpty(graph.GetIntersectionGroup(graph.GetIncomingEdges(graph.GetStartNode(clusterEdge))[0]))) {
					clusterEdge = graph.GetIncomingEdges(graph.GetStartNode(clusterEdge))[0];
					if (clusterEdge == aheadOrigin) {
						break;
					}
					clusterAhead += graph.GetEdgeLength(clusterEdge);
				}
				clusterEdge = graph.GetOutgoingEdges(i)[0];
				//either enough for a pedestrian or a car
				bool isAccepted = false;
				if (graph.OnlyPedestrians(clusterEdge)) {
					isAccepted = clusterAhead>= distanceBetweenPedestrians;
				}
				else {
					// Trams need distanceBetweenTrams of free run, other vehicles need
					// distanceBetweenCars.
					isAccepted = clusterAhead >= (graph.AllowsVehicleType(VehicleType.Tram, clusterEdge) ? distanceBetweenTrams : distanceBetweenCars);
				}
				if (isAccepted) { //at least one pedestrian possible but we might just not be able to make this node visible
					entrances.Add(i);
				}
			}
		}
		entranceIndex = 0;
		ResortNodes();
		// Placed 15 units ahead so the first ResortNodes call sees a move of more than 10 and
		// sorts.
		lastPosition = transform.position + transform.forward * 15f;
	}
	
	private void ResortNodes() {
		if (entrances.Count == 0) {
			return;
		}
		// Re-sort only after the player has moved more than 10 units, or when the current entrance
		// is beyond activeRadius + 40. Sorting by distance means the nearest entrances are tried
		// first.
		if (Vector3.Distance(lastPosition, transform.position)>10 || Vector3.Distance(graph.GetNodePosition(entrances[entranceIndex]), transform.position)> carList.activeRadius+40) {
			entrances.Sort(new NodeComparer(graph, transform.position));
			entranceIndex = 0;
			lastPosition = transform.position;
		}
	}
	
	private bool IsBehindPlayer(int node) {
		Vector3 pos = graph.GetNodePosition(node);
		// The angle is taken against the vector from the node to the player. A node directly
		// behind gives 0° and one straight ahead gives 180°, so only nodes within 75° of the
		// facing direction count as ahead.
		return Vector3.Angle(transform.forward, transform.position - pos) < 105f;
	}
	
	void Update () {
		if (Time.timeScale == 0) {
			return;
		}
		ActivateNextVehicle();
		// Queued activations above still run while the player is stopped; only new generation is
		// skipped.
		if (playerBicycle != null && generateWhenPlayerStops==false && playerBicycle.currentSpeed<2) {
			return;
		}
		if (pauseGenerationTime > 0) {
			pauseGenerationTime-=Time.deltaTime;
			return;
		}
		pauseGenerationTime = 0;
		// This is the average frame rate since startup, not the current frame's rate.
		float fps = Time.frameCount/Time.time;
		// SwitchToNextEntrance sets this when the index wraps to 0, which ends this frame's loop
		// after at most one pass.
		reachedEntrancesListEnd = false; //to keep us alive for extra runs
		ResortNodes();
		//minimum 5 generations per seconds for 60 fps (normally it's 30, which makes it 2.5 gen per second)
		for (int i = 0; i < generationsPerFrame*(60f/fps) && reachedEntrancesListEnd==false; i++) {
			Generate();
		}
		if (pedesteriansCountDisplay != null) {
			pedesteriansCountDisplay.text = "("+carList.GetPedestrianCount()+")";
			vehiclesCountDisplay.text = "(" + carList.GetNonPedestrianCount() +")";
		}
	}
	
	private void SwitchToNextEntrance() {
		entranceIndex++;
		if (entranceIndex == entrances.Count) {
			entranceIndex = 0;
			reachedEntrancesListEnd = true;
		}
	}
	
	private bool Generate() {
		if (entrances != null && entrances.Count > 0) {
			int generateAt = entrances[entranceIndex];
			float distance = distanceBetweenCars;
			bool isPedestrianCrossing = true;
			List<int> outgoingEdges = graph.GetOutgoingEdges(generateAt);			
			if (outgoingEdges.Count==0) { //safety check, shouldn't happen anyway because it's filtered beforehand
				SwitchToNextEntrance();
				return false;
			}
			List<int> outEdges = graph.GetOutgoingEdges(generateAt);
			foreach(int outEdge in outEdges) {
				if (!graph.OnlyPedestrians(outEdge)) {
					isPedestrianCrossing = false;
					break;
				}
			}
			bool isWithTram = false;
			foreach (int outEdge in outEdges) {
				if (graph.AllowsVehicleType(VehicleType.Tram, outEdge)) {
					isWithTram = true;
					break;
				}
			}
			if (isWithTram) {
				distance = distanceBetweenTrams;
				//don't assimilate other trams - they just work differently
				if (graph.GetIncomingEdges(generateAt).Count>0) {
					SwitchToNextEntrance();
					return false;
				}
			}
			if (isPedestrianCrossing) {
				distance = distanceBetweenPedestrians;
			}
			string playersCrossing = null;
			// With a player and outside simulation mode, a non-tram vehicle is placed only if its
			// route reaches the player's next crossing. The node must also be ahead of the player
			// and within maxGenerationDistance.
			if (simulationMode == false && isWithTram==false && playerBicycle!=null) {
				playersCrossing = GetPlayersNextCrossing();
				if (isPedestrianCrossing == false && LeadsToPlayerCrossing(outgoingEdges[0], playersCrossing) == false) {
					SwitchToNextEntrance();
					return false;
				}
				if (isPedestrianCrossing == false) { //usually pedestrians just need to be in range and by default they'll make it. No need to bother with visibility, planting them for 1-2 secs will allow them to adjust to whatever we need
					if (IsBehindPlayer(generateAt) || Vector3.Distance(transform.position, graph.GetNodePosition(generateAt))> maxGenerationDistance) {
						SwitchToNextEntrance();
						return false;
					}
				}
			}
			if (isPedestrianCrossing && carList.GetPedestrianCount() >= maxPedestrians) {
				SwitchToNextEntrance();
				return false;
			}
			int activationQueueBicycle = GetActivationQueueCount(VehicleType.Bicycle);
			int activationQueueCar = GetActivationQueueCount(VehicleType.Car);
			int activationQueueTram = GetActivationQueueCount(VehicleType.Tram);
			// Queued bicycles and cars count toward the cap, so delayed vehicles cannot push the
			// total past maxNonPedestrians.
			if (isPedestrianCrossing == false && carList.GetNonPedestrianCount() + activationQueueBicycle + activationQueueCar >= maxNonPedestrians) {
				SwitchToNextEntrance();
				return false;
			}
			if (DeniedByVisibility(generateAt) == false) {
				if (AreCarsNearby(generateAt, distance, isPedestrianCrossing)==false) {
					//choose a type of vehicle
					int nextEdge = graph.GetOutgoingEdges(generateAt)[0];
					List<VehicleType> edgesVehicleTypes = graph.GetAllowedVehicleTypes(nextEdge);
					availableTypes.Clear();
					foreach (VehicleType type in edgesVehicleTypes) {
						bool addType = true;
						if (type==VehicleType.Tram && carList.GetTramsCount() + activationQueueTram >= maxTrams) {
							addType = false;
						}
						// Example: a ratio of 0.25 with 40 non-pedestrians allows 10 bicycles,
						// queued ones included.
						if (type==VehicleType.Bicycle && carList.GetBicyclesCount() + activationQueueBicycle >= bicycleRatio*maxNonPedestrians) {
							addType = false;
						}
						if (addType) {
							availableTypes.Add(type);
						}
					}
					if (availableTypes.Count == 0) {
						SwitchToNextEntrance();
						return false;
					}
					// The type is picked uniformly from the types allowed on the first outgoing
					// edge that are still under their caps.
					VehicleType typeOfVehicle = availableTypes[UnityEngine.Random.Range(0,availableTypes.Count)];
					TrafficVehicle v = GetFromCache(typeOfVehicle);
					if (v == null) {
						SwitchToNextEntrance();
						return false;
					}
					v.transform.position = graph.GetNodePosition(generateAt);
					// The numeric suffix is stripped again in AddToCache by cutting at the first
					// space.
					v.name = v.name + " " + globalCounter++;
					MovementReporter reporter = v.GetComponent<MovementReporter>();
					if (reporter != null) {
						reporter.ClearActorName(); //restart names
					}
					if (v.typeOfVehicle == VehicleType.Pedestrians) { 
						ActivateVehicle(v);
					}
					else {
						int edge = graph.GetOutgoingEdges(generateAt)[0];
						float eta = -1;
						if (playerBicycle != null) {
							// The distance already covered on the player's current edge, or 0 when
							// the player has no edge.
							float playerElapsed = playerBicycle.currentEdge == -1 ? 0 : graph.GetEdgeLength(playerBicycle.currentEdge) - playerBicycle.GetDistanceToGoal();
							eta = EstimateArrivalTime(playerBicycle.currentEdge, playerElapsed, playerBicycle.maxSpeed, playersCrossing);
						}
						float etaForThis = EstimateArrivalTime(edge, 0, v.maxSpeed, playersCrossing);
						if (eta == -1 || etaForThis == -1) { //nothing we can do here
							ActivateVehicle(v);
						}
						else {
							if (eta<etaForThis) { //we will reach the crossing before the player, normal activation
								ActivateVehicle(v);
							}
							else {
								// Delays activation so both arrive at the crossing together.
								// Example: player eta 6 s and vehicle eta 4 s give a 2 s delay.
								float delta = eta-etaForThis;
								float activationTime = Time.time + delta;
								// Keys are activation times, so equal times are pushed back one
								// frame at a time until the key is unique.
								while (activationQueue.ContainsKey(activationTime)) { //another one is due at that time: a frame later
									activationTime += Time.deltaTime;
								}
								v.gameObject.SetActive(false); //a new one comes active from its prefab
								activationQueue.Add(activationTime, v);
								// With a delta of 0 the vehicle is due now and is activated on
								// this call.
								ActivateNextVehicle();
							}
						}
					}
				}
			}
		}
		SwitchToNextEntrance();
		return true;
	}
	
	//vehicles that are in the queue for activation, counted by type
	private int GetActivationQueueCount(VehicleType typeOfVehicle) {
		int count = 0;
		foreach (TrafficVehicle v in activationQueue.Values) {
			if (v.typeOfVehicle == typeOfVehicle) {
				count++;
			}
		}
		return count;
	}
	
	private float EstimateArrivalTime(int startEdge, float elapsedDistance, float maxSpeed, string crossing) {
		if (startEdge == -1 || string.IsNullOrEmpty(crossing)) {
			return -1;
		}
		float edgeLength = graph.GetEdgeLength(startEdge);
		// Travel time uses the lower of the vehicle and edge speed limits. Example: a 40 m edge
		// with 10 m covered, vehicle 15 and edge 10, gives 30 / 10 = 3 s.
		float estimate = (edgeLength-elapsedDistance) / Mathf.Min(maxSpeed, graph.GetMaxSpeed(startEdge));
		if (elapsedDistance == 0) {
			// Only for a vehicle starting at the edge's beginning. Example: maxSpeed 15 adds 0.5
			// s.
			estimate += maxSpeed / 30; //~ deceleration time
		}
		int edge = graph.GetNextEdge(startEdge);
		// Sums edges up to, but not including, the first edge in the crossing's group. Returns -1
		// if the route ends first.
		while (edge != -1 && crossing.Equals(graph.GetIntersectionGroup(edge))==false) {
			edgeLength = graph.GetEdgeLength(edge);
			estimate += edgeLength / Mathf.Min(maxSpeed, graph.GetMaxSpeed(edge));
			edge = graph.GetNextEdge(edge);
		}
		if (edge == -1) {
			return -1;
		}
		return estimate;
	}
	
	private void ActivateVehicle(TrafficVehicle vehicle) {
		vehicle.gameObject.SetActive (true);
		allVehicles.Add(vehicle);
	}
	
	/// <summary>
	/// Activates at most one vehicle per call: the one with the earliest key, once that time has
	/// passed.
	/// </summary>
	private void ActivateNextVehicle() {
		float next = -1;
		float activationTime;
		foreach (var key in activationQueue.Keys) {
			activationTime = key;
			if (next==-1 || activationTime<next) {
				next = activationTime;
			}
		}
		if (next != -1 && next <= Time.time) {
			TrafficVehicle dueToActivate = null;
			if (activationQueue.TryGetValue(next, out dueToActivate)) {
				ActivateVehicle(dueToActivate);
				activationQueue.Remove(next);
			}
		}
	}
	
	//based on *player's* nextEdge
	private string GetPlayersNextCrossing() {
		if (playerBicycle == null) {
			return null;
		}
		int edge = playerBicycle.nextEdge;
		if (edge == -1) {
			return null;
		}
		string crossing = graph.GetIntersectionGroup(playerBicycle.nextEdge);
		int counter = 50;
		// Looks at most 50 further edges for a crossing; it returns null if the route ends first.
		while (string.IsNullOrEmpty(crossing) && counter-->0) {
			edge = graph.GetNextEdge(edge);
			if (edge == -1) {
				return null;
			}
			crossing = graph.GetIntersectionGroup(edge);
		}
		return crossing;
	}
	
	//checks if the given crossing lies ahead of the edge
	private bool LeadsToPlayerCrossing(int edge, string playersCrossing) {
		// Without a known player crossing this returns false, so no non-pedestrian vehicle is
		// generated there.
		if (string.IsNullOrEmpty(playersCrossing)) {
			return false;
		}
		edge = graph.GetNextEdge(edge);
		while (edge != -1) {
			string cr = graph.GetIntersectionGroup(edge);
			if (playersCrossing.Equals(cr)) {
				return true;
			}
			edge = graph.GetNextEdge(edge);
		}
		return false;
	}
	
	private bool AreCarsNearby(int nodeIndex, float searchRadius, bool pedestrianSearch) {
		if (pedestrianSearch) { //just check for pedestrians in the area around the node (probably not needed because pedestrians are rather sparsed)
			foreach (TrafficVehicle vehicle in allVehicles) {
				if (vehicle.typeOfVehicle == VehicleType.Pedestrians) {
					if (vehicle != null && Vector3.Distance(graph.GetNodePosition(nodeIndex), vehicle.transform.position) < searchRadius) {
						return true;
					}
				}
			}
		}
		else { //cars: three edges crossing at a node is not that common
			foreach (int edge in graph.GetOutgoingEdges(nodeIndex)) {
				var list = graph.GetCarsList(edge);
				if (list.Count>0 && Vector3.Distance(list.Last().transform.position, graph.GetNodePosition(nodeIndex)) < searchRadius) {
					return true;
				}
			}
			foreach (int edge in graph.GetIncomingEdges(nodeIndex)) {
				var list = graph.GetCarsList(edge);
				if (list.Count>0 && Vector3.Distance(list[0].transform.position, graph.GetNodePosition(nodeIndex)) < searchRadius) {
					return true;
				}
			}
		}
		return false;
	}
	
	/**
	 * Returns true if the node could be seen from the player's point of view
	 */
	private bool DeniedByVisibility(int node) {
		return DeniedByVisibility(graph.GetNodePosition(node));
	}
	
	//checks each car (mostly traffic vehicles) if its line of sight is not obstructed 
	private bool DeniedByVisibility(Vector3 generatePos) {
		if (generateOnVisibleNodes) { //if allowed, sure, generate wherever you want
			return false;
		}
		float newPosDistanceToPlayer = Vector3.Distance(transform.position, generatePos);
		// Example: with a view distance of 350, nodes 360–390 units away are always allowed.
		if (newPosDistanceToPlayer> playerViewDistance + 10 && newPosDistanceToPlayer < playerViewDistance+40) { //ok, its a bit further away but it still has some chances to get involved
			return false;
		}
		RaycastHit hit;
		Vector3 target = generatePos;
		if (cam == null) {
			cam = GetComponentInChildren<Camera>();
		}
		// The ray aims at the camera, or at the nearest vehicle on the player's stretch toward the
		// next intersection entrance.
		Vector3 distantPos = cam.transform.position; //new car must not appear in player's point of view
		
		if (playerBicycle.currentEdge!=-1 
			&& graph.OnlyPedestrians(playerBicycle.currentEdge)==false 
			&& string.IsNullOrEmpty(graph.GetIntersectionGroup(playerBicycle.currentEdge))) {
				int entrance = GetNextEntrance(playerBicycle.currentEdge);
				if (entrance != -1) {
					Vector3 entrancePos = graph.GetNodePosition(entrance);
					float distToPlayer = Vector3.Distance(transform.position, entrancePos);
					foreach (TrafficVehicle veh in allVehicles) {
						if (veh != playerBicycle && veh.currentEdge!=-1 && (veh.currentEdge==playerBicycle.currentEdge || IsExtensionOf(playerBicycle.currentEdge, veh.currentEdge))) {
							float d = Vector3.Distance(veh.transform.position, entrancePos);
							if (d<distToPlayer) {
								distToPlayer = d;
								distantPos = veh.transform.position;
							}
						}
					}
				}				
		}
		
		distantPos.y += 0.5f;
		target.y += 0.5f; //we raycast a bit higher
		// The ray runs from the raised spawn point toward that target, limited to the distance to
		// the player. No hit means a clear line of sight, so generation is denied.
		if (Physics.Raycast(new Ray(target, distantPos-generatePos), out hit, newPosDistanceToPlayer) == false) {
			//nothing between
			return true;
		}
		else {
			return false;
		}
	}
	
	private int GetNextEntrance(int edge) {
		if (edge==-1) {
			return -1;
		}
		edge = graph.GetNextEdge(edge);
		while (edge != -1) {
			string cr = graph.GetIntersectionGroup(edge);
			if (string.IsNullOrEmpty(cr)==false) {
				return graph.GetStartNode(edge);
			}
			edge = graph.GetNextEdge(edge);
		}
		return -1;
		
	}
	
	/// <summary>
	/// True only if destEdge is reached through next edges without passing any intersection edge,
	/// sourceEdge included.
	/// </summary>
	private bool IsExtensionOf(int sourceEdge, int destEdge) {
		if (string.IsNullOrEmpty(graph.GetIntersectionGroup(sourceEdge))==false) {
			return false;
		}
		int nextEdge = graph.GetNextEdge(sourceEdge);
		do {
			if (nextEdge == -1) {
				return false;
			}
			string cr = graph.GetIntersectionGroup(nextEdge);
			if (string.IsNullOrEmpty(cr)==false) {
				return false;
			}
			if (nextEdge == destEdge) {
				return true;
			}
			nextEdge = graph.GetNextEdge(nextEdge);
		} while (nextEdge!=-1);
		return false;
	}
	
	
	
	/// <summary>
	/// Returns the start nodes of the incoming edges that feed into the given intersection group.
	/// Returns null for an empty group.
	/// </summary>
	private List<int> GetIntersectionEntrances(string intersectionGroup) {
		if (string.IsNullOrEmpty(intersectionGroup)) {
			return null;
		}
		List<int> entrances = new List<int>();
		for (int i=0;i<graph.GetNodeCount();i++) {
			if (graph.GetIncomingEdges(i).Count>0 && graph.GetOutgoingEdges(i).Count>0
				&& intersectionGroup.Equals(graph.GetIntersectionGroup(graph.GetOutgoingEdges(i)[0])) && string.IsNullOrEmpty(graph.GetIntersectionGroup(graph.GetIncomingEdges(i)[0]))) {
					entrances.Add(graph.GetStartNode(graph.GetIncomingEdges(i)[0]));
			}
		}
		return entrances;
	}
	
	//prepares a list of allowed prefabs (of a given type)
	private List<GameObject> GettPrefabsForType(VehicleType vType) {
		if (sublist == null) {
			sublist = new List<GameObject>();
		}
		sublist.Clear();
		foreach (GameObject pref in vehiclesPrefabs) {
			if (pref.GetComponent<TrafficVehicle>().typeOfVehicle == vType) {
				sublist.Add(pref);
			}
		}
		return sublist;
	}
	
	/// <summary>
	/// Resets routing and motion state so a reused vehicle starts fresh when GetFromCache hands it
	/// out again.
	/// </summary>
	public void AddToCache(TrafficVehicle v) {
		v.gameObject.SetActive(false);
		v.currentEdge = -1;
		v.nextEdge = -1;
		v.currentSpeed = 0;
		v.stopDistance = -1;
		v.stopReason = null;
		v.nextNode = -1;
		v.name = v.name.Split(' ')[0]; //base one is the same prefab, without the number
		cache.Add(v);
	}
	
	public TrafficVehicle GetFromCache(VehicleType type) {
		int index=-1;
		for (int i=0;i<cache.Count;i++) {
			if (cache[i].typeOfVehicle == type) {
				index = i;
				break;
			}
		}
		if (index == -1) {
			var availablePrefabs = GettPrefabsForType(type);
			if (availablePrefabs.Count == 0) {
				return null;
			}
			GameObject prefToUse = availablePrefabs[UnityEngine.Random.Range(0, availablePrefabs.Count)];
			GameObject newObj = MonoBehaviour.Instantiate(prefToUse);
			var comp = newObj.GetComponent<TrafficVehicle>();
			comp.name = prefToUse.name;
			// Applied only to new instances; vehicles taken from the cache keep their current
			// maxSpeed.
			if (comp.typeOfVehicle == VehicleType.Pedestrians && maxPedestrians>10) {
				comp.maxSpeed = comp.maxSpeed * 2.25f;
			}
			return comp;
		}
		else {
			TrafficVehicle goodType = cache[index];
			cache.RemoveAt(index);
			return goodType;
		}
	}
}

/// <summary>
/// Orders nodes by ascending distance from the position captured at construction.
/// </summary>
class NodeComparer : IComparer<int> {
	CompiledGraph graph;
	Vector3 pos;
	public NodeComparer(CompiledGraph graph, Vector3 pos) {
		this.graph = graph;
		this.pos = pos;
	}
	
	public int Compare(int x, int y) {
		float one = Vector3.Distance(pos, graph.GetNodePosition(x));
		float two = Vector3.Distance(pos, graph.GetNodePosition(y));
		if (one < two) {
			return -1;
		}
		if (one > two) {
			return 1;
		}
		return 0;
	}
}
