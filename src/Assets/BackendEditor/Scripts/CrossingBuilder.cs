/*
 * Generates the drivable connections inside every crossing of the current grid state and keeps
 * them in step with stored settings. BuildCrossings sorts the scene's non-pedestrian EditorEdges
 * into eight buckets per crossing: incoming or outgoing, for each of the four sides.
 * BuildCrossingEdges passes each incoming bucket to BuildEdgesForIncomingList, which creates a
 * CrossingEdge object for every compatible in/out pair via the four Build* shape methods. It then
 * prunes redundant connections through GetSubset and CleanConnections, and swaps the starts of
 * crossing straight lanes. Pruned connections pass through the shared toDelete list and are
 * disabled. Stored CrossingEdgeProperties are then copied onto matching edges, and the result is
 * either laid out with drag markers for editing or stripped of interaction components in
 * staticMode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrossingBuilder : MonoBehaviour
{
	/// <summary>
	/// Copied once per candidate connection. The builders call GetComponent for CrossingEdge,
	/// LineRenderer and Renderer on each copy without null checks, so the prefab needs all three.
	/// </summary>
	public GameObject crossingEdgePrefab;
    /// <summary>
    /// When true, BuildCrossings strips mouse, action and collider components from every crossing
    /// edge, and RefreshEditorEdgesPositions returns at once.
    /// </summary>
    public bool staticMode;
    /// <summary>
    /// Copied for each entrance and exit point that has no marker yet; each copy is given a colour
    /// through its Renderer and set up through its CrossingEdgeDragger.
    /// </summary>
    public GameObject dragMarker;
    /// <summary>
    /// Markers created so far, kept across calls so a point that already has a marker (matched on x
    /// and y) does not get another one; ClearScene does not touch this list.
    /// </summary>
    private List<GameObject> dragMarkers = new List<GameObject>();
    /// <summary>
    /// Filled by BuildEdgesForIncomingList with the connections that lost the clean-up, across four
    /// calls for one crossing, then disabled and emptied by BuildCrossingEdges before the next
    /// crossing.
    /// </summary>
    private List<CrossingConnection> toDelete = new List<CrossingConnection>();

	/// <summary>
	/// Builds the crossing edges once, when the component starts.
	/// </summary>
	private void Start ()
	{
		BuildCrossings();
	}

    /// <summary>
    /// The true argument makes GetComponentsInChildren include inactive children, so disabled
    /// crossing edges are removed as well.
    /// </summary>
    public void ClearScene()
    {
        foreach (CrossingEdge edge in GetComponentsInChildren<CrossingEdge>(true))
        {
            Destroy(edge.gameObject);
        }
    }

    /// <summary>
    /// Rebuilds from the current grid state; it adds new crossing edges without removing existing
    /// ones.
    /// </summary>
    public void RestoreState()
    {
        BuildCrossings();
    }

	/// <summary>
	/// Requires a GridStateRepository in the scene. Each Crossing is handled independently, then
	/// the stored edge settings are applied, then the scene is prepared for editing or static
	/// display.
	/// </summary>
	private void BuildCrossings()
	{
		GridStateRepository gsr = FindObjectOfType<GridStateRepository>();
		List<RouteElement> elements = gsr.getCurrentGridState().RouteElements;

        // Fetched once and reused for every crossing; which crossing an edge belongs to is decided
        // purely by where its endpoints lie.
        EditorEdge[] editorEdges = FindObjectsOfType<EditorEdge>();

        // The eight buckets are allocated once and cleared per crossing, because
        // BuildCrossingEdges reads them directly and they must hold only the current crossing's
        // edges.
        List<EditorEdge> rightIn = new List<EditorEdge>();
        List<EditorEdge> rightOut = new List<EditorEdge>();
        List<EditorEdge> leftIn = new List<EditorEdge>();
        List<EditorEdge> leftOut = new List<EditorEdge>();
        List<EditorEdge> upIn = new List<EditorEdge>();
        List<EditorEdge> upOut = new List<EditorEdge>();
        List<EditorEdge> downIn = new List<EditorEdge>();
        List<EditorEdge> downOut = new List<EditorEdge>();

		foreach (RouteElement re in elements)
		{
			if (re is Crossing)
			{
                rightIn.Clear();
                rightOut.Clear();
                leftIn.Clear();
                leftOut.Clear();
                upIn.Clear();
                upOut.Clear();
                downIn.Clear();
                downOut.Clear();

				Crossing crossing = re as Crossing;
                foreach (EditorEdge edge in editorEdges)
                {
                    // Pedestrian edges never get crossing connections.
                    if(edge.properties.pedestrians)
                    {
                        continue;
                    }

                    Direction relativeDirection;
                    bool onCrossing = false;
                    bool isIncomingEdge = false;
                    // The incoming test runs first and checks the edge's goal; the start is tested
                    // only if that fails. An edge with both ends on the same crossing's boundary
                    // is therefore filed only as incoming.
                    if (IsIncoming(crossing, edge, out relativeDirection))
                    {
                        onCrossing = true;
                        isIncomingEdge = true;
                    }
                    else if (IsOutgoing(crossing, edge, out relativeDirection))
                    {
                        onCrossing = true;
                    }

                    if (onCrossing)
                    {
                        List<EditorEdge> targetList = null;

                        // relativeDirection is the side label from PointOnCrossing. With bounds
                        // x=10 and width 20, a point at x=10 gives Right and a point at x=30 gives
                        // Left.
                        switch (relativeDirection)
                        {
                            case Direction.Right:       targetList = ( isIncomingEdge ? rightIn : rightOut );
                                                        break;
                            case Direction.Left:        targetList = ( isIncomingEdge ? leftIn : leftOut );
                                                        break;
                            case Direction.Up:          targetList = ( isIncomingEdge ? upIn : upOut );
                                                        break;
                            case Direction.Down:        targetList = ( isIncomingEdge ? downIn : downOut );
                                                        break;
                        }

                        // targetList is always set here, because PointOnCrossing only reports one
                        // of the four handled directions when it returns true.
                        targetList.Add(edge);
                    }
                }

                BuildCrossingEdges(crossing, rightIn, rightOut, leftIn, leftOut, upIn, upOut, downIn, downOut);
			}
		}

        // Snapshot taken after all crossings are built, so it includes the edges just instantiated
        // as well as any that were already present.
        CrossingEdge[] crossingEdges = FindObjectsOfType<CrossingEdge>();
        // Each stored property set is compared with every scene edge. Matches take the stored
        // values, and priority 10 means disabled. Edges with no stored match keep what the
        // builders gave them, including the disabled state of pruned connections.
        foreach (CrossingEdgeProperties targetCEP in gsr.getCurrentGridState().CrossingEdges)
        {
            foreach (CrossingEdge crossingEdge in crossingEdges)
            {
                if (targetCEP.IsSameOf(crossingEdge.properties))
                {
                    crossingEdge.properties.CopyFrom(targetCEP);
                    if (crossingEdge.properties.priority == 10)
                    {
                        crossingEdge.DisableEdge(true);
                    }
                    else
                    {
                        crossingEdge.EnableEdge(true);
                    }
                 }

            }
        }

        // In editor mode the edges are spread apart and given drag markers; in static mode the
        // interaction components are removed instead.
        if (!staticMode)
        {
            RefreshEditorEdgesPositions();
        }
        else
        {
            // Uses the snapshot from above, so every crossing edge found there loses hover
            // display, action handling and clicking.
            foreach (CrossingEdge edge in crossingEdges)
            {
                foreach (MouseOverShower mos in edge.GetComponentsInChildren<MouseOverShower>())
                {
                    Destroy(mos);
                }

                foreach (ActionListener ac in edge.GetComponentsInChildren<ActionListener>())
                {
                    Destroy(ac);
                }

                edge.staticMode = true;

                foreach (Collider c in edge.GetComponentsInChildren<Collider>())
                {
                    // The HUDButton sitting on the collider's object is removed along with the
                    // collider itself.
                    Destroy(c.GetComponent<HUDButton>());
                    Destroy(c);
                }
            }
        }
	}

    /// <summary>
    /// Crossing edges that share a start node are grouped, and the enabled ones are pushed apart
    /// along the lane's axis so they do not overlap. A green marker is added at each connection's
    /// entrance and a red one at its exit.
    /// </summary>
    public void RefreshEditorEdgesPositions()
    {
        if (staticMode)
        {
            return;
        }

        EditorEdge[] editorEdges = FindObjectsOfType<EditorEdge>();
        // Start nodes whose group has been handled; List.Contains uses Vector3.Equals, so a node
        // must match exactly on all three components to be skipped.
        List<Vector3> alreadyAligned = new List<Vector3>();

        CrossingEdge[] edges = FindObjectsOfType<CrossingEdge>();
        foreach (CrossingEdge ce in edges)
        {
            if (alreadyAligned.Contains(ce.properties.startNode))
            {
                continue;
            }


            // Restarts at zero for each group and grows by 2.5 for every enabled edge in it. Three
            // enabled edges whose lane runs toward lower x land at startNode + (2.5,0,0.6),
            // (5,0,0.6) and (7.5,0,0.6).
            float offset = 0;

            // Matches on x and y only, so the group includes ce itself and any other edge starting
            // at the same point.
            foreach (CrossingEdge entranceEdge in GetEdgesAtPosition(edges, ce.properties.startNode))
            {
                Vector3 entrance = entranceEdge.properties.startNode;
                Vector3 exit = entranceEdge.properties.goalNode;

                if (entranceEdge.IsEdgeEnabled())
                {
                    Direction dir;
                    // The lane feeding the group is the editor edge whose goal matches the shared
                    // start node. Its travel direction picks the axis and the sign of the
                    // spreading step, which is the same for the whole group.
                    EditorEdge edge = GetEdgeWithEnding(editorEdges, ce.properties.startNode);
                    // For a horizontal lane, start x 50 and goal x 40 means it runs toward lower
                    // x, which is labelled Right here; a vertical lane running toward lower y is
                    // labelled Down.
                    if (edge.originalParentDirection == Direction.Right || edge.originalParentDirection == Direction.Left)
                    {
                        if (edge.properties.start.x > edge.properties.goal.x)
                        {
                            dir = Direction.Right;
                        }
                        else
                        {
                            dir = Direction.Left;
                        }
                    }
                    else
                    {
                        if (edge.properties.start.y > edge.properties.goal.y)
                        {
                            dir = Direction.Down;
                        }
                        else
                        {
                            dir = Direction.Up;
                        }
                    }

                    // Right and Down add 2.5 per step and Left and Up subtract it. The 0.6 z
                    // offset is the same one the Build methods use for edge positions.
                    if (dir == Direction.Right)
                    {
                        offset += 2.5f;
                        entranceEdge.transform.position = ce.properties.startNode + new Vector3(offset, 0, 0.6f);
                    }
                    else if (dir == Direction.Left)
                    {
                        offset -= 2.5f;
                        entranceEdge.transform.position = ce.properties.startNode + new Vector3(offset, 0, 0.6f);
                    }
                    else if (dir == Direction.Up)
                    {
                        offset -= 2.5f;
                        entranceEdge.transform.position = ce.properties.startNode + new Vector3(0, offset, 0.6f);
                    }
                    else if (dir == Direction.Down)
                    {
                        offset += 2.5f;
                        entranceEdge.transform.position = ce.properties.startNode + new Vector3(0, offset, 0.6f);
                    }
                }

                // Markers are compared with exact x and y equality against both endpoints; their
                // own z is -1, so z is ignored on purpose.
                bool entranceMarked = false;
                bool exitMarked = false;
                foreach (GameObject marker in dragMarkers)
                {
                    Vector3 markerLocation = marker.transform.position;
                    if (markerLocation.x == entrance.x && markerLocation.y == entrance.y)
                    {
                        entranceMarked = true;
                    }

                    if (markerLocation.x == exit.x && markerLocation.y == exit.y)
                    {
                        exitMarked = true;
                    }

                    if (entranceMarked && exitMarked)
                    {
                        break;
                    }
                }

                // The green entrance marker sits at the end of the incoming lane, and
                // entrance=true tells its dragger which end it represents. originalPosition
                // records where it was placed.
                if (!entranceMarked)
                {
                    GameObject go = UnityEngine.Object.Instantiate(dragMarker);
                    go.transform.position = new Vector3(entrance.x, entrance.y, -1);
                    go.GetComponent<Renderer>().material.color = Color.green;
                    dragMarkers.Add(go);
                    CrossingEdgeDragger ced = go.GetComponent<CrossingEdgeDragger>();
                    ced.originalPosition = go.transform.position;
                    ced.entrance = true;
                }

                // The red exit marker sits at the start of the outgoing lane, with entrance=false.
                if (!exitMarked)
                {
                    GameObject go = UnityEngine.Object.Instantiate(dragMarker);
                    go.transform.position = new Vector3(exit.x, exit.y, -1);
                    go.GetComponent<Renderer>().material.color = Color.red;
                    dragMarkers.Add(go);
                    CrossingEdgeDragger ced = go.GetComponent<CrossingEdgeDragger>();
                    ced.originalPosition = go.transform.position;
                    ced.entrance = false;
                }

                // Recording the start node makes the outer loop skip the other members of this
                // group, which were already positioned in this pass.
                if (!alreadyAligned.Contains(ce.properties.startNode))
                {
                    alreadyAligned.Add(ce.properties.startNode);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first editor edge whose goal equals endPosition exactly in x and y, ignoring z,
    /// or null if there is none.
    /// </summary>
    private EditorEdge GetEdgeWithEnding(EditorEdge[] searchSpace, Vector3 endPosition)
    {
        foreach (EditorEdge entrance in searchSpace)
        {
            Vector3 fromEditor = entrance.properties.goal;
            if (fromEditor.x == endPosition.x)
            {
                if (entrance.properties.goal.y == endPosition.y)
                {
                    return entrance;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetEdgeWithEnding, but on the edge's start point.
    /// </summary>
    private EditorEdge GetEdgeWithStarting(EditorEdge[] searchSpace, Vector3 startPosition)
    {
        foreach (EditorEdge entrance in searchSpace)
        {
            Vector3 fromEditor = entrance.properties.start;
            if (fromEditor.x == startPosition.x)
            {
                if (entrance.properties.start.y == startPosition.y)
                {
                    return entrance;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Collects every crossing edge whose startNode equals position exactly in x and y; the result
    /// is empty if nothing matches.
    /// </summary>
    private List<CrossingEdge> GetEdgesAtPosition(CrossingEdge[] searchSpace, Vector3 position)
    {
        List<CrossingEdge> res = new List<CrossingEdge>();
        foreach (CrossingEdge entrance in searchSpace)
        {
            Vector3 fromEditor = entrance.properties.startNode;
            if (fromEditor.x == position.x)
            {
                if (entrance.properties.startNode.y == position.y)
                {
                    res.Add(entrance);
                }
            }
        }

        return res;
    }

	/// <summary>
	/// Each incoming side is checked against all four outgoing buckets. All edges of this crossing
	/// share its UniqueName as their intersection group.
	/// </summary>
	private void BuildCrossingEdges(Crossing c,
                                    List<EditorEdge> rightIn, List<EditorEdge> rightOut,
		                            List<EditorEdge> leftIn, List<EditorEdge> leftOut,
		                            List<EditorEdge> upIn, List<EditorEdge> upOut,
		                            List<EditorEdge> downIn,  List<EditorEdge> downOut)
	{
		string intersectionGroup = c.UniqueName;

        BuildEdgesForIncomingList(rightIn, rightOut, leftOut, upOut, downOut, Direction.Right, intersectionGroup);
        BuildEdgesForIncomingList(leftIn, rightOut, leftOut, upOut, downOut, Direction.Left, intersectionGroup);
        BuildEdgesForIncomingList(upIn, rightOut, leftOut, upOut, downOut, Direction.Up, intersectionGroup);
        BuildEdgesForIncomingList(downIn, rightOut, leftOut, upOut, downOut, Direction.Down, intersectionGroup);

        // The four calls above have added every losing connection to toDelete. Those objects stay
        // in the scene, are disabled here, and the list is emptied so the next crossing starts
        // clean.
        foreach (CrossingConnection con in toDelete)
        {
            con.edge.DisableEdge(false);
        }

        toDelete.Clear();
    }

    /// <summary>
    /// For every incoming lane and every outgoing lane that shares traffic elements with it, builds
    /// one connection whose shape depends on the pair of sides. The candidates are then pruned per
    /// side pair, and crossing straight lanes are untangled.
    /// </summary>
    private void BuildEdgesForIncomingList( List<EditorEdge> source,
                                            List<EditorEdge> rightOut, List<EditorEdge> leftOut,
                                            List<EditorEdge> upOut, List<EditorEdge> downOut,
                                            Direction incomingDirection,
                                            string intersectionGroup)
    {
        List<CrossingConnection> connections = new List<CrossingConnection>();

        foreach (EditorEdge startEdge in source)
        {
            // Outgoing on the Right side: incoming Left is straight, Up turns left, Down turns
            // right, and Right is a U-turn under extra conditions.
            foreach (EditorEdge edge in rightOut)
            {
                if (edge.properties.HasTrafficElementsInCommon(startEdge.properties))
                {
                    // A U-turn needs a different street part and the incoming lane to lie on the
                    // expected side of the outgoing one; for example, goal.y 12 against start.y 8
                    // qualifies.
                    if (incomingDirection == Direction.Right && startEdge.properties.streetPartID != edge.properties.streetPartID && startEdge.properties.goal.y > edge.properties.start.y)
                    {
                        BuildUTurn(startEdge, edge, Direction.Right, Direction.Left, intersectionGroup, connections);

                    }

                    if (incomingDirection == Direction.Left)
                    {
                        BuildStraight(startEdge, edge, Direction.Left, Direction.Right, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Up)
                    {
                        BuildLeftTurn(startEdge, edge, Direction.Up, Direction.Right, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Down)
                    {
                        BuildRightTurn(startEdge, edge, Direction.Down, Direction.Right, intersectionGroup, connections);
                    }
                }
            }
            // Outgoing on the Left side: incoming Right is straight, Up turns right, Down turns
            // left, and Left is a U-turn when its lane lies below the outgoing one in y.
            foreach (EditorEdge edge in leftOut)
            {
                if (edge.properties.HasTrafficElementsInCommon(startEdge.properties))
                {
                    if (incomingDirection == Direction.Left && startEdge.properties.streetPartID != edge.properties.streetPartID && startEdge.properties.goal.y < edge.properties.start.y)
                    {
                        BuildUTurn(startEdge, edge, Direction.Left, Direction.Right, intersectionGroup, connections);

                    }

                    if (incomingDirection == Direction.Right)
                    {
                        BuildStraight(startEdge, edge, Direction.Right, Direction.Left, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Up)
                    {
                        BuildRightTurn(startEdge, edge, Direction.Up, Direction.Left, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Down)
                    {
                        BuildLeftTurn(startEdge, edge, Direction.Down, Direction.Left, intersectionGroup, connections);
                    }
                }
            }
            // Outgoing on the Up side: incoming Down is straight, Right turns right, Left turns
            // left, and Up is a U-turn when its lane lies at greater x.
            foreach (EditorEdge edge in upOut)
            {
                if (edge.properties.HasTrafficElementsInCommon(startEdge.properties))
                {
                    if (incomingDirection == Direction.Up && startEdge.properties.streetPartID != edge.properties.streetPartID && startEdge.properties.goal.x > edge.properties.start.x)
                    {
                        BuildUTurn(startEdge, edge, Direction.Up, Direction.Down, intersectionGroup, connections);

                    }

                    if (incomingDirection == Direction.Right)
                    {
                        BuildRightTurn(startEdge, edge, Direction.Right, Direction.Up, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Left)
                    {
                        BuildLeftTurn(startEdge, edge, Direction.Left, Direction.Up, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Down)
                    {
                        BuildStraight(startEdge, edge, Direction.Down, Direction.Up, intersectionGroup, connections);
                    }
                }
            }
            // Outgoing on the Down side: incoming Up is straight, Right turns left, Left turns
            // right, and Down is a U-turn when its lane lies at smaller x.
            foreach (EditorEdge edge in downOut)
            {
                if (edge.properties.HasTrafficElementsInCommon(startEdge.properties))
                {
                    if (incomingDirection == Direction.Down && startEdge.properties.streetPartID != edge.properties.streetPartID && startEdge.properties.goal.x < edge.properties.start.x)
                    {
                        BuildUTurn(startEdge, edge, Direction.Down, Direction.Up, intersectionGroup, connections);

                    }

                    if (incomingDirection == Direction.Right)
                    {
                        BuildLeftTurn(startEdge, edge, Direction.Right, Direction.Down, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Up)
                    {
                        BuildStraight(startEdge, edge, Direction.Up, Direction.Down, intersectionGroup, connections);
                    }
                    if (incomingDirection == Direction.Left)
                    {
                        BuildRightTurn(startEdge, edge, Direction.Left, Direction.Down, intersectionGroup, connections);
                    }
                }
            }
        }

        // Survivors from all 16 incoming/outgoing pairs are gathered here. Each pair is cleaned
        // separately, so a connection competes only with others of the same side pair.
        List<CrossingConnection> toKeep = new List<CrossingConnection>();

        //clean up
        CleanConnections(GetSubset(connections, Direction.Up, Direction.Down), toKeep);
        CleanConnections(GetSubset(connections, Direction.Up, Direction.Right), toKeep);
        CleanConnections(GetSubset(connections, Direction.Up, Direction.Left), toKeep);
        CleanConnections(GetSubset(connections, Direction.Up, Direction.Up), toKeep);

        CleanConnections(GetSubset(connections, Direction.Down, Direction.Down), toKeep);
        CleanConnections(GetSubset(connections, Direction.Down, Direction.Right), toKeep);
        CleanConnections(GetSubset(connections, Direction.Down, Direction.Left), toKeep);
        CleanConnections(GetSubset(connections, Direction.Down, Direction.Up), toKeep);

        CleanConnections(GetSubset(connections, Direction.Right, Direction.Down), toKeep);
        CleanConnections(GetSubset(connections, Direction.Right, Direction.Right), toKeep);
        CleanConnections(GetSubset(connections, Direction.Right, Direction.Left), toKeep);
        CleanConnections(GetSubset(connections, Direction.Right, Direction.Up), toKeep);

        CleanConnections(GetSubset(connections, Direction.Left, Direction.Down), toKeep);
        CleanConnections(GetSubset(connections, Direction.Left, Direction.Right), toKeep);
        CleanConnections(GetSubset(connections, Direction.Left, Direction.Left), toKeep);
        CleanConnections(GetSubset(connections, Direction.Left, Direction.Up), toKeep);

        // Every candidate that did not survive goes to the shared toDelete list, which
        // BuildCrossingEdges disables after all four sides are processed.
        for (int i = 0; i < connections.Count; ++i)
        {
            if (!toKeep.Contains(connections[i]))
            {
                toDelete.Add(connections[i]);
            }
        }

        connections.Clear();

        //reordering
        foreach (CrossingConnection conn1 in toKeep)
        {
            foreach (CrossingConnection conn2 in toKeep)
            {
                if (conn1 != conn2 && conn1.IsStraight() && conn2.IsStraight() && conn1.incoming == conn2.incoming)
                {
                    Vector3 c1start = conn1.start.properties.goal;
                    Vector3 c1goal = conn1.goal.properties.start;
                    Vector3 c2start = conn2.start.properties.goal;
                    Vector3 c2goal = conn2.goal.properties.start;

                    bool reverseOrder = false;
                    if (conn1.incoming == Direction.Right || conn1.incoming == Direction.Left)
                    {
                        if ((c1start.y > c2start.y && c1goal.y < c2goal.y) || (c1start.y < c2start.y && c1goal.y > c2goal.y))
                        {
                            reverseOrder = true;
                        }
                    }
                    else
                    {
                        if ((c1start.x > c2start.x && c1goal.x < c2goal.x) || (c1start.x < c2start.x && c1goal.x > c2goal.x))
                        {
                            reverseOrder = true;
                        }
                    }

                    if (reverseOrder)
                    {
                        EditorEdge temp = conn1.start;
                        conn1.start = conn2.start;
                        conn2.start = temp;

                        // Only the start is moved: line point 0, the object position and
                        // startNode; goal and goalNode stay as they were.
                        conn1.edge.GetComponent<LineRenderer>().SetPosition(0, c2start);
                        conn2.edge.GetComponent<LineRenderer>().SetPosition(0, c1start);

                        conn1.edge.transform.position = c2start;
                        conn2.edge.transform.position = c1start;

                        conn1.edge.properties.startNode = c2start;
                        conn2.edge.properties.startNode = c1start;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sorts the candidates shortest first and keeps each one in turn if IsUniqueConnection accepts
    /// it against the kept connections with the same signalling label. Shorter links therefore win
    /// conflicts. An empty subset returns at once.
    /// </summary>
    private void CleanConnections(List<CrossingConnection> connections, List<CrossingConnection> toKeep)
    {
        if (connections.Count == 0)
        {
            return;
        }

        // Length is measured from the incoming lane's goal to the outgoing lane's start.
        connections.Sort((a, b) => Vector3.Distance(a.start.properties.goal, a.goal.properties.start).CompareTo(Vector3.Distance(b.start.properties.goal, b.goal.properties.start)));

        List<CrossingConnection> forwardStorage = new List<CrossingConnection>();
        List<CrossingConnection> rightStorage = new List<CrossingConnection>();
        List<CrossingConnection> leftStorage = new List<CrossingConnection>();

        foreach (CrossingConnection conn in connections)
        {
            // U-turns carry the Left label, so once any left-labelled connection is kept in this
            // subset, later U-turns are dropped.
            if (conn.edge.properties.isUTurn && leftStorage.Count > 0)
            {
                continue;
            }
            if (conn.edge.properties.signalingDirection == DirectionLabel.Forward && IsUniqueConnection(conn, forwardStorage))
            {
                forwardStorage.Add(conn);
                toKeep.Add(conn);
            }
            else if (conn.edge.properties.signalingDirection == DirectionLabel.Right && IsUniqueConnection(conn, rightStorage))
            {
                rightStorage.Add(conn);
                toKeep.Add(conn);
            }
            else if (conn.edge.properties.signalingDirection == DirectionLabel.Left && IsUniqueConnection(conn, leftStorage))
            {
                leftStorage.Add(conn);
                toKeep.Add(conn);
            }
        }
    }

    /// <summary>
    /// True when no other connection in searchSpace shares this connection's start edge.
    /// </summary>
    private bool IsLastExit(List<CrossingConnection> searchSpace, CrossingConnection connection)
    {
        foreach (CrossingConnection conn in searchSpace)
        {
            if (conn != connection && conn.start == connection.start)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when no other connection in searchSpace shares this connection's goal edge.
    /// </summary>
    private bool IsLastEntrance(List<CrossingConnection> searchSpace, CrossingConnection connection)
    {
        foreach (CrossingConnection conn in searchSpace)
        {
            if (conn != connection && conn.goal == connection.goal)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Accepts a connection that shares neither start nor goal with any kept one. Only the first
    /// colliding kept connection sets the collision flags. On a shared start, the connection is
    /// accepted if no kept sibling leads to a goal with the same traffic elements. For example, a
    /// lane already linked to a car lane can still be linked to a tram-only lane, but not to a
    /// second car lane. A shared goal is treated the same way, mirrored on the start side.
    /// </summary>
    private bool IsUniqueConnection(CrossingConnection conn, List<CrossingConnection> alreadyTaken)
    {
        bool noCollision = true;
        bool collisionStart = false;
        bool collisionGoal = false;

        foreach (CrossingConnection taken in alreadyTaken)
        {
            if (taken.start == conn.start || taken.goal == conn.goal)
            {
                collisionStart = (taken.start == conn.start);
                collisionGoal = (taken.goal == conn.goal);
                noCollision = false;
                break;
            }
        }

        if (noCollision)
        {
            return true;
        }

        bool allow = false;

        if (collisionStart)
        {
            foreach (CrossingConnection taken in alreadyTaken)
            {
                if (taken.start == conn.start && taken.goal != conn.goal)
                {
                    allow = taken.goal.properties.HasSameTrafficElements(conn.goal.properties);
                    if (allow)
                    {
                        break;
                    }
                }
            }

            if (!allow)
            {
                return true;
            }
        }

        if (collisionGoal)
        {
            allow = false;
            foreach (CrossingConnection taken in alreadyTaken)
            {
                if (taken.goal == conn.goal && taken.start != conn.start)
                {
                    allow = taken.start.properties.HasSameTrafficElements(conn.start.properties);
                    if (allow)
                    {
                        break;
                    }
                }
            }

            if (!allow)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns, in their original order, the connections whose incoming and outgoing sides both
    /// match; the result is empty if none do.
    /// </summary>
    private List<CrossingConnection> GetSubset(List<CrossingConnection> source, Direction incoming, Direction outgoing)
    {
        List<CrossingConnection> res = new List<CrossingConnection>();
        foreach (CrossingConnection conn in source)
        {
            if (conn.incoming == incoming && conn.outgoing == outgoing)
            {
                res.Add(conn);
            }
        }

        return res;
    }

    /// <summary>
    /// Tram lanes never get U-turns. The path is a half circle around the midpoint between the
    /// incoming lane's goal and the outgoing lane's start.
    /// </summary>
    private void BuildUTurn(EditorEdge start, EditorEdge goal, Direction incoming, Direction outgoing, string intersectionGroup, List<CrossingConnection> connections)
    {
        if (start.properties.trams || goal.properties.trams)
        {
            return;
        }

        GameObject go = Instantiate(crossingEdgePrefab);
        CrossingEdge edge = go.GetComponent<CrossingEdge>();
        edge.transform.parent = transform;

        edge.properties.startNode = start.properties.goal;
        edge.properties.goalNode = goal.properties.start;

        edge.properties.signalingDirection = DirectionLabel.Left;
        edge.properties.intersectionGroup = intersectionGroup;
        edge.properties.isUTurn = true;

        // The midpoint used as the circle's centre; the end point lies opposite the start across
        // it.
        Vector3 origin = start.properties.goal + (goal.properties.start - start.properties.goal) / 2;

        LineRenderer lr = edge.GetComponent<LineRenderer>();

        float halfTurn = 0;
        if (incoming == Direction.Left)
        {
            halfTurn = 270;
        }
        else if (incoming == Direction.Right)
        {
            halfTurn = 90;
        }
        else if (incoming == Direction.Up)
        {
            halfTurn = 180;
        }

        // Distance 14 gives (int)(14/3.5) = 4 inner points, so there are 6 vertices, and
        // partialTurn is 180/5 = 36 degrees. The inner points are the start rotated by -36, -72,
        // -108 and -144 degrees about the centre. The floor is 3 inner points.
        int linepoints = (int)Mathf.Max(3, (Vector3.Distance(edge.properties.startNode, edge.properties.goalNode)) / 3.5f);

        lr.SetVertexCount(linepoints + 2);
        Vector3 startPos = start.properties.goal;
        startPos.z = -0.5f;
        lr.SetPosition(0, startPos);
        float partialTurn = 180f / (linepoints + 1);

        // The object sits 0.6 in z from the start point, while the line vertices are drawn at z
        // -0.5.
        edge.transform.position = start.properties.goal + new Vector3(0, 0, 0.6f);

        for (int j = 1; j <= linepoints; ++j)
        {
            Vector3 vert = (start.properties.goal - origin);
            vert = Quaternion.Euler(0, 0, -(partialTurn * j)) * vert;

            Vector3 vec = vert + origin;
            vec.z = -0.5f;

            lr.SetPosition(j, vec);
            // The inner points are also stored on the properties, so the path shape travels with
            // the edge data and not only with the renderer.
            edge.properties.AddToInBetween(vec);
        }

        Vector3 lastPos = goal.properties.start;
        lastPos.z = -0.5f;
        lr.SetPosition(linepoints + 1, lastPos);

        // The line fades from a darker version of the incoming lane's colour to white.
        Color c = start.GetCurrentColor() - Color.gray;
        lr.SetColors(c, Color.white);
        edge.GetComponent<Renderer>().material.color = c;

        connections.Add(new CrossingConnection
        {
            edge = edge,
            start = start,
            goal = goal,
            incoming = incoming,
            outgoing = outgoing,
            straight = false
        });
    }

    /// <summary>
    /// A two-point line straight from the incoming lane's goal to the outgoing lane's start, with
    /// no intermediate points stored.
    /// </summary>
    private void BuildStraight(EditorEdge start, EditorEdge goal, Direction incoming, Direction outgoing, string intersectionGroup, List<CrossingConnection> connections)
    {
        GameObject go = Instantiate(crossingEdgePrefab);
        CrossingEdge edge = go.GetComponent<CrossingEdge>();
        edge.transform.parent = transform;

        edge.properties.startNode = start.properties.goal;
        edge.properties.goalNode = goal.properties.start;

        edge.properties.signalingDirection = DirectionLabel.Forward;
        edge.properties.intersectionGroup = intersectionGroup;
        edge.properties.isUTurn = false;

        LineRenderer lr = edge.GetComponent<LineRenderer>();

        lr.SetVertexCount(2);
        Vector3 startPos = start.properties.goal;
        startPos.z = -0.5f;
        Vector3 endPos = goal.properties.start;
        endPos.z = -0.5f;
        lr.SetPosition(0, startPos);
        lr.SetPosition(1, endPos);

        edge.transform.position = start.properties.goal + new Vector3(0, 0, 0.6f);

        Color c = start.GetCurrentColor() - Color.gray;
        lr.SetColors(c, Color.white);
        edge.GetComponent<Renderer>().material.color = c;

        connections.Add(new CrossingConnection
        {
            edge = edge,
            start = start,
            goal = goal,
            incoming = incoming,
            outgoing = outgoing,
            straight = true
        });
    }

    /// <summary>
    /// Draws a quarter arc around a corner point (the magnet) formed from one endpoint's x and the
    /// other's y. Each side pair passed in by BuildEdgesForIncomingList has a branch here. The
    /// rotated points are then scaled per axis so the arc fits the rectangle between the two
    /// endpoints.
    /// </summary>
    private void BuildRightTurn(EditorEdge start, EditorEdge goal, Direction incoming, Direction outgoing, string intersectionGroup, List<CrossingConnection> connections)
    {
        GameObject go = Instantiate(crossingEdgePrefab);
        CrossingEdge edge = go.GetComponent<CrossingEdge>();
        edge.transform.parent = transform;

        edge.properties.startNode = start.properties.goal;
        edge.properties.goalNode = goal.properties.start;

        edge.properties.signalingDirection = DirectionLabel.Right;
        edge.properties.intersectionGroup = intersectionGroup;
        edge.properties.isUTurn = false;

        LineRenderer lr = edge.GetComponent<LineRenderer>();

        // At least one inner point. Start (0,0) and goal (6,8) are 10 apart, which gives
        // (int)(10/3.5) = 2 inner points and 30 degree steps.
        int linepoints = (int)Mathf.Max(1, (Vector3.Distance(edge.properties.startNode, edge.properties.goalNode)) / 3.5f);

        lr.SetVertexCount(linepoints + 2);
        Vector3 startPos = start.properties.goal;
        startPos.z = -0.5f;
        Vector3 endPos = goal.properties.start;
        endPos.z = -0.5f;
        lr.SetPosition(0, startPos);
        lr.SetPosition(linepoints + 1, endPos);

        Vector3 magnetPos = Vector3.zero;
        magnetPos.z = -0.5f;

        float xOffset = 0;
        float yOffset = 0;
        xOffset = Mathf.Abs(goal.properties.start.x - start.properties.goal.x);
        yOffset = Mathf.Abs(goal.properties.start.y - start.properties.goal.y);

        if (incoming == Direction.Right && outgoing == Direction.Up)
        {
            magnetPos.x = start.properties.goal.x;
            magnetPos.y = goal.properties.start.y;
        }
        else if (incoming == Direction.Up && outgoing == Direction.Left)
        {
            magnetPos.x = goal.properties.start.x;
            magnetPos.y = start.properties.goal.y;
        }
        else if (incoming == Direction.Left && outgoing == Direction.Down)
        {
            magnetPos.x = start.properties.goal.x;
            magnetPos.y = goal.properties.start.y;

        }
        else if (incoming == Direction.Down && outgoing == Direction.Right)
        {
            magnetPos.x = goal.properties.start.x;
            magnetPos.y = start.properties.goal.y;
        }

        edge.transform.position = start.properties.goal + new Vector3(0, 0, 0.6f);

        float partialTurn = 90f / (linepoints + 1);

        for (int j = 1; j <= linepoints; ++j)
        {
            // Continuing the example, for Right to Up the magnet is (0,8) and vert is (0,-8).
            // ratio_x is about 6/8 and ratio_y about 1. Rotating by 30 degrees gives about
            // (4,-6.93), which becomes the point (3, 1.07); the 60 degree step gives about (5.2,
            // 4).
            Vector3 vert = (start.properties.goal - magnetPos);
            float magnetitude = vert.magnitude;
            float ratio_x = xOffset / magnetitude;
            float ratio_y = yOffset / magnetitude;

            vert = Quaternion.Euler(0, 0, partialTurn * j) * vert;

            Vector3 vec = vert + magnetPos;

            vec.z = -0.5f;
            vec.x = magnetPos.x + ratio_x * (vec.x - magnetPos.x);
            vec.y = magnetPos.y + ratio_y * (vec.y - magnetPos.y);

            lr.SetPosition(j, vec);

            edge.properties.AddToInBetween(vec);
        }

        Color c = start.GetCurrentColor() - Color.gray;
        lr.SetColors(c, Color.white);
        edge.GetComponent<Renderer>().material.color = c;

        connections.Add(new CrossingConnection
        {
            edge = edge,
            start = start,
            goal = goal,
            incoming = incoming,
            outgoing = outgoing,
            straight = false
        });
    }

    /// <summary>
    /// Mirror of BuildRightTurn with the opposite rotation sign, so the arc bends the other way
    /// around its corner point; it is labelled Left for signalling.
    /// </summary>
    private void BuildLeftTurn(EditorEdge start, EditorEdge goal, Direction incoming, Direction outgoing, string intersectionGroup, List<CrossingConnection> connections)
    {
        GameObject go = Instantiate(crossingEdgePrefab);
        CrossingEdge edge = go.GetComponent<CrossingEdge>();
        edge.transform.parent = transform;

        edge.properties.startNode = start.properties.goal;
        edge.properties.goalNode = goal.properties.start;

        edge.properties.signalingDirection = DirectionLabel.Left;
        edge.properties.intersectionGroup = intersectionGroup;
        edge.properties.isUTurn = false;

        LineRenderer lr = edge.GetComponent<LineRenderer>();

        int linepoints = (int)Mathf.Max(1, (Vector3.Distance(edge.properties.startNode, edge.properties.goalNode)) / 3.5f);

        lr.SetVertexCount(linepoints + 2);
        Vector3 startPos = start.properties.goal;
        startPos.z = -0.5f;
        Vector3 endPos = goal.properties.start;
        endPos.z = -0.5f;
        lr.SetPosition(0, startPos);
        lr.SetPosition(linepoints + 1, endPos);

        Vector3 magnetPos = Vector3.zero;
        magnetPos.z = -0.5f;

        float xOffset = 0;
        float yOffset = 0;
        xOffset = Mathf.Abs(goal.properties.start.x - start.properties.goal.x);
        yOffset = Mathf.Abs(goal.properties.start.y - start.properties.goal.y);

        if (incoming == Direction.Right && outgoing == Direction.Down)
        {
            magnetPos.x = start.properties.goal.x;
            magnetPos.y = goal.properties.start.y;
        }
        else if (incoming == Direction.Up && outgoing == Direction.Right)
        {
            magnetPos.x = goal.properties.start.x;
            magnetPos.y = start.properties.goal.y;
        }
        else if (incoming == Direction.Left && outgoing == Direction.Up)
        {
            magnetPos.x = start.properties.goal.x;
            magnetPos.y = goal.properties.start.y;
        }
        else if (incoming == Direction.Down && outgoing == Direction.Left)
        {
            magnetPos.x = goal.properties.start.x;
            magnetPos.y = start.properties.goal.y;
        }

        edge.transform.position = start.properties.goal + new Vector3(0, 0, 0.6f);

        // A negative step angle makes the points rotate the opposite way from the right turn.
        float partialTurn = -90f / (linepoints + 1);

        for (int j = 1; j <= linepoints; ++j)
        {
            Vector3 vert = (start.properties.goal - magnetPos);
            float magnetitude = vert.magnitude;
            float ratio_x = xOffset / magnetitude;
            float ratio_y = yOffset / magnetitude;

            vert = Quaternion.Euler(0, 0, partialTurn * j) * vert;

            Vector3 vec = vert + magnetPos;

            vec.z = -0.5f;
            vec.x = magnetPos.x + ratio_x * (vec.x - magnetPos.x);
            vec.y = magnetPos.y + ratio_y * (vec.y - magnetPos.y);

            lr.SetPosition(j, vec);

            edge.properties.AddToInBetween(vec);
        }

        Color c = start.GetCurrentColor() - Color.gray;
        lr.SetColors(c, Color.white);
        edge.GetComponent<Renderer>().material.color = c;

        connections.Add(new CrossingConnection
        {
            edge = edge,
            start = start,
            goal = goal,
            incoming = incoming,
            outgoing = outgoing,
            straight = false
        });
    }

    /// <summary>
    /// An edge is incoming when its goal point lies on the crossing's boundary. The rectangle's
    /// origin comes from the active scene object named after the crossing's UniqueName, and its
    /// width and height from Bounds[2] and Bounds[3].
    /// </summary>
    private bool IsIncoming(Crossing c, EditorEdge edge, out Direction incomingFrom)
    {
        float pos_x = edge.properties.goal.x;
        float pos_y = edge.properties.goal.y;
        GameObject buildingPart = GameObject.Find(c.UniqueName);

        float[] bounds = { buildingPart.transform.position.x, buildingPart.transform.position.y,
                           c.Bounds[2], c.Bounds[3] };

        return PointOnCrossing(pos_x, pos_y, bounds, out incomingFrom);

    }

    /// <summary>
    /// An edge is outgoing when its start point lies on the same boundary rectangle as in
    /// IsIncoming.
    /// </summary>
    private bool IsOutgoing(Crossing c, EditorEdge edge, out Direction outgoingTo)
    {
        float pos_x = edge.properties.start.x;
        float pos_y = edge.properties.start.y;
        GameObject buildingPart = GameObject.Find(c.UniqueName);

        float[] bounds = { buildingPart.transform.position.x, buildingPart.transform.position.y,
                           c.Bounds[2], c.Bounds[3] };

        return PointOnCrossing(pos_x, pos_y, bounds, out outgoingTo);
    }

    /// <summary>
    /// bounds holds x, y, width and height. The point is rounded to one decimal, using Math.Round's
    /// default round-half-to-even, and must then equal a side exactly. With bounds (10,20,30,40),
    /// the point (10.04,35) gives Right and (25,60) gives Up. Corners match the first test in the
    /// order Right, Left, Down, Up. When the point is off the boundary, the out value is Left but
    /// callers ignore it because the result is false.
    /// </summary>
    private bool PointOnCrossing(float x, float y, float[] bounds, out Direction relativeDirection)
    {
        x = (float)Math.Round(x, 1);
        y = (float)Math.Round(y, 1);
        if (x == bounds[0] && y >= bounds[1] && y <= bounds[1] + bounds[3])
        {
            relativeDirection = Direction.Right;
            return true;
        }
        if (x == bounds[0] + bounds[2] && y >= bounds[1] && y <= bounds[1] + bounds[3])
        {
            relativeDirection = Direction.Left;
            return true;
        }
        if (y == bounds[1] && x >= bounds[0] && x <= bounds[0] + bounds[2])
        {
            relativeDirection = Direction.Down;
            return true;
        }
        if (y == bounds[1] + bounds[3] && x >= bounds[0] && x <= bounds[0] + bounds[2])
        {
            relativeDirection = Direction.Up;
            return true;
        }
        relativeDirection = Direction.Left;
        return false;
    }
}
