using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Immediately after the reference to the CompiledGraph, I've added some common properties and fields which all vehicles will need.
/// There's also a KMPH_TO_MPS constant, which the math in the movement update uses to convert from km/h to m/s as mentioned earlier.
/// </summary>
public class TrafficVehicle : MonoBehaviour
{
    private CompiledGraph graph;

    /// <summary>
    /// -1 in currentEdge, nextEdge or nextNode means "none". Every method checks for it before
    /// indexing the graph.
    /// </summary>
    [HideInInspector]
    public int currentEdge = -1;
    [HideInInspector]
    public int nextEdge = -1;
    [HideInInspector]
    public int nextNode = -1;

    /***********************************************************************/
    /**********************NOVO: ZAJEDNIČKA POLJA***************************/
    /***********************************************************************/
    [HideInInspector]
    public DirectionLabel intendedTurn;

    [HideInInspector]
    public Vector3 nextNodePosition;
    [HideInInspector]
    public Vector3 previousNodePosition;

    [HideInInspector]
    public float currentEdgeLength;

    /// <summary>
    /// Koordinate za zaustavljanje koje osigurav oko 2m razdaljine između lica auta i čvora. (duž trenutne grane uvek)
    /// </summary>
    [HideInInspector]
    public Vector3 beforeNodeStopPosition;

    [HideInInspector]
    public Vector3 currentEdgeVector;

    [HideInInspector]
    public float currentEdgeAngle;

    [HideInInspector]
    public bool currentEdgeIsVertical;

    [HideInInspector]
    public List<int> conflictingFirstEdges;
    [HideInInspector]
    public List<int> conflictingAllEdges; // svi konfliktni edge-ovi do prvog slobodnog indeksa ukljucujuci i njega
    [HideInInspector]
    public List<int> entrancesOfInterest;
    [HideInInspector]
    public List<int> zebraWatchList;

    /// <summary>
    /// Speeds here (currentSpeed, maxSpeed, graph edge speed, acceleration per second) are in km/h.
    /// 1000 / 3600 ≈ 0.2778, so 50 km/h moves 13.9 m/s.
    /// </summary>
    public const float KMPH_TO_MPS = 0.2778f;

    public VehicleType typeOfVehicle = VehicleType.Car;

    public bool isPlayer = false;
    public float nodeReachThreshold = 1;
    public float incomingDetectionThreshold = 5;

    /// <summary>
    /// The maxSpeed field specifies the top speed this car accelerates to.
    /// </summary>
    public float maxSpeed = 100.0f;

    /// <summary>
    /// When we detect an obstacle in the path we store the stopping distance in the stopDistance field. We initialize this to -1 to indicate that we have not detected any obstacles so far.
    /// </summary>
    [HideInInspector]
    public float stopDistance = -1.0f;

    public float acceleration = 30.0f;


    /// <summary>
    /// The vehicle this one is currently waiting for. StopForTraffic and OnObstacleDetected follow
    /// these links to avoid two vehicles waiting on each other.
    /// </summary>
    public TrafficVehicle stopReason;
    //When a car detects an obstacle, it stops and publishes the position where the obstacle was detected to global variable stopPosition as well as the detection distance to global variable stopDistance.
    private Vector3 stopPosition;

    [HideInInspector]
    public float currentSpeed;

    private Vector3 lastPos = Vector3.zero;

    //When a car reaches the node, it removes itself from the list of active vehicles thus marking itself for destruction.
    private List<TrafficVehicle> globalList;

    private Animator bikeAnimator;
    private Rigidbody rb;
    private SphereCollider detCollider;
    private PedestrianAnimator anim;

    void Start()
    {
        graph = FindObjectOfType<CompiledGraph>();
        rb = GetComponent<Rigidbody>();
        // Depends on GlobalSceneManager having resolved the car list in its Awake, which runs
        // before any Start.
        globalList = GlobalSceneManager.GetCarList().allVehicles;

        this.conflictingFirstEdges = new List<int>();
        this.conflictingAllEdges = new List<int>();
        this.entrancesOfInterest = new List<int>();
        // zebraWatchList and the animator exist only for non-car types. Every use of
        // zebraWatchList sits behind the same type check.
        if (this.typeOfVehicle != VehicleType.Car)
        {
            this.zebraWatchList = new List<int>();
            this.anim = this.GetComponent<PedestrianAnimator>();
        }
        bikeAnimator = GetComponent<Animator>();
    }

    private Vector3 detectorPos
    {
        get
        {
            // Only trams offset their detection point. Every other type measures from the
            // transform position.
            if (typeOfVehicle != VehicleType.Tram)
                return Vector3.zero;
            if (detCollider == null)
            {
                var colliders = GetComponents<SphereCollider>();
                foreach (var col in colliders)
                    if (col.isTrigger)
                    {
                        detCollider = col;
                        break;
                    }
            }

            // Vector3 converts to Vector4 with w = 0, so the matrix only rotates and scales the
            // sphere centre. The result is an offset that callers add to transform.position.
            return transform.localToWorldMatrix * detCollider.center;
        }
    }
    /// <summary>
    /// The player snaps to its nearest edge every frame. AI vehicles search only until they are on
    /// an edge; after that UpdateNavigation moves them between edges. On first acquiring an edge,
    /// an AI vehicle is turned to face its goal node.
    /// </summary>
    void Update()
    {
        if (isPlayer || currentEdge == -1)
        {
            UpdateCurrentEdge();
            if (!isPlayer && currentEdge != -1)
            {
                Vector3 lookAtTarget = this.graph.GetGoalNodePosition(this.currentEdge);
                lookAtTarget.y = transform.position.y;

                transform.LookAt(lookAtTarget);
            }
        }
        if (typeOfVehicle == VehicleType.Bicycle)
        {
            if (bikeAnimator != null && !isPlayer)
                bikeAnimator.SetFloat("Speed", currentSpeed);
        }
    }

    /// <summary>
    /// Order matters. Navigation may switch or recycle the edge first. Each stop check then only
    /// ever lowers stopDistance, and UpdateSpeed consumes the result before movement.
    /// </summary>
    void FixedUpdate()
    {
        if (!isPlayer)
        {
            UpdateNavigation();
            UpdateNextNodeStop();
            if (typeOfVehicle != VehicleType.Car)
            {
                UpdateTrafficRegulation();
                UpdateZebraCrossingHandling();
            }
            UpdateSpeed();
            UpdateMovement();
        }
        else
        {
            // The player is not moved here. stopDistance is cleared every step so it reflects only
            // the current node and traffic state.
            stopDistance = -1;
            UpdateNextNodeStop();
            UpdateTrafficRegulation();
        }
    }

    /// <summary>
    /// Motion update does basically three things. First, it tries to face the car towards the next node it is supposed to move to. 
    /// Next, it calculates how much distance to move based on speed. And finally it updates the position of your car.
    /// 
    /// I rotate the car using the Lerp() method to smoothly interpolate it's orientation towards the the next node. 
    /// To compute the vector pointing towards next node I just subtract current position from the next nodes position. 
    /// 
    /// To assure the position update at every frame is stable I move the car at every fixed update. 
    /// To determine how far to move at every update we multiply the cars speed by Time.fixedDeltaTime. 
    /// We use Time.fixedDeltaTime instead of Time.deltaTime because this particular update code is called after fixed intervals
    /// using FixedUpdate() and not after variable intervals using regular Update(). 
    /// This is important because assuring a constant calling interval is important in assuring a smooth motion.
    /// </summary>
    void UpdateMovement()
    {
        if (currentEdge == -1) return;

        Vector3 nextNodeVector = nextNodePosition - transform.position;

        // Vector3.Angle is unsigned (0..180); the sign of the cross product's y gives the turning
        // side. A target at (-1,0,0) yields -90.
        float newAngle = Vector3.Angle(Vector3.forward, nextNodeVector);
        float cross = Vector3.Cross(Vector3.forward, nextNodeVector).y;
        if (cross < 0) newAngle *= -1;

        // Eases toward the target yaw. With a 0.02 s fixed step the factor is 0.12, so about 12%
        // of the remaining rotation is applied per step.
        transform.rotation = Quaternion.Lerp(transform.rotation,
            Quaternion.Euler(transform.eulerAngles.x, newAngle, transform.eulerAngles.z), Time.fixedDeltaTime * 6f);

        // Physics velocity is zeroed so MovePosition is the only thing moving the vehicle. At 50
        // km/h and 0.02 s it advances about 0.28 m per step.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        rb.MovePosition(transform.position + transform.forward * currentSpeed * KMPH_TO_MPS * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Detects obstacles in the expected vehicle pass and prepares for stopping.
    /// 
    /// "For this purpose I have set up cars to use trigger collider as their detectors. 
    /// Only fault is that Unity considers triggers part of the physically modelled enviromnent, and reports all the collisions with triggers,
    /// never with the actual colliders, but since it does not matter much since we are using triggers for tagging anyway. 
    /// That is we classify collisions based on trigger detection, and computed likely distance to impact only."
    /// 
    /// Where I believe they use tag to differentiate the vehicles. In our game we can use layers, and not only for vehicles but for other components as well.
    /// 
    /// Colliders in Unity do not respond to collisions between themselves... because collision events happen when 
    /// they are about to interfere in 3D space and effectively momentarily occupy the same coordinates which is not allowed. 
    /// So Unity will not allow you to detect colider overlaps... you could have positions where they are partially overlapping visually, 
    /// but to get the position where colliders collide it uses a physics model to get just the moment they are about to collide.
    /// </summary>
    void OnObstacleDetected(Collider col)
    {
        TrafficVehicle carv = null;
        carv = col.GetComponent<TrafficVehicle>();
        // React to any contact involving the player, or to a solid collider on the same layer
        // heading within 135° of our direction, which leaves out oncoming traffic.
        if (((carv != null && (carv.isPlayer || this.isPlayer)) ||
            (col.gameObject.layer == this.gameObject.layer
                && !col.isTrigger
                && Vector3.Angle(col.transform.forward, transform.forward) < 135)))
        {
            
            // AI cars ignore physical contact with AI non-car vehicles and do not stop for them.
            // This needs a CapsuleCollider here and a BoxCollider on the other object.
            if (carv != null && typeOfVehicle == VehicleType.Car && !carv.isPlayer && carv.typeOfVehicle != VehicleType.Car)
            {
                CapsuleCollider playerCapsuleCollider = null;
                BoxCollider otherBoxCollider = null;
                playerCapsuleCollider = GetComponent<CapsuleCollider>();
                otherBoxCollider = carv.GetComponent<BoxCollider>();
                Physics.IgnoreCollision(playerCapsuleCollider, otherBoxCollider);
                return;
            }

            // Then stop behind that obstacle. The distance of the stop point depends on whether
            // we detected a pedestrian or a vehicle:
            float distance;
            // Stop gap is randomised per detection: 0.1–0.3 m for cars, 0.75–1.25 m for other
            // types.
            if (typeOfVehicle == VehicleType.Car)
                distance = UnityEngine.Random.Range(0.1f, 0.3f);
            else
                distance = UnityEngine.Random.Range(0.75f, 1.25f);

            // If we are not stopping, or if this location is closer then our current stop
            // location, replace the stop location. To do that we compute the stop position
            // by moving the car's current position forward in the direction the car is heading:
            if (stopDistance == -1 || distance < stopDistance)
            {
                // Skip a vehicle that is already stopped because of us, otherwise both would wait
                // forever. The player always counts as an obstacle.
                if (
                    (carv == null)
                    || (carv.isPlayer || carv.stopReason != this))
                {
                    stopPosition = this.transform.position + detectorPos + transform.forward * distance;
                    stopDistance = distance;
                    stopReason = carv;
                }
            } 
        }
    }

    void OnTriggerEnter(Collider col)
    {
        OnObstacleDetected(col);
    }

    void OnTriggerStay(Collider col)
    {
        OnObstacleDetected(col);
    }

    void OnCollisionEnter(Collision col)
    {
        TrafficVehicle carv = col.transform.GetComponent<TrafficVehicle>();
        if (carv != null)
        {
            // Large vehicles stop colliding physically with other large vehicles after their first
            // contact.
            if (typeOfVehicle == VehicleType.LargeVehicle)
            {
                carv = col.transform.GetComponent<TrafficVehicle>();
                if (carv != null && carv.typeOfVehicle == VehicleType.LargeVehicle)
                {
                    Physics.IgnoreCollision(GetComponent<BoxCollider>(), col.collider);
                }
            }
        }
        // Only the player hitting a pedestrian triggers the hit animation and the reported event.
        // The pedestrian must carry a PedestrianAnimator.
        if (carv != null && isPlayer && carv.typeOfVehicle == VehicleType.Pedestrians)
        {
            PedestrianAnimator an = carv.GetComponent<PedestrianAnimator>();
            an.SetHitAngle(Vector3.Angle(transform.forward, carv.transform.forward), transform.position);
            EventReporter.ReportEvent("P", transform.position.x, transform.position.z, transform.rotation.eulerAngles.y, "AP");
        }
    }

    /// <summary>
    /// Speed update is a bit complicated. 
    /// 
    /// "On each update the car checks for two things. First is whether there are any obstacles in their way that would require them to stop. Second is if this is the last leg of their journey."
    /// 
    /// //////**********************////////
    /// 
    /// "In the first case car accelerates according to predefined acceleration unless it exceeds speed specified for the edge 
    /// they are currently on, or their own specified maximum speed.
    /// 
    /// In the cases we detected obstacles in the path two things can happen. Either car is close enough to stop, in which case 
    /// it comes to a slower and slower halt, or it's not close enough so it just keeps going at maximum speed"
    /// 
    /// //////**********************////////
    /// 
    /// I check if we detected an obstacle, and reduce the deceleration rate based on the stop distance, 
    /// if we do not want to stop yet or if we are coasting towards the goal - I compute the acceleration rate based 
    /// on the acceleration, maximum node speed and maximum vehicle speed.
    /// 
    /// If we decided that we do want to come to a stop I scale current speed by the stop distance, 
    /// and if the stop is close enough and our speed is slow enough we stop it cold and reset the stop distance to 0.
    /// 
    /// </summary>
    void UpdateSpeed()
    {
        if (currentEdge == -1) return;

        // The braking window is 3 m, or the whole edge if that is shorter.
        float fakeStopDistance = Mathf.Min(3f, this.currentEdgeLength);
        // Accelerate
        if (stopDistance == -1 || stopDistance > fakeStopDistance)
        {
            currentSpeed += acceleration * Time.fixedDeltaTime;

            float graphMaxSpeed = graph.GetMaxSpeed(currentEdge);
            float carMaxSpeed = maxSpeed;
            // Speed never goes negative and never exceeds the lower of the edge limit and this
            // vehicle's maxSpeed.
            currentSpeed = Mathf.Clamp(currentSpeed, 0.0f, Mathf.Min(graphMaxSpeed, carMaxSpeed));

        }
        // Decelerate
        else
        {
            // When stop distance is small enough, start softly decreasing speed
            // (the closer we are to the object the faster we stop):
            float dist = stopDistance / fakeStopDistance;
            // Speed is scaled by the remaining fraction of the window each fixed step. With
            // stopDistance 1.5 m in a 3 m window it halves per step. Below a 0.2 ratio (0.6 m of 3
            // m), or at 2 km/h or less, it snaps to zero.
            if (dist > 0.2f && this.currentSpeed > 2)
            {
                currentSpeed = Mathf.Lerp(0f, currentSpeed, dist);
            }
            // If we are close enough or slow enough we stop the car
            else
            {
                currentSpeed = 0.0f;
                // Clearing the stop lets the next step re-detect. If the obstacle is still there,
                // the vehicle stays stopped.
                stopDistance = -1;
            }
        }
    }

    /// <summary>
    /// "Current edge update detects when a car has moved from one edge to another."
    /// 
    /// It does the following:
    /// 1. Check if the edgeList has any edges - if not return.
    /// 2. If this is the first update (lastPos is zero) or the car is new or they have strayed too far away we re-initialize the searching algorithm:
    ///     2.1 Loop through all edges in edgeList and measure the distances of through the current position. 
    ///         Keep track of shortest distance and index of the edge the car is currently on. Before comparing the current distances register
    ///         the shortest distance in case the algorithm loops further than it should.
    ///     2.2 If closest edge is exists and is closer then the edge width edge becomes current edge.
    ///     2.3 Finally shortest distance is registered and the current position is assigned as last position.
    /// </summary>
    void UpdateCurrentEdge()
    {
        if (this.graph.GetEdgeCount() == 0) return;

        // The full edge search is costly, so it runs only on the first pass, when off the graph,
        // or after moving more than 1 m since the last search. A vehicle sitting exactly at the
        // origin also triggers it.
        if (lastPos == Vector3.zero || currentEdge == -1 ||
            Vector3.Distance(transform.position, lastPos) > 1f)
        {

            int edgeIndex = this.currentEdge;
            int currentEdgeIndex = 0;

            Vector3 carPosition = this.transform.position;

            // Detour metric: distance to start plus distance to goal, minus edge length. It is 0
            // on the segment and grows with distance from it. On a 10 m edge, a point 1 m off the
            // midpoint scores 2·√26 − 10 ≈ 0.2.
            float shortestDistance =
                Vector3.Distance(carPosition, this.graph.GetStartNodePosition(currentEdgeIndex))
                + Vector3.Distance(carPosition, this.graph.GetGoalNodePosition(currentEdgeIndex))
                - this.graph.GetEdgeLength(currentEdgeIndex);

            for (int i = 1; i < this.graph.GetEdgeCount(); ++i)
            {
                float dist1, dist2, dist3, dist4;
                dist1 = Vector3.Distance(carPosition, this.graph.GetStartNodePosition(i));
                dist2 = Vector3.Distance(carPosition, this.graph.GetGoalNodePosition(i));
                dist3 = this.graph.GetEdgeLength(i);
                dist4 = dist1 + dist2 - dist3;
                if (dist4 < shortestDistance)
                {
                    shortestDistance = dist4;
                    currentEdgeIndex = i;
                }
            }

            Vector3 from = this.graph.GetStartNodePosition(currentEdgeIndex);
            Vector3 to = this.graph.GetGoalNodePosition(currentEdgeIndex);
            Vector3 line = carPosition - from;
            // The on-edge point is taken at the straight-line distance from the start, not at a
            // perpendicular projection. A point 3 m along and 4 m off the edge maps to 5 m along.
            Vector3 onLine = Vector3.Lerp(from, to, line.magnitude / this.graph.GetEdgeLength(currentEdgeIndex));

            // Accepted only within the edge width; otherwise the vehicle is treated as off the
            // graph and removed from its old edge's list.
            if (Vector3.Distance(carPosition, onLine) < this.graph.GetEdgeWidth(currentEdgeIndex))
            {
                this.currentEdge = currentEdgeIndex;

                // On an edge change, nextEdge is reset so RecalculateEdgesData picks a fresh exit,
                // and the per-edge car lists move with the vehicle.
                if (this.currentEdge != edgeIndex)
                {
                    nextEdge = -1;
                    if (edgeIndex != -1)
                        this.graph.GetCarsList(edgeIndex).Remove(this);
                    this.graph.GetCarsList(this.currentEdge).Add(this);

                }
            }
            else
            {
                this.currentEdge = -1;
                if (edgeIndex != -1)
                    this.graph.GetCarsList(edgeIndex).Remove(this);
                nextEdge = -1;
            }

            // Runs after every search, even if the edge did not change.
            RecalculateEdgesData();
            lastPos = carPosition;
        }
    }

    void UpdateNavigation()
    {
        // Do not use logic in this function if the car still has not picked a path.
        if (currentEdge == -1) return;

        float distanceToGoal = GetDistanceToGoal();
        // On edges shorter than twice nodeReachThreshold, that radius would cover both ends. A
        // fixed radius is used instead: 0.85 m, or 1.5 m for trams. With threshold 1 this applies
        // to edges under 2 m.
        float shortEdgeThreshold = typeOfVehicle != VehicleType.Tram ? 0.85f : 1.5f;
        bool nodeReached;
        if (currentEdgeLength < nodeReachThreshold * 2)
            nodeReached = distanceToGoal < shortEdgeThreshold;
        else
            nodeReached = distanceToGoal < nodeReachThreshold;

        // Stop at every node and pick another edge to go to.
        if (nodeReached)
        {
            // If the edge is terminal - recycle the car:
            if (nextEdge == -1)
            {
                // It has reached end of the graph -> return it to the cache
                stopDistance = nodeReachThreshold;
                // Terminal edge: the vehicle leaves the global and edge lists and is handed to the
                // generator's cache. The generator must exist in the scene.
                stopPosition = transform.position + detectorPos;
                globalList.Remove(this);
                graph.GetCarsList(currentEdge).Remove(this);

                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;

                FindObjectOfType<TrafficGenerator>().AddToCache(this);
            }
            // Otherwise take that edge now:
            else
            {
                // The old edge list is left before switching; RecalculateEdgesData adds the
                // vehicle to the new one.
                graph.GetCarsList(this.currentEdge).Remove(this);
                currentEdge = nextEdge;
                RecalculateEdgesData();
            }
        }
    }


    void UpdateNextNodeStop()
    {
        if (currentEdge == -1 || nextEdge == -1)
            return;

        // When the next node is closed, the stop point is beforeNodeStopPosition. On short edges
        // the vehicle stops where it is, because that point would lie behind it.
        if (!this.graph.IsNodeOpen(this.nextNode))
        {
            float distance = Vector3.Distance(transform.position + detectorPos, beforeNodeStopPosition);
            if (stopDistance == -1 || stopDistance > distance)
            {
                stopDistance = distance;
                stopPosition = beforeNodeStopPosition;
                if (currentEdgeLength < nodeReachThreshold * 2)
                {
                    stopDistance = 0;
                    stopPosition = transform.position + detectorPos;
                }
            }

        }
    }

    /// <summary>
    /// Non-car vehicles on a crossing stop in place whenever any car occupies a watched edge.
    /// </summary>
    void UpdateZebraCrossingHandling()
    {
        foreach (int edge in this.zebraWatchList)
        {
            List<TrafficVehicle> onEdges = this.graph.GetCarsList(edge);
            foreach (TrafficVehicle tv in onEdges)
            {
                if (tv.typeOfVehicle == VehicleType.Car)
                {
                    this.stopDistance = 0;
                    this.stopPosition = transform.position + detectorPos;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Shared by all vehicles. Each car decision flips it, so consecutive cars alternate between
    /// preferring intersection exits and plain exits.
    /// </summary>
    private static bool goZebra = true;
    void UpdateTrafficRegulation()
    {
        // && binds tighter than ||. The check proceeds only within 4 × nodeReachThreshold of the
        // goal, or anywhere on an edge shorter than 2 × nodeReachThreshold.
        if (currentEdge == -1 || nextEdge == -1 || GetDistanceToGoal() > nodeReachThreshold * 4 && currentEdgeLength > nodeReachThreshold * 2)
            return;

        // Any occupied edge on a conflicting path means waiting for the first vehicle listed on
        // it.
        foreach (int edge in this.conflictingAllEdges)
        {
            List<TrafficVehicle> cars = this.graph.GetCarsList(edge);
            if (cars.Count > 0)
            {
                this.StopForTraffic(cars[0]);
                return;
            }
        }

        // A larger priority number yields. An incoming vehicle with no next edge is given 9.
        int nextEdgePriority = this.graph.GetPriority(nextEdge);

        foreach (int entranceEdge in this.entrancesOfInterest)
        {
            if (this.graph.IsNodeOpen(this.graph.GetGoalNode(entranceEdge)))
            {
                List<TrafficVehicle> cars = this.graph.GetCarsList(entranceEdge);
                if (cars.Count > 0)
                {
                    TrafficVehicle tv = this.graph.GetFirstOnEdge(entranceEdge);

                    // The look-ahead distance follows the entrance edge's speed limit: 50 km/h
                    // gives 37.5.
                    this.incomingDetectionThreshold = this.graph.GetMaxSpeed(entranceEdge) * 0.75f;
                    if (tv.GetDistanceToGoal() < this.incomingDetectionThreshold &&
                        this.conflictingFirstEdges.Contains(tv.nextEdge))
                    {
                        int priority;
                        if (tv.nextEdge != -1)
                            priority = this.graph.GetPriority(tv.nextEdge);
                        else
                            priority = 9;

                        // Equal priority: yield to the right; yield to oncoming traffic only when
                        // turning left; never yield to the left. Otherwise left turns yield to
                        // non-left turns, and non-straight moves yield to straight ones.
                        if (nextEdgePriority == priority)
                        {
                            if (this.graph.IsFromRight(this.currentEdge, entranceEdge))
                            {
                                this.StopForTraffic(tv);
                                return;
                            }
                            else if (this.graph.IsFromOpposite(this.currentEdge, entranceEdge))
                            {
                                if (this.intendedTurn == DirectionLabel.Left)
                                {
                                    this.StopForTraffic(tv);
                                    return;
                                }
                            }
                            else if (this.graph.IsFromLeft(this.currentEdge, entranceEdge))
                            {
                                // no stopping
                            }
                            else
                            {
                                if (this.intendedTurn == DirectionLabel.Left && tv.intendedTurn != DirectionLabel.Left)
                                {
                                    this.StopForTraffic(tv);
                                    return;
                                }
                                else if (this.intendedTurn != DirectionLabel.Forward && tv.intendedTurn == DirectionLabel.Forward)
                                {
                                    this.StopForTraffic(tv);
                                    return;
                                }
                            }
                        }
                        else if (nextEdgePriority > priority)
                        {
                            this.StopForTraffic(tv);
                            return;
                        }
                    }
                }
            }
        }

        // Reached only when nothing requires waiting, so the previous reason is dropped.
        stopReason = null;
    }

    /// <summary>
    /// Up to 20 links are followed, which bounds the walk when the chain loops without reaching
    /// this vehicle. If it does reach this vehicle, no stop is set.
    /// </summary>
    void StopForTraffic(TrafficVehicle stopFor)
    {
            if (stopFor != null)
            {
                // Ovdje stavljamo petlju koja osigurava da auto koji je zaustavio ovaj drugi auto - ne zaustavlja auto koji stoji zbog samog tog auta
                var roadblock = stopFor.stopReason;
                int tries = 20;
                while (roadblock != null && roadblock != this && tries-- > 0)
                    roadblock = roadblock.stopReason;
                if (roadblock == this)
                {
                    stopFor = null;
                    return;
                }
            }
            this.stopReason = stopFor;
            float distance = Vector3.Distance(this.beforeNodeStopPosition, transform.position + detectorPos);
            // Already past the stop line, or on a short edge: stop in place instead.
            if (currentEdgeLength < nodeReachThreshold * 2 || 
                this.GetDistanceToGoal() < distance) {
                this.stopDistance = 0;
                this.stopPosition = transform.position + detectorPos;
            }
            else if (this.stopDistance == -1 || distance < stopDistance)
            {
                this.stopDistance = distance;
                this.stopPosition = this.beforeNodeStopPosition;
            }
            
    }
    
    public void RecalculateEdgesData()
    {
        if (this.currentEdge != -1)
        {
            this.nextNode = this.graph.GetGoalNode(this.currentEdge);
            this.nextNodePosition = this.graph.GetNodePosition(this.nextNode);
            this.previousNodePosition = this.graph.GetStartNodePosition(this.currentEdge);
            this.currentEdgeLength = this.graph.GetEdgeLength(this.currentEdge);
            // Stop line sits 2 × nodeReachThreshold before the goal node. On a 20 m edge with
            // threshold 1 it is 18 m from the start.
            this.beforeNodeStopPosition = previousNodePosition + (nextNodePosition - previousNodePosition).normalized * (currentEdgeLength - nodeReachThreshold * 2);

            List<TrafficVehicle> vehiclesWatch = this.graph.GetCarsList(this.currentEdge);
            // Guards against listing the same vehicle twice on one edge.
            if (!vehiclesWatch.Contains(this))
            {
                vehiclesWatch.Add(this);
            }

            this.currentEdgeVector = graph.GetEdgeVector(this.currentEdge);
            this.currentEdgeAngle = Vector3.Angle(Vector3.forward, currentEdgeVector);
            var cross = Vector3.Cross(Vector3.forward, currentEdgeVector).y;
            if (cross < 0) currentEdgeAngle *= -1;
            // True unless the edge angle rounds to ±90°, i.e. runs along x. 89.6° rounds to 90 and
            // gives false.
            this.currentEdgeIsVertical = Mathf.Abs(Mathf.RoundToInt(this.currentEdgeAngle)) != 90;

            List<int> possibleExits = this.graph.GetOutgoingOfType(typeOfVehicle, this.nextNode);
            if (possibleExits.Count > 0)
            {
                // The player takes the first exit if none is chosen yet, then any exit matching
                // intendedTurn; the last match wins. intendedTurn itself is not derived here.
                if (isPlayer)
                {
                    foreach (int edge in possibleExits)
                    {
                        if (nextEdge == -1 || this.graph.GetEdgeDirection(edge) == this.intendedTurn) { 
                            this.nextEdge = edge;
                        }
                    }
                }
                else
                {
                    if (typeOfVehicle != VehicleType.Car)
                    {
                        // Non-car vehicles pick a random exit; the max bound of the int overload
                        // is exclusive.
                        nextEdge = possibleExits[UnityEngine.Random.Range(0, possibleExits.Count)];
                    }
                    else
                    {
                        // Cars take the first exit matching the current goZebra preference and
                        // fall back to the first exit.
                        this.nextEdge = -1;

                        for (int i = 0; i < possibleExits.Count; i++)
                        {
                            if ((goZebra && !string.IsNullOrEmpty(this.graph.GetIntersectionGroup(possibleExits[i]))) ||
                                (!goZebra && string.IsNullOrEmpty(this.graph.GetIntersectionGroup(possibleExits[i]))))
                            {
                                this.nextEdge = possibleExits[i];
                                break;
                            }
                        }
                        if (this.nextEdge == -1) this.nextEdge = possibleExits[0];
                        goZebra = !goZebra;
                    }
                    this.intendedTurn = this.graph.GetEdgeDirection(this.nextEdge);
                }
            }
            else
            {
                this.nextEdge = -1;
            }
            // Must run after nextEdge is chosen, since the conflict sets depend on it.
            UpdateIncomingEdges();

            // List.Remove drops only the first occurrence, so the repeated call removes up to two
            // copies of our own next edge. Our own entrance is never watched.
            this.conflictingAllEdges.Remove(this.nextEdge);
            this.conflictingAllEdges.Remove(this.nextEdge);

            this.entrancesOfInterest.Remove(this.currentEdge);

        }
    }

    private bool ContainsPedestriansEdge(List<int> edges)
    {
        foreach (var edge in edges)
        {
            if (this.graph.OnlyPedestrians(edge))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the conflict sets from scratch. With no next edge they stay empty, which disables
    /// traffic regulation.
    /// </summary>
    void UpdateIncomingEdges()
    {
        this.conflictingFirstEdges.Clear();
        this.conflictingAllEdges.Clear();
        this.entrancesOfInterest.Clear();

        if (this.typeOfVehicle != VehicleType.Car)
        {
            this.zebraWatchList.Clear();
        }

        if (this.nextEdge == -1)
            return;

        string currentIG = this.graph.GetIntersectionGroup(this.currentEdge);
        // Already inside an intersection group: non-cars keep its edges as a watch list only if
        // one is pedestrian-only. Cars watch nothing.
        if (!string.IsNullOrEmpty(currentIG))
        {
            if (typeOfVehicle != VehicleType.Car)
            {
                this.zebraWatchList = this.graph.GetIntersectionGroupEdges(this.currentEdge);
                if (ContainsPedestriansEdge(this.zebraWatchList))
                    return;

                else
                    this.zebraWatchList.Clear();
            }
            return;
        }


        // Moj edge:
        int nextEdge = this.nextEdge;
        int currentEdge = this.currentEdge;

        // Ako je next edge raskrsnica:
        string ig = this.graph.GetIntersectionGroup(nextEdge);
        if (!string.IsNullOrEmpty(ig))
        {
            // Pesaci nemaju prava:
            bool stop = true;

            // U protivnom za projeravanje raskrsnice mu radi samo do drugog koraka:
            if (nextEdge != this.nextEdge)
            {
                List<int> traceEdges = this.graph.GetIntersectionGroupEdges(nextEdge);
                if (this.ContainsPedestriansEdge(traceEdges))
                {
                    stop = false;
                }
            }

            // Dakle, ako imam pjesake na raskrsnici u potpunosti, ignorisem sve ostalo, i kreni bez stopiranja
            if (stop)
            {
                int nextEdgePriority = this.graph.GetPriority(nextEdge);
                // Svi ulazi koji nisu moj current i nisu raskrsnica. Sve ostalo su ulazi koji me zanimaju, i sredicu informacije o protivteznijama
                // Petlja prepoznaje koji akrijevi su u konfliktu sa mnom
                for (int i = 0; i < this.graph.GetEdgeCount(); i++)
                {
                    // Every plain edge except ours is a possible entrance. Its goal node's
                    // outgoing edges in the same intersection group are candidates for conflict.
                    if (i != currentEdge
                        && string.IsNullOrEmpty(this.graph.GetIntersectionGroup(i)))
                    {
                        // Sve ostale ulaze u raskrsnicu moram provjeriti
                        List<int> outgoing = this.graph.GetOutgoingEdges(this.graph.GetGoalNode(i));

                        for (int k = 0; k < outgoing.Count; k++)
                        {
                            string tig = this.graph.GetIntersectionGroup(outgoing[k]);
                            if (ig.Equals(tig) // isti je IG
                                && CheckPathConflict(nextEdge, outgoing[k])) // svi edgeovi koji su dio puta ka istom pravcu koji i moj
                            {
                                // Ja se ubacujem, moram znati za svog protivnika, zato..
                                conflictingFirstEdges.Add(outgoing[k]);
                                // Ovi ulazi probleme uzrokuju
                                entrancesOfInterest.Add(i);
                                // I svi ANCESTORI mu se racunaju, zato se taj mora ispratiti
                                for (int n = outgoing[k];
                                    n != -1 && !string.IsNullOrEmpty(this.graph.GetIntersectionGroup(n));
                                    n = this.graph.GetNextEdge(n))
                                {
                                    {
                                        // The whole chain through the intersection group counts as
                                        // occupied, so a vehicle anywhere along it blocks us.
                                        conflictingAllEdges.Add(n);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Zaključuje da li se projektovani putevi sijeku.
    /// </summary>
    bool CheckPathConflict(int a, int b)
    {
        // Paths from the same start node are not treated as conflicting. Each path is followed
        // through its intersection-group edges to the first plain edge.
        if (a == -1 || b == -1 || this.graph.GetStartNode(a) == this.graph.GetStartNode(b))
            return false;
        List<int> pathA = new List<int>(),
                    pathB = new List<int>();

        pathA.Add(a);
        pathB.Add(b);

        int edgeAIter = this.graph.GetNextEdge(a);
        int edgeBIter = this.graph.GetNextEdge(b);
        while (edgeAIter != -1 && !string.IsNullOrEmpty(this.graph.GetIntersectionGroup(edgeAIter)))
        {
            pathA.Add(edgeAIter);
            edgeAIter = this.graph.GetNextEdge(edgeAIter);
        }
        // A chain ending inside the group has no exit and is not treated as a conflict.
        if (edgeAIter == -1)
            return false;
        while (edgeBIter != -1 && !string.IsNullOrEmpty(this.graph.GetIntersectionGroup(edgeBIter)))
        {
            pathB.Add(edgeBIter);
            edgeBIter = this.graph.GetNextEdge(edgeBIter);
        }
        if (edgeBIter == -1)
            return false;


        int nodeI1 = this.graph.GetStartNode(edgeAIter);
        int nodeI2 = this.graph.GetStartNode(edgeBIter);
        // Both paths leave the group at the same node, so they merge.
        if (nodeI1 == nodeI2)
            return true;

        foreach (int ai in pathA)
        {
            Vector3 aiStart = this.graph.GetStartNodePosition(ai);
            Vector3 aiEnd = this.graph.GetGoalNodePosition(ai);
            foreach (int bi in pathB)
            {
                /************************************************************************
                    Čim jedan ležeći pravougaonik u prostoru 2D leži u cijelosti unutar drugog, 
                    onda se oni sijeku.
                 ***********************************************************************/
                Vector3 biStart = this.graph.GetStartNodePosition(bi);
                Vector3 biEnd = this.graph.GetGoalNodePosition(bi);

                // The test compares coordinate ranges and is not symmetric, so both argument
                // orders are tried.
                if (EdgesIntersect(aiStart, aiEnd, biStart, biEnd) ||
                    EdgesIntersect(biStart, biEnd, aiStart, aiEnd))
                    return true;

            }
        }

        return false;
    }

    /// <summary>
    /// Compares x/z extents of the endpoints only, without segment-crossing math. Each clause
    /// covers one combination of edge directions.
    /// </summary>
    bool EdgesIntersect(Vector3 aStart, Vector3 aGoal, Vector3 bStart, Vector3 bGoal)
    {
        return aStart.x <= bStart.x && aGoal.x >= bGoal.x && aGoal.z >= bStart.z && bGoal.z >= aStart.z ||
                aStart.x <= bGoal.x && aGoal.x >= bStart.x && aGoal.z >= bGoal.z && bStart.z >= aStart.z ||
                aStart.x >= bGoal.x && aGoal.x <= bStart.x && aStart.z >= bStart.z && aGoal.z <= bGoal.z ||
                aStart.x >= bStart.x && aGoal.x <= bGoal.x && aStart.z >= bGoal.z && aGoal.z <= bStart.z;
    }

    /// <summary>
    /// Only the player is checked. Pedestrian-only edges are exempt, and more than 100° off the
    /// edge direction counts as driving against it.
    /// </summary>
    public bool IsInOppositeDirection()
    {

        return (isPlayer &&
            currentEdge != -1 &&
            !this.graph.OnlyPedestrians(currentEdge) &&
            Vector3.Angle(transform.forward, currentEdgeVector) > 100);
    }
    /// <summary>
    /// For trams the distance is measured from the detector sphere centre, matching the stop
    /// calculations.
    /// </summary>
    public float GetDistanceToGoal()
    {
        return Vector3.Distance(transform.position + detectorPos, nextNodePosition);
    }
}
