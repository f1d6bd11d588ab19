/*
 * Finds named situations (A1, B2 and so on) at each intersection group of the CompiledGraph and
 * scores recorded sessions against them. ExtractSituations works out each group's entrance and
 * exit edges and runs the ExtractXX rules into allSituations. Every evaluator reads that list, so
 * extraction must run first. The two analysis methods snap events to nodes and build one
 * SessionReport per session, holding movements, looks, other events and traffic-light histories.
 * They then run the EvaluateXX methods, which add points holding a tick and a 0 or 1;
 * GetFinalScore and GetFinalEval reduce those points for upload through DataLogic or for CSV
 * files.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Keeps the graph, the extracted situations and the session reports as instance state, so
/// extraction and evaluation have to run on the same component. Start wires up the graph and lists,
/// ExtractSituations fills allSituations, and the analysis methods read it.
/// </summary>
public class SituationsExtractor : MonoBehaviour
{
    /// <summary>
    /// Found once in Start with FindObjectOfType. Every rule, evaluator and geometry helper
    /// dereferences it, so in a scene without a CompiledGraph it stays null and the first use
    /// throws.
    /// </summary>
    private CompiledGraph graph;
    /// <summary>
    /// Distinct, non-empty intersection group names, in the order their first edge appears. It is
    /// rebuilt from scratch on every ExtractSituations call.
    /// </summary>
    private List<string> intersectionGroups;
    /// <summary>
    /// Output of the last ExtractSituations call. It is grouped by intersection in discovery order
    /// and, within a group, by rule in call order. Every EvaluateXX method and CountSituations scan
    /// it by situationName, so it must be filled before sessions are analysed.
    /// </summary>
    [HideInInspector]
    public List<SituationData> allSituations;
    /// <summary>
    /// Edges of the player's route toward the objectives. When the list is non-empty, every rule
    /// except D2 skips candidate entrance edges that are not in it; when it is empty, every
    /// entrance is considered. It is refilled only when ExtractSituations receives objectives, so
    /// otherwise the previous content stays in effect.
    /// </summary>
    [HideInInspector]
    public List<int> playerPathEdges = new List<int>();
    /// <summary>
    /// Visited set for TracePlayersPath. It is cleared together with playerPathEdges so each trace
    /// starts fresh, and it stops the recursion from circling forever on cycles in the graph.
    /// </summary>
    private List<int> tracedEdges = new List<int>();
    private float longestEdge = 0f;

    /// <summary>
    /// Per-name tallies of allSituations, set only when ExtractSituations gets a positive mapID.
    /// They are zeroed first, so they describe the latest extraction, and they are the values
    /// passed to DataLogic.UpdateMapSituations.
    /// </summary>
    [HideInInspector]
    public int
            a1 = 0, a2 = 0,
            b1 = 0, b2 = 0, b3 = 0,
            c1 = 0, c2 = 0, c3 = 0,
            d1 = 0, d2 = 0,
            f2 = 0,
            g1 = 0,
            k1 = 0, k2 = 0,
            l1 = 0, l2 = 0, l3 = 0, l4 = 0,
            m1 = 0,
            n1 = 0;

    /// <summary>
    /// Name counted in ExtractSituations. Start reads it from the PlayerPrefs key SituationInTest
    /// and falls back to A1. Choosing E1 counts N1 entries instead, since no rule emits E1.
    /// </summary>
    [HideInInspector]
    public string situationInTest = "A1";
    /// <summary>
    /// Running number added to each debug label. It is only ever incremented, so labels from
    /// repeated extractions keep counting upward instead of restarting at one.
    /// </summary>
    private int instance = 0;

    /// <summary>
    /// Events of the current analysis pass. Each analysis method replaces the list wholesale and
    /// reads it a second time when attaching traffic-light histories to the reports.
    /// </summary>
    private List<AnalysisEvent> events;
    /// <summary>
    /// Reports built by the last analysis, one per consecutive run of equal session IDs.
    /// ExtractSituations clears it when it exists, so stale reports are dropped when situations are
    /// re-extracted.
    /// </summary>
    private List<SessionReport> sessionReports;

    /// <summary>
    /// ExtractSituations calls Clear on intersectionGroups and allSituations, so calling it before
    /// Start has run throws.
    /// </summary>
    private void Start()
    {
        graph = FindObjectOfType<CompiledGraph>();
        intersectionGroups = new List<string>();
        allSituations = new List<SituationData>();
        situationInTest = PlayerPrefs.GetString("SituationInTest", "A1");
    }

    /// <summary>
    /// Debug trigger. Each press of L re-extracts with a null objectives list, so the route is not
    /// re-traced and whatever playerPathEdges already holds keeps filtering the rules. The
    /// startEdge of 0 would only matter if objectives were given.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            ExtractSituations(0, null);
        }
    }

    /// <summary>
    /// Rebuilds allSituations for the whole graph. startEdge and objectives are used only to trace
    /// the player route, and a null objectives list reuses the stored route. A mapID above zero
    /// also tallies the situations by name and uploads the counts. Debug lines are drawn with a
    /// 1000-second duration, so repeated calls stack up visuals.
    /// </summary>
    public void ExtractSituations(int startEdge, List<int> objectives, int mapID = -1)
    {
        // All previous output is dropped first. sessionReports is still null when no analysis has
        // run yet, hence the null check.
        intersectionGroups.Clear();
        allSituations.Clear();
        if (sessionReports != null)
        {
            sessionReports.Clear();
        }
        // With objectives, the route is traced from scratch: both lists are emptied, so
        // TracePlayersPath neither sees old visits nor keeps old edges. An empty, non-null
        // objectives list finds nothing, which leaves playerPathEdges empty and so turns the route
        // filter off.
        if (objectives != null)
        {
            playerPathEdges.Clear();
            tracedEdges.Clear();
            TracePlayersPath(startEdge, playerPathEdges, objectives);
        }

        // Shows the traced route as cyan lines one unit above the graph. Nothing is drawn when
        // playerPathEdges is empty.
        foreach (int edgeID in playerPathEdges)
        {
            Debug.DrawLine(graph.GetStartNodePosition(edgeID) + Vector3.up, graph.GetGoalNodePosition(edgeID) + Vector3.up, Color.cyan, 1000f);
        }

        // Collects each distinct group once. Edges with a null or empty group belong to no
        // crossing and are skipped.
        for (int i = 0; i < graph.GetEdgeCount(); i++)
        {
            string intersectionGroup = graph.GetIntersectionGroup(i);
            if (!string.IsNullOrEmpty(intersectionGroup) && !intersectionGroups.Contains(intersectionGroup))
            {
                intersectionGroups.Add(intersectionGroup);
            }
        }

        // Each group is treated as one crossing. crossing holds the group's own edges, entrances
        // are the non-group edges feeding into them, and exits are non-group edges leaving nodes
        // that have exactly one outgoing edge. Every rule gets the same three lists and appends
        // zero or more situations, so one crossing can yield several entries of the same name, one
        // per qualifying player edge or edge pair.
        foreach (string intersectionGroup in intersectionGroups)
        {
            List<int> crossing = GetGroupEdges(intersectionGroup);
            List<int> entrances = GetEntrances(crossing);
            List<int> exits = GetExits(crossing);

            // Rules run in a fixed order, so for each crossing allSituations lists A1 entries
            // first and N1 entries last. Nothing here merges entries that describe the same place
            // twice.
            allSituations.AddRange(ExtractA1(crossing, entrances, exits));
            allSituations.AddRange(ExtractA2(crossing, entrances, exits));

            allSituations.AddRange(ExtractB1(crossing, entrances, exits));
            allSituations.AddRange(ExtractB2(crossing, entrances, exits));
            allSituations.AddRange(ExtractB3(crossing, entrances, exits));

            allSituations.AddRange(ExtractC1(crossing, entrances, exits));
            allSituations.AddRange(ExtractC2(crossing, entrances, exits));
            allSituations.AddRange(ExtractC3(crossing, entrances, exits));

            allSituations.AddRange(ExtractD1(crossing, entrances, exits));
            allSituations.AddRange(ExtractD2(crossing, entrances, exits));

            allSituations.AddRange(ExtractF2(crossing, entrances, exits));

            allSituations.AddRange(ExtractG1(crossing, entrances, exits));

            allSituations.AddRange(ExtractK1(crossing, entrances, exits));
            allSituations.AddRange(ExtractK2(crossing, entrances, exits));

            allSituations.AddRange(ExtractL1(crossing, entrances, exits));
            allSituations.AddRange(ExtractL2(crossing, entrances, exits));
            allSituations.AddRange(ExtractL3(crossing, entrances, exits));
            allSituations.AddRange(ExtractL4(crossing, entrances, exits));

            allSituations.AddRange(ExtractM1(crossing, entrances, exits));

            allSituations.AddRange(ExtractN1(crossing, entrances, exits));
        }

        // Per-node count of labels already placed. Each further label at a node is pushed another
        // half unit along -z so labels do not overlap. For example, the third label at a node
        // lands at node + (1, 0, -0.25 - 0.5 * 2) = node + (1, 0, -1.25).
        int[] textMeshesCountTotal = new int[graph.GetNodeCount()];
        // Labels are optional: without a DebugTextDrawer in the scene the loop still counts and
        // numbers situations, and only the drawing is skipped.
        DebugTextDrawer drawer = FindObjectOfType<DebugTextDrawer>();
        // Number of extracted situations matching situationInTest. E1 is counted through N1
        // entries because the extractors never emit E1.
        int count = 0;

        foreach (SituationData situation in allSituations)
        {
            if (situation.situationName.Equals(situationInTest))
                count++;
            else if (situationInTest.Equals("E1") && situation.situationName.Equals("N1"))
                count++;

            // instance is bumped for every situation, whether or not it is drawn, so label numbers
            // are positions across all extractions so far, not per-name counts.
            instance++;
            if (drawer != null)
            {
                // Player labels are green and sit next to the node of the first player entry.
                // Entries whose edge list is empty, such as L1's, still carry a node and are
                // labelled.
                if (situation.playersPaths != null && situation.playersPaths.Count > 0)
                {
                    drawer.color = Color.green;
                    drawer.DrawTextAtPosition(situation.situationName + "-" + instance + "-PLAYER", graph.GetNodePosition(situation.playersPaths[0].nodeID) + Vector3.right + Vector3.back * .25f + Vector3.back * .5f * (textMeshesCountTotal[situation.playersPaths[0].nodeID]++));
                }
                // NPC labels are yellow and placed by the start node of the first edge of the
                // first relevant path. They stack using the counter of that entry's nodeID, which
                // can be a different node. The first edge is read directly, so an empty pathEdges
                // list there throws.
                if (situation.relevantPaths != null && situation.relevantPaths.Count > 0)
                {
                    drawer.color = Color.yellow;
                    drawer.DrawTextAtPosition(situation.situationName + "-" + instance + "-NPC", graph.GetStartNodePosition(situation.relevantPaths[0].pathEdges[0]) + Vector3.right + Vector3.back * .25f + Vector3.back * .5f * (textMeshesCountTotal[situation.relevantPaths[0].nodeID]++));
                }
            }
        }

        // Only a positive mapID tallies and uploads. The default -1, which Update uses, and 0 both
        // leave the public counters untouched.
        if (mapID > 0)
        {

            // Counters are zeroed before counting so repeated extractions with a map ID do not add
            // up.
            a1 = a2 = b1 = b2 = b3 = c1 = c2 = c3 = d1 = d2 = f2 = g1 = k1 = k2 = l1 = l2 = l3 = l4 = m1 = n1 = 0;
            foreach (SituationData situation in allSituations)
            {
                // Every name the rules emit has a case here; any other name falls through the
                // switch without being counted.
                switch (situation.situationName)
                {
                    case "A1": a1++; break;
                    case "A2": a2++; break;
                    case "B1": b1++; break;
                    case "B2": b2++; break;
                    case "B3": b3++; break;
                    case "C1": c1++; break;
                    case "C2": c2++; break;
                    case "C3": c3++; break;
                    case "D1": d1++; break;
                    case "D2": d2++; break;
                    case "F2": f2++; break;
                    case "G1": g1++; break;
                    case "K1": k1++; break;
                    case "K2": k2++; break;
                    case "L1": l1++; break;
                    case "L2": l2++; break;
                    case "L3": l3++; break;
                    case "L4": l4++; break;
                    case "M1": m1++; break;
                    case "N1": n1++; break;
                }
            }
            // Any exception from the upload becomes a printed warning. Extraction still finishes,
            // and the counts stay available in the public fields.
            try
            {
                DataLogic.UpdateMapSituations(
                    mapID,
                    a1, a2,
                    b1, b2, b3,
                    c1, c2, c3,
                    d1, d2,
                    f2,
                    g1,
                    k1, k2,
                    l1, l2, l3, l4,
                    m1,
                    n1
                );
            }
            catch
            {
                print("WARNING: Do not forget to upload situations to the database");
            }
        }
    }

    /// <summary>
    /// Depth-first search that marks every edge lying on some forward route from startEdge to a
    /// node in objectives. An edge is added when its goal node is an objective, or when some edge
    /// reachable after it returns true, so edges are listed goal-first. Example: edge 4 leads into
    /// edge 5, and edge 5 ends at an objective; tracing from 4 adds 5 and then 4, giving [5, 4].
    /// </summary>
    private bool TracePlayersPath(int startEdge, List<int> pathEdges, List<int> objectives)
    {
        // An already-visited edge only reports whether it was added earlier. An edge still on the
        // recursion stack has not been added yet, so a cycle leading back to it returns false, and
        // routes are found only through their acyclic part.
        if (tracedEdges.Contains(startEdge))
            return pathEdges.Contains(startEdge);
        tracedEdges.Add(startEdge);
        bool found = false;

        // Reaching an objective does not stop the search. The recursion below still follows the
        // edges beyond it, so routes that pass one objective on the way to another are kept too.
        int endNode = graph.GetGoalNode(startEdge);
        if (objectives.Contains(endNode) && !pathEdges.Contains(startEdge))
        {
            pathEdges.Add(startEdge);
            found = true;
        }

        List<int> outgoingEdges = graph.GetOutgoingEdges(endNode);
        foreach (int outEdge in outgoingEdges)
        {
            // Contains prevents duplicates when several branches succeed, and found stays true
            // once any branch reaches an objective.
            if (TracePlayersPath(outEdge, pathEdges, objectives) && !pathEdges.Contains(startEdge))
            {
                pathEdges.Add(startEdge);
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Emits A1 for a player entrance and a car entrance pointing in exactly opposite directions,
    /// when four more tests pass. The player's goal node must have a Forward or Right exit. The
    /// car's goal node must have a Left exit whose priority is below every exit at the player's
    /// node. Neither node may have a node group. Player paths come from the player node's Forward
    /// and Right exits, and relevant paths from the car node's Left exits.
    /// </summary>
    private List<SituationData> ExtractA1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs at least two entrances and one exit; smaller crossings return an empty list at
        // once.
        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                // Route filter used by nearly every rule: with a traced route, entrances off the
                // route are never taken as the player's edge.
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                Vector3 playerVector = graph.GetEdgeVector(edgePlayer);
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    foreach (int edgeCar in entrances) // Look for car edges of the situation
                    {
                        if (edgePlayer != edgeCar && !graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector = graph.GetEdgeVector(edgeCar);
                            // Vector3.Angle is compared for exact equality with 180, so only
                            // perfectly antiparallel edge vectors qualify; a pair at 179.99
                            // degrees is ruled out.
                            float angle = Vector3.Angle(playerVector, carVector);


                            bool appliesToA1 = angle == 180f;

                            if (appliesToA1) // Check cars are coming from right and playuer from left
                            {
                                // Holds the outgoing edges at the goal node of the player's
                                // entrance, and the player paths are built from it further down.
                                // playerExits below holds the car node's exits.
                                List<int> carExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));

                                bool appliesToA1_2 = false;
                                foreach (int edgeExit in carExits) // Check the cars exits to the right of the crossing
                                {
                                    if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Forward || graph.GetEdgeDirection(edgeExit) == DirectionLabel.Right)
                                    {
                                        appliesToA1_2 = true;
                                        break;
                                    }
                                }

                                if (appliesToA1_2)
                                {
                                    List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgeCar));
                                    bool appliesToA1_3 = false;
                                    // Only the first Left exit found is kept, and its priority is
                                    // the one compared below.
                                    int leftExit = -1;

                                    foreach (int edgeExit in playerExits) // Check player exits to the left of the crossing
                                    {
                                        if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                        {
                                            appliesToA1_3 = true;
                                            leftExit = edgeExit; // To later check that the player stops while relevant situation 
                                            break;
                                        }
                                    }

                                    if (appliesToA1_3)
                                    {
                                        bool appliesToA1_4 = true;
                                        foreach (int carExit in carExits)
                                        {
                                            // Every exit at the player's node, Left ones included,
                                            // must have a strictly higher priority value than the
                                            // car node's Left exit. Example: player-node
                                            // priorities 3 and 5 against a Left exit of 2 pass,
                                            // while a single player-node exit of 2 fails the pair.
                                            if (graph.GetPriority(carExit) <= graph.GetPriority(leftExit))
                                            {
                                                appliesToA1_4 = false;
                                                break;
                                            }
                                        }

                                        if (appliesToA1_4)
                                        {
                                            // Check there are no traffic lights
                                            int startNode = graph.GetGoalNode(edgePlayer);
                                            int carNode = graph.GetGoalNode(edgeCar);
                                            // Both goal nodes must have an empty node group. The
                                            // analysis methods group traffic-light nodes by this
                                            // same value.
                                            bool appliestoA1_5 = string.IsNullOrEmpty(graph.GetNodeGroup(startNode)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode));
                                            if (appliestoA1_5)
                                            {
                                                SituationData sd = new SituationData();
                                                sd.situationName = "A1";
                                                sd.playersPaths = new List<SituationPathEntry>();
                                                sd.relevantPaths = new List<SituationPathEntry>();

                                                // The entry is added first and filled afterwards,
                                                // which only takes effect because the list holds the
                                                // same SituationData object, as a reference type
                                                // requires.
                                                situations.Add(sd);

                                                // Player paths start at the player node and follow
                                                // each Forward or Right exit through the crossing
                                                // with GetPathToEnd. nodeID records that node for
                                                // labels and evaluation.
                                                foreach (int carExit in carExits)
                                                {
                                                    if (graph.GetEdgeDirection(carExit) == DirectionLabel.Forward || graph.GetEdgeDirection(carExit) == DirectionLabel.Right)
                                                    {
                                                        List<int> path = GetPathToEnd(carExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = startNode;
                                                        entry.pathEdges = path;
                                                        sd.playersPaths.Add(entry);
                                                    }
                                                }
                                                // Relevant paths come from the car node's Left
                                                // exits. Evaluation later times the non-player
                                                // actors on these paths.
                                                foreach (int playerExit in playerExits)
                                                {
                                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(playerExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = carNode;
                                                        entry.pathEdges = path;
                                                        sd.relevantPaths.Add(entry);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits A2 for two exactly opposite entrances whose goal nodes each have a Left exit, the
    /// first Left exits having equal priority, with no node group on either node. Unlike A1, the
    /// crossing needs two exits, and both player and relevant paths come from Left exits.
    /// </summary>
    private List<SituationData> ExtractA2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs at least two entrances and two exits.
        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 2;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                Vector3 playerVector = graph.GetEdgeVector(edgePlayer);
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    foreach (int edgeCar in entrances) // Look for car edges of the situation
                    {
                        if (edgePlayer != edgeCar && !graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector = graph.GetEdgeVector(edgeCar);
                            float angle = Vector3.Angle(playerVector, carVector);
                            // Same exact 180-degree test as A1, so the pair must be perfectly
                            // antiparallel.
                            bool appliesToA2 = angle == 180f;

                            if (appliesToA2) // Check cars are coming from right and player from left
                            {
                                List<int> carExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));

                                bool appliesToA2_2 = false;
                                // Starts at -1 and is overwritten only when a Left exit exists.
                                // The comparison below only runs in that case, so -1 never reaches
                                // it.
                                int bestPriority = -1;
                                foreach (int edgeExit in carExits) // Check the cars exits to the right of the crossing
                                {
                                    if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                    {
                                        appliesToA2_2 = true;
                                        bestPriority = graph.GetPriority(edgeExit);
                                        break;
                                    }
                                }

                                if (appliesToA2_2)
                                {
                                    List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgeCar));
                                    bool appliesToA2_3 = false;
                                    int bestPriority2 = -1;

                                    foreach (int edgeExit in playerExits) // Check player exits to the left of the crossing
                                    {
                                        if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                        {
                                            appliesToA2_3 = true;
                                            bestPriority2 = graph.GetPriority(edgeExit);
                                            break;
                                        }
                                    }

                                    if (appliesToA2_3)
                                    {
                                        // Only the first Left exit at each node is compared.
                                        // Example: priorities 2 and 2 pass, 2 and 3 do not.
                                        bool appliesToA2_4 = bestPriority == bestPriority2;

                                        if (appliesToA2_4)
                                        {
                                            // Check there are no traffic lights
                                            int startNode = graph.GetGoalNode(edgePlayer);
                                            int carNode = graph.GetGoalNode(edgeCar);
                                            // Neither goal node may have a node group, as in A1.
                                            bool appliestoA2_5 = string.IsNullOrEmpty(graph.GetNodeGroup(startNode)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode));
                                            if (appliestoA2_5)
                                            {
                                                SituationData sd = new SituationData();
                                                sd.situationName = "A2";
                                                sd.playersPaths = new List<SituationPathEntry>();
                                                sd.relevantPaths = new List<SituationPathEntry>();

                                                situations.Add(sd);
                                                foreach (int carExit in carExits)
                                                {
                                                    if (graph.GetEdgeDirection(carExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(carExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = startNode;
                                                        entry.pathEdges = path;
                                                        sd.playersPaths.Add(entry);
                                                    }
                                                }
                                                foreach (int playerExit in playerExits)
                                                {
                                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(playerExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = carNode;
                                                        entry.pathEdges = path;
                                                        sd.relevantPaths.Add(entry);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits B1 for a non-pedestrian player entrance that has one perpendicular entrance with
    /// negative cross y and another with positive cross y. There is no priority or node-group
    /// check. Only player paths are recorded, one per exit at the player's node, and there are no
    /// relevant paths.
    /// </summary>
    private List<SituationData> ExtractB1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs at least three entrances and one exit.
        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that there are two cars: one to the right
                    bool appliesToB1_1 = false;
                    bool appliesToB1_1_sidewalk = false;
                    // Takes the first perpendicular non-pedestrian entrance on the negative-cross
                    // side. The angle must equal 90 exactly.
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            float angle = Vector3.Angle(playerVector, carVector1);
                            if (angle == 90f)
                            {
                                // The sign of the cross product's y component tells the two sides
                                // apart in Unity's frame (x right, z forward, y up). Example:
                                // player heading (0,0,1) and car heading (-1,0,0) give
                                // Cross(...).y = 1 * -1 = -1. So a car moving toward -x, which
                                // comes from the player's +x side, lands here.
                                if (Vector3.Cross(playerVector, carVector1).y < 0f)
                                {
                                    appliesToB1_1 = true;
                                    appliesToB1_1_sidewalk = graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians);
                                    break;
                                }
                            }
                        }
                    }

                    if (appliesToB1_1)
                    {
                        bool appliesToB1_2 = false;
                        bool appliesToB1_2_sidewalk = false;
                        foreach (int edgeCar2 in entrances)
                        {
                            if (edgePlayer != edgeCar2 && !graph.AllowsVehicleType(edgeCar2, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                            {
                                Vector3 carVector2 = graph.GetEdgeVector(edgeCar2);
                                float angle = Vector3.Angle(playerVector, carVector2);
                                if (angle == 90f)
                                {
                                    // Positive y is the mirror case: a car heading +x while the
                                    // player heads +z gives 1 * 1 = 1.
                                    if (Vector3.Cross(playerVector, carVector2).y > 0f)
                                    {
                                        appliesToB1_2 = true;
                                        appliesToB1_2_sidewalk = graph.AllowsVehicleType(edgeCar2, VehicleType.Pedestrians);
                                        break;
                                    }
                                }
                            }
                        }

                        if (appliesToB1_2)
                        {
                            // Every exit at the player's node becomes a player path, whatever its
                            // direction label.
                            List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));
                            SituationData sd = new SituationData();
                            situations.Add(sd);
                            sd.situationName = "B1";
                            sd.playersPaths = new List<SituationPathEntry>();
                            sd.relevantPaths = new List<SituationPathEntry>();

                            foreach (int playerExit in playerExits)
                            {
                                List<int> path = GetPathToEnd(playerExit);
                                // The start node of an exit is the node it leaves, so nodeID is
                                // the player's goal node, as in the other rules.
                                int nodeID = graph.GetStartNode(playerExit);
                                SituationPathEntry entry = new SituationPathEntry();
                                entry.nodeID = nodeID;
                                entry.pathEdges = path;
                                sd.playersPaths.Add(entry);
                            }
                        }

                    }

                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits B2 when three conditions hold. The player entrance has a perpendicular non-pedestrian
    /// entrance with negative cross y, has no perpendicular entrance of any kind with positive
    /// cross y, and leads to a node with a Forward exit. Only Forward exits become player paths;
    /// there are no relevant paths and no node-group or priority checks.
    /// </summary>
    private List<SituationData> ExtractB2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that there is one car: to the left
                    bool appliesToB2_1 = false;
                    bool appliesToB2_1_sidewalk = false;
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            float angle = Vector3.Angle(playerVector, carVector1);
                            if (angle == 90f)
                            {
                                if (Vector3.Cross(playerVector, carVector1).y < 0f)
                                {
                                    appliesToB2_1 = true;
                                    appliesToB2_1_sidewalk = graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians);
                                    break;
                                }
                            }
                        }
                    }

                    if (appliesToB2_1)
                    {
                        // Check that there are no cars to the right
                        bool appliesToB2_2 = true;
                        foreach (int edgeCar2 in entrances)
                        {
                            // This side check does not exclude pedestrian entrances, so a
                            // perpendicular pedestrian edge with positive cross y also rules B2
                            // out.
                            if (edgePlayer != edgeCar2) // Check edge belongs to situation
                            {
                                Vector3 carVector2 = graph.GetEdgeVector(edgeCar2);

                                float angle = Vector3.Angle(playerVector, carVector2);
                                if (angle == 90f)
                                {
                                    float side = Vector3.Cross(playerVector, carVector2).y;
                                    if (side > 0f)
                                    {
                                        appliesToB2_2 = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (appliesToB2_2)
                        {
                            // Check that the player exits to the forward
                            List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));
                            // Requires at least one Forward exit; the same label selects the paths
                            // recorded below.
                            bool appliesToB1_3 = false;
                            foreach (int playerExit in playerExits)
                            {
                                if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                {
                                    appliesToB1_3 = true;
                                    break;
                                }
                            }

                            if (appliesToB1_3)
                            {
                                SituationData sd = new SituationData();
                                situations.Add(sd);
                                sd.situationName = "B2";
                                sd.playersPaths = new List<SituationPathEntry>();
                                sd.relevantPaths = new List<SituationPathEntry>();

                                foreach (int playerExit in playerExits)
                                {
                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                    {
                                        List<int> path = GetPathToEnd(playerExit);
                                        int nodeID = graph.GetStartNode(playerExit);
                                        SituationPathEntry entry = new SituationPathEntry();
                                        entry.nodeID = nodeID;
                                        entry.pathEdges = path;
                                        sd.playersPaths.Add(entry);
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Mirror of B2. It needs a perpendicular non-pedestrian entrance with positive cross y, no
    /// perpendicular entrance of any kind with negative cross y, and a Forward exit; only Forward
    /// exits become player paths.
    /// </summary>
    private List<SituationData> ExtractB3(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that there is one car: to the right
                    bool appliesToB3_1 = false;
                    bool appliesToB3_1_sidewalk = false;
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            float angle = Vector3.Angle(playerVector, carVector1);
                            if (angle == 90f)
                            {
                                if (Vector3.Cross(playerVector, carVector1).y > 0f)
                                {
                                    appliesToB3_1 = true;
                                    appliesToB3_1_sidewalk = graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians);
                                    break;
                                }
                            }
                        }
                    }

                    if (appliesToB3_1)
                    {
                        // Check that there are no cars to the left
                        bool appliesToB3_2 = true;
                        foreach (int edgeCar2 in entrances)
                        {
                            if (edgePlayer != edgeCar2) // Check edge belongs to situation
                            {
                                Vector3 carVector2 = graph.GetEdgeVector(edgeCar2);

                                float angle = Vector3.Angle(playerVector, carVector2);
                                if (angle == 90f)
                                {
                                    float side = Vector3.Cross(playerVector, carVector2).y;
                                    // Any perpendicular entrance with negative cross y, pedestrian
                                    // or not, cancels B3.
                                    if (side < 0f)
                                    {
                                        appliesToB3_2 = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (appliesToB3_2)
                        {
                            // Check that the player exits to the forward
                            List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));
                            bool appliesToB1_3 = false;
                            foreach (int playerExit in playerExits)
                            {
                                if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                {
                                    appliesToB1_3 = true;
                                    break;
                                }
                            }

                            if (appliesToB1_3)
                            {
                                SituationData sd = new SituationData();
                                situations.Add(sd);
                                sd.situationName = "B3";
                                sd.playersPaths = new List<SituationPathEntry>();
                                sd.relevantPaths = new List<SituationPathEntry>();

                                foreach (int playerExit in playerExits)
                                {
                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                    {
                                        List<int> path = GetPathToEnd(playerExit);
                                        int nodeID = graph.GetStartNode(playerExit);
                                        SituationPathEntry entry = new SituationPathEntry();
                                        entry.nodeID = nodeID;
                                        entry.pathEdges = path;
                                        sd.playersPaths.Add(entry);
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits C1 for a player entrance that has a perpendicular non-pedestrian entrance with
    /// negative cross y, when three tests pass. Both goal nodes must have a Forward or Left exit.
    /// Every exit at one node must have the same priority as every exit at the other. Neither node
    /// may have a node group. Only Forward and Left exits become paths: player paths from the
    /// player's node, relevant paths from the other node.
    /// </summary>
    private List<SituationData> ExtractC1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);
                    foreach (int edgeCar in entrances) // Look for car edges of the situation
                    {
                        if (edgePlayer != edgeCar && !graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector = graph.GetEdgeVector(edgeCar);
                            float angle = Vector3.Angle(playerVector, carVector);
                            bool appliesToC1_2 = false;
                            if (angle == 90f)
                            {
                                float side = Vector3.Cross(playerVector, carVector).y;
                                if (side < 0f)
                                {
                                    appliesToC1_2 = true;
                                }
                            }
                            if (appliesToC1_2)
                            {
                                bool appliesToC1_3 = false;
                                // Exits at the player's goal node; the player paths are built from
                                // these.
                                List<int> carExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));

                                foreach (int edgeExit in carExits) // Check the cars exits to the right of the crossing
                                {
                                    if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Forward || graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                    {
                                        appliesToC1_3 = true;
                                        break;
                                    }
                                }

                                if (appliesToC1_3)
                                {
                                    bool appliesToC1_4 = false;
                                    List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgeCar));
                                    foreach (int edgeExit in playerExits) // Check player exits to the left of the crossing
                                    {
                                        if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Forward || graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                        {
                                            appliesToC1_4 = true;
                                            break;
                                        }
                                    }

                                    if (appliesToC1_4)
                                    {
                                        bool appliesToC1_5 = true;

                                        // Compares every pair of exits, including Right exits that
                                        // are not recorded as paths. The break only leaves the
                                        // inner loop, but once the flag is false nothing sets it
                                        // back. Example: priorities {1,1} against {1} pass, while
                                        // {1,2} against {1} fail on the second exit.
                                        foreach (int carExit in carExits)
                                        {
                                            foreach (int playerExit in playerExits)
                                            {
                                                if (graph.GetPriority(carExit) != graph.GetPriority(playerExit))
                                                {
                                                    appliesToC1_5 = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (appliesToC1_5)
                                        {
                                            // Check there are not traffic lights
                                            int startNode = graph.GetGoalNode(edgePlayer);
                                            int carNode = graph.GetGoalNode(edgeCar);
                                            // Both nodes must be free of node groups, the same
                                            // test A1 uses.
                                            bool appliestoA1_5 = string.IsNullOrEmpty(graph.GetNodeGroup(startNode)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode));
                                            if (appliestoA1_5)
                                            {
                                                SituationData sd = new SituationData();
                                                sd.situationName = "C1";
                                                sd.playersPaths = new List<SituationPathEntry>();
                                                sd.relevantPaths = new List<SituationPathEntry>();

                                                situations.Add(sd);
                                                foreach (int carExit in carExits)
                                                {
                                                    if (graph.GetEdgeDirection(carExit) == DirectionLabel.Forward || graph.GetEdgeDirection(carExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(carExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = startNode;
                                                        entry.pathEdges = path;
                                                        sd.playersPaths.Add(entry);
                                                    }
                                                }
                                                foreach (int playerExit in playerExits)
                                                {
                                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward || graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(playerExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = carNode;
                                                        entry.pathEdges = path;
                                                        sd.relevantPaths.Add(entry);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits C2 when a scene object named Stop_T_S_ lies nearest to the player entrance's goal
    /// node. Signs are visited one by one, and each is matched to the closest node where a
    /// non-group edge enters a crossing. A match with the player's node adds one situation whose
    /// player paths cover every exit of that node. Several signs matched to the same node add
    /// several situations.
    /// </summary>
    private List<SituationData> ExtractC2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs at least three entrances and one exit.
        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);
                    // The flag starts true, and the loop below only ever sets it to true. So the
                    // sign search runs for every non-pedestrian player entrance that passes the
                    // route filter.
                    bool appliesToC2_1 = true;
                    foreach (int edgeCar in entrances) // Look for car edges of the situation
                    {
                        if (edgePlayer != edgeCar && !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector = graph.GetEdgeVector(edgeCar);
                            // Unlike the other rules, the angle is rounded to a whole degree
                            // before being compared with 90.
                            float angle = Mathf.RoundToInt(Vector3.Angle(playerVector, carVector));
                            if (angle == 90f)
                            {
                                appliesToC2_1 = true;
                                break;
                            }
                        }
                    }

                    if (appliesToC2_1)
                    {
                        GridState gridState = FindObjectOfType<GridStateRepository>().getCurrentGridState();
                        SimulationBuilder simBuilder = FindObjectOfType<SimulationBuilder>();
                        // GameObject.Find returns one active object per call. Renaming each hit to
                        // StopSignFound hides it from the next Find, so the loop visits every
                        // active sign once.
                        GameObject deviceObject = GameObject.Find("Stop_T_S_");
                        while (deviceObject != null)
                        {
                            deviceObject.name = "StopSignFound";
                            // Candidate nodes have a first incoming edge without an intersection
                            // group and a first outgoing edge with one, i.e. nodes where a road
                            // enters a crossing. The list is the same for every sign but is
                            // rebuilt on each iteration.
                            List<int> successors = new List<int>();
                            for (int i = 0; i < graph.GetNodeCount(); i++)
                            {
                                List<int> ins = graph.GetIncomingEdges(i);
                                List<int> outs = graph.GetOutgoingEdges(i);
                                if (ins != null && outs != null && ins.Count > 0 && outs.Count > 0 && string.IsNullOrEmpty(graph.GetIntersectionGroup(ins[0])) && !string.IsNullOrEmpty(graph.GetIntersectionGroup(outs[0])))
                                {
                                    successors.Add(i);
                                }
                            }

                            // Check closest node near this position
                            Vector3 p = deviceObject.transform.position;
                            // Nearest candidate by straight-line distance; ties keep the earlier
                            // node. If no node qualifies, successors is empty and the index below
                            // throws.
                            int closestNode = 0;
                            for (int i = 1; i < successors.Count; i++)
                            {
                                if (Vector3.Distance(p, graph.GetNodePosition(successors[i])) < Vector3.Distance(p, graph.GetNodePosition(successors[closestNode])))
                                {
                                    closestNode = i;
                                }
                            }

                            // Only a sign whose nearest entry node is the player's goal node
                            // counts.
                            if (successors[closestNode] == graph.GetGoalNode(edgePlayer))
                            {
                                // The player is affected by a stop sign
                                SituationData sd = new SituationData();
                                sd.situationName = "C2";
                                sd.playersPaths = new List<SituationPathEntry>();
                                sd.relevantPaths = new List<SituationPathEntry>();

                                situations.Add(sd);
                                List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));

                                foreach (int playerExit in playerExits)
                                {
                                    List<int> path = GetPathToEnd(playerExit);
                                    int nodeID = graph.GetGoalNode(edgePlayer);
                                    SituationPathEntry entry = new SituationPathEntry();
                                    entry.nodeID = nodeID;
                                    entry.pathEdges = path;
                                    sd.playersPaths.Add(entry);
                                }

                            }

                            // The next search skips the signs already renamed.
                            deviceObject = GameObject.Find("Stop_T_S_");
                        }

                        // Restores the original names so the next player entrance, and the next
                        // call, can find the signs again. If an exception escapes the loop above,
                        // the signs keep the StopSignFound name.
                        deviceObject = GameObject.Find("StopSignFound");
                        while (deviceObject != null)
                        {
                            deviceObject.name = "Stop_T_S_";
                            deviceObject = GameObject.Find("StopSignFound");
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits C3 for two exactly opposite entrances when three tests pass. The player's node needs a
    /// Left exit and the car's node a Forward exit, of equal priority, and neither node may have a
    /// node group. Player paths follow the player node's Left exits, and relevant paths the car
    /// node's Forward exits.
    /// </summary>
    private List<SituationData> ExtractC3(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                Vector3 playerVector = graph.GetEdgeVector(edgePlayer);
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    foreach (int edgeCar in entrances) // Look for car edges of the situation
                    {
                        if (edgeCar != edgePlayer && !graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector = graph.GetEdgeVector(edgeCar);
                            float angle = Vector3.Angle(playerVector, carVector);
                            bool appliesToC3 = angle == 180f;

                            if (appliesToC3) // Check cars are coming from right and player from left
                            {
                                List<int> carExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));

                                bool appliesToC3_2 = false;
                                // Both priorities start at 0 and are only read after the matching
                                // exit has been found.
                                int bestPriority = 0;
                                foreach (int edgeExit in carExits) // Check the cars exits to the right of the crossing
                                {
                                    if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Left)
                                    {
                                        appliesToC3_2 = true;
                                        bestPriority = graph.GetPriority(edgeExit);
                                        break;
                                    }
                                }

                                if (appliesToC3_2)
                                {
                                    List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgeCar));
                                    bool appliesToC3_3 = false;
                                    int bestPriority2 = 0;

                                    foreach (int edgeExit in playerExits) // Check player exits to the left of the crossing
                                    {
                                        if (graph.GetEdgeDirection(edgeExit) == DirectionLabel.Forward)
                                        {
                                            appliesToC3_3 = true;
                                            bestPriority2 = graph.GetPriority(edgeExit);
                                            break;
                                        }
                                    }

                                    if (appliesToC3_3)
                                    {
                                        // Only the first Left exit and the first Forward exit are
                                        // compared. For example, priorities 3 and 3 qualify, while
                                        // 3 and 4 do not.
                                        bool appliesToC3_4 = bestPriority == bestPriority2;

                                        if (appliesToC3_4)
                                        {
                                            // Check there are no traffic lights
                                            int startNode = graph.GetGoalNode(edgePlayer);
                                            int carNode = graph.GetGoalNode(edgeCar);
                                            bool appliestoC3_5 = string.IsNullOrEmpty(graph.GetNodeGroup(startNode)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode));
                                            if (appliestoC3_5)
                                            {
                                                SituationData sd = new SituationData();
                                                sd.situationName = "C3";
                                                sd.playersPaths = new List<SituationPathEntry>();
                                                sd.relevantPaths = new List<SituationPathEntry>();

                                                situations.Add(sd);
                                                foreach (int carExit in carExits)
                                                {
                                                    if (graph.GetEdgeDirection(carExit) == DirectionLabel.Left)
                                                    {
                                                        List<int> path = GetPathToEnd(carExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = startNode;
                                                        entry.pathEdges = path;
                                                        sd.playersPaths.Add(entry);
                                                    }
                                                }
                                                foreach (int playerExit in playerExits)
                                                {
                                                    if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                                    {
                                                        List<int> path = GetPathToEnd(playerExit);
                                                        SituationPathEntry entry = new SituationPathEntry();
                                                        entry.nodeID = carNode;
                                                        entry.pathEdges = path;
                                                        sd.relevantPaths.Add(entry);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits D1 when the player's node has a Left exit and another non-pedestrian entrance points
    /// the same way (angle 0) while its own node has no Left exit. The player path joins the paths
    /// of all Left exits, and its nodeID is the start node of the player entrance. The relevant
    /// entry holds just the other entrance edge, with nodeID left at its default.
    /// </summary>
    private List<SituationData> ExtractD1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs at least two entrances and one exit.
        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    bool appliesToD1 = false;
                    List<int> playerExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgePlayer));
                    foreach (int playerExit in playerExits)
                    {
                        if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                        {
                            appliesToD1 = true;
                            break;
                        }
                    }
                    if (appliesToD1)
                    {
                        foreach (int edgeCar in entrances) // Check that there are no cars
                        {
                            if (edgeCar != edgePlayer && !graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                            {
                                Vector3 carVector = graph.GetEdgeVector(edgeCar);
                                float angle = Vector3.Angle(playerVector, carVector);
                                // Exact 0-degree test: the two entrances must be exactly parallel
                                // and point the same way.
                                bool appliesToD1_2 = angle == 0f;
                                if (appliesToD1_2)
                                {
                                    bool appliesToD1_3 = true;
                                    List<int> carExits = graph.GetOutgoingEdges(graph.GetGoalNode(edgeCar));
                                    foreach (int carExit in carExits)
                                    {
                                        // Green marks the player entrance and red the candidate.
                                        // The lines are drawn once per car exit, so a pair is
                                        // redrawn several times.
                                        Debug.DrawLine(graph.GetStartNodePosition(edgePlayer), graph.GetGoalNodePosition(edgePlayer), Color.green, 1000f);
                                        Debug.DrawLine(graph.GetStartNodePosition(edgeCar), graph.GetGoalNodePosition(edgeCar), Color.red, 1000f);
                                        // Any Left exit at the parallel entrance's node rejects
                                        // it. The loop does not break, so later exits cannot undo
                                        // the rejection.
                                        if (graph.GetEdgeDirection(carExit) == DirectionLabel.Left)
                                        {
                                            appliesToD1_3 = false;
                                        }
                                    }

                                    if (appliesToD1_3)
                                    {
                                        SituationData sd = new SituationData();
                                        situations.Add(sd);
                                        sd.situationName = "D1";
                                        sd.playersPaths = new List<SituationPathEntry>();
                                        sd.relevantPaths = new List<SituationPathEntry>();

                                        // With several Left exits, their paths are appended into
                                        // one list. EvaluateD1 later shortens this list from the
                                        // front while looking for a match.
                                        SituationPathEntry playerPath = new SituationPathEntry();
                                        playerPath.pathEdges = new List<int>();
                                        foreach (int playerExit in playerExits)
                                        {
                                            if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                            {
                                                playerPath.pathEdges.AddRange(GetPathToEnd(playerExit));
                                            }
                                        }
                                        // Unlike most rules, nodeID here is the start of the
                                        // player entrance, not the crossing node.
                                        playerPath.nodeID = graph.GetStartNode(edgePlayer);
                                        sd.playersPaths.Add(playerPath);

                                        sd.relevantPaths.Add(new SituationPathEntry() { pathEdges = new List<int>() { edgeCar } });
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits D2 for each entrance whose goal node is the node nearest to some child of the Grid
    /// object named RM-stopLine. There is no route filter, pedestrian filter or node-group check.
    /// The player entry lists the incoming edges of that node rather than a path through the
    /// crossing.
    /// </summary>
    private List<SituationData> ExtractD2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs one entrance and one exit.
        bool appliesToSituation = entrances.Count >= 1 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgeObstacle in entrances) // Look for player edges of the situation
            {
                int nodeObstacle = graph.GetGoalNode(edgeObstacle);
                bool appliesToObstacle_1 = false;
                // Looked up by name for every entrance. Without an active object named Grid, Find
                // returns null and the transform access throws.
                Transform grid = GameObject.Find("Grid").transform;
                for (int i = 0; i < grid.childCount; i++)
                {
                    GameObject child = grid.GetChild(i).gameObject;
                    if (!child.name.Equals("RM-stopLine"))
                        continue;
                    // Candidates are nodes whose first outgoing edge lies in an intersection group
                    // and does not allow pedestrians. closestNode stays -1 until the first
                    // candidate, which the comparison accepts unconditionally. The full node scan
                    // is repeated for every stop line and every entrance.
                    int closestNode = -1;
                    float closestDistance = 0;
                    for (int n = 0; n < graph.GetNodeCount(); n++)
                    {
                        List<int> outgoing = graph.GetOutgoingEdges(n);
                        if (outgoing.Count > 0 && !string.IsNullOrEmpty(graph.GetIntersectionGroup(outgoing[0])) && !graph.AllowsVehicleType(outgoing[0], VehicleType.Pedestrians))
                        {
                            float dist = Vector3.Distance(graph.GetNodePosition(n), child.transform.position);
                            if (dist < closestDistance || closestNode == -1)
                            {
                                closestDistance = dist;
                                closestNode = n;
                            }
                        }
                    }

                    // One matching stop line is enough.
                    if (closestNode == nodeObstacle)
                    {
                        appliesToObstacle_1 = true;
                        break;
                    }
                }

                if (appliesToObstacle_1)
                {
                    SituationData sd = new SituationData();
                    sd.situationName = "D2";
                    sd.playersPaths = new List<SituationPathEntry>();
                    sd.relevantPaths = new List<SituationPathEntry>();

                    situations.Add(sd);
                    // The entry holds the node's incoming edges; EvaluateD2 only uses its nodeID.
                    List<int> playerPaths = graph.GetIncomingEdges(nodeObstacle);

                    SituationPathEntry entry = new SituationPathEntry();
                    entry.nodeID = nodeObstacle;
                    entry.pathEdges = playerPaths;
                    sd.playersPaths.Add(entry);
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits F2 for a pair of a player-side entrance and a different entrance that allows
    /// pedestrians, when two tests pass. Every exit at the player-side node must have a strictly
    /// higher priority than every exit at the pedestrian node, and neither node may have a node
    /// group. Player paths follow all exits of the player-side node, and relevant paths all exits
    /// of the pedestrian node.
    /// </summary>
    private List<SituationData> ExtractF2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            // Check that there are pedestrian lanes
            bool appliesToF2_1 = false;
            // Quick rejection: without any pedestrian entrance, no pair can qualify.
            foreach (int edgePed in entrances)
            {
                if (graph.AllowsVehicleType(edgePed, VehicleType.Pedestrians))
                {
                    appliesToF2_1 = true;
                    break;
                }
            }

            if (appliesToF2_1)
            {
                foreach (int edgeCar in entrances) // Look for player edges of the situation
                {
                    // Only the player side is route-filtered, and it is not required to be a
                    // non-pedestrian edge.
                    if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgeCar))
                        continue;
                    int nodeCar = graph.GetGoalNode(edgeCar);
                    List<int> nodeCarExits = graph.GetOutgoingEdges(nodeCar);
                    foreach (int edgePedestrian in entrances) // Check edge belongs to situation, and it is a pedestrian one
                    {
                        if (edgeCar != edgePedestrian && graph.AllowsVehicleType(edgePedestrian, VehicleType.Pedestrians))
                        {
                            int nodePedestrian = graph.GetGoalNode(edgePedestrian);
                            List<int> nodePedestrianExits = graph.GetOutgoingEdges(nodePedestrian);
                            bool appliesToF2_2 = true;
                            // Strict comparison over all exit pairs; one equal or lower pair
                            // clears the flag for good. Example: player-side exits {4,5} against
                            // pedestrian exits {2,3} pass, while {4,5} against {4} fail.
                            foreach (int carExit in nodeCarExits)
                            {
                                foreach (int pedExit in nodePedestrianExits)
                                {
                                    if (graph.GetPriority(carExit) <= graph.GetPriority(pedExit))
                                    {
                                        appliesToF2_2 = false;
                                        break;
                                    }
                                }
                            }

                            if (appliesToF2_2)
                            {
                                // Check there are no traffic lights
                                bool appliesToF2_3 = string.IsNullOrEmpty(graph.GetNodeGroup(nodeCar)) && string.IsNullOrEmpty(graph.GetNodeGroup(nodePedestrian));
                                if (appliesToF2_3)
                                {
                                    SituationData sd = new SituationData();
                                    sd.situationName = "F2";
                                    sd.playersPaths = new List<SituationPathEntry>();
                                    sd.relevantPaths = new List<SituationPathEntry>();

                                    situations.Add(sd);
                                    foreach (int carExit in nodeCarExits)
                                    {
                                        List<int> path = GetPathToEnd(carExit);
                                        SituationPathEntry entry = new SituationPathEntry();
                                        entry.nodeID = nodeCar;
                                        entry.pathEdges = path;
                                        sd.playersPaths.Add(entry);
                                    }
                                    foreach (int pedExit in nodePedestrianExits)
                                    {
                                        List<int> path = GetPathToEnd(pedExit);
                                        SituationPathEntry entry = new SituationPathEntry();
                                        entry.nodeID = nodePedestrian;
                                        entry.pathEdges = path;
                                        sd.relevantPaths.Add(entry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits G1 for a route-filtered, non-pedestrian entrance whose node has a single Forward exit.
    /// A perpendicular entrance with negative cross y must lead to a node with a Right or Left
    /// exit, and every exit there must have a priority above the Forward exit's. Neither node may
    /// have a node group, and no traffic sign may lie nearest to either node. The player path is
    /// the Forward exit's path; relevant paths come from the other node's Right and Left exits.
    /// </summary>
    private List<SituationData> ExtractG1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgeCar in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgeCar))
                    continue;
                if (!graph.AllowsVehicleType(edgeCar, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    int nodeCar = graph.GetGoalNode(edgeCar);
                    List<int> carExit = graph.GetOutgoingEdges(nodeCar);
                    // Exactly one outgoing edge, labelled Forward; a null list or several exits
                    // rule the edge out.
                    bool appliesToG1_1 = carExit != null && carExit.Count == 1 && graph.GetEdgeDirection(carExit[0]) == DirectionLabel.Forward;
                    if (appliesToG1_1)
                    {
                        Vector3 playerVector = graph.GetEdgeVector(edgeCar);
                        foreach (int edgePlayer in entrances) // Check that there is a player to the right
                        {
                            if (edgePlayer != edgeCar && !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                            {
                                Vector3 carVector = graph.GetEdgeVector(edgePlayer);
                                float angle = Vector3.Angle(playerVector, carVector);
                                // Perpendicular with negative cross y, the same side test B1 uses
                                // for its first entrance.
                                bool appliesToG1_2 = angle == 90f && Vector3.Cross(playerVector, carVector).y < 0f;
                                if (appliesToG1_2) // Check cars are coming from right and player from left
                                {
                                    int nodePlayer = graph.GetGoalNode(edgePlayer);
                                    List<int> playerExits = graph.GetOutgoingEdges(nodePlayer);

                                    bool appliesToG1_2_1 = false;
                                    foreach (int playerExit in playerExits) // Check the player exits to the right or left of the crossing
                                    {
                                        if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Right || graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                        {
                                            appliesToG1_2_1 = true;
                                            break;
                                        }
                                    }

                                    if (appliesToG1_2_1)
                                    {
                                        bool appliesToG1_3 = true;
                                        // Every exit at the other node, not only its Right and
                                        // Left ones, must exceed the Forward exit's priority.
                                        // Example: a Forward priority of 1 against exits {2,3}
                                        // passes, while {1,3} fails.
                                        int bestPriority = graph.GetPriority(carExit[0]);
                                        foreach (int playerExit in playerExits)
                                        {
                                            if (bestPriority >= graph.GetPriority(playerExit))
                                            {
                                                appliesToG1_3 = false;
                                                break;
                                            }
                                        }

                                        if (appliesToG1_3)
                                        {
                                            // Check there are no traffic lights
                                            bool appliestoG1_4 = string.IsNullOrEmpty(graph.GetNodeGroup(nodeCar)) && string.IsNullOrEmpty(graph.GetNodeGroup(nodePlayer));
                                            if (appliestoG1_4)
                                            {
                                                // Traffic signs come from the repository's current
                                                // grid state and are placed in world space with
                                                // SimulationBuilder.Convert2D.
                                                GridState gridState = FindObjectOfType<GridStateRepository>().getCurrentGridState();
                                                SimulationBuilder simBuilder = FindObjectOfType<SimulationBuilder>();

                                                // Check there are no traffic signs
                                                bool appliesToG1_5 = true;

                                                // Same entry-node candidates as in ExtractC2: first
                                                // incoming edge outside any group, first outgoing
                                                // edge inside one.
                                                List<int> successors = new List<int>();
                                                for (int i = 0; i < graph.GetNodeCount(); i++)
                                                {
                                                    List<int> ins = graph.GetIncomingEdges(i);
                                                    List<int> outs = graph.GetOutgoingEdges(i);
                                                    if (ins != null && outs != null && ins.Count > 0 && outs.Count > 0 && string.IsNullOrEmpty(graph.GetIntersectionGroup(ins[0])) && !string.IsNullOrEmpty(graph.GetIntersectionGroup(outs[0])))
                                                    {
                                                        successors.Add(i);
                                                    }
                                                }

                                                foreach (TrafficSign device in gridState.TrafficSigns)
                                                {
                                                    // Check closest node near this position
                                                    Vector3 p = simBuilder.Convert2D(device.Position);
                                                    // Nearest candidate to the sign. As in ExtractC2, an
                                                    // empty candidate list makes the index below throw.
                                                    int closestNode = 0;
                                                    for (int i = 1; i < successors.Count; i++)
                                                    {
                                                        if (Vector3.Distance(p, graph.GetNodePosition(successors[i])) < Vector3.Distance(p, graph.GetNodePosition(successors[closestNode])))
                                                        {
                                                            closestNode = i;
                                                        }
                                                    }

                                                    // A sign nearest to either node cancels the
                                                    // situation.
                                                    if (successors[closestNode] == nodeCar || successors[closestNode] == nodePlayer)
                                                    {
                                                        appliesToG1_5 = false;
                                                        break;
                                                    }
                                                }

                                                if (appliesToG1_5)
                                                {
                                                    SituationData sd = new SituationData();
                                                    sd.situationName = "G1";
                                                    sd.playersPaths = new List<SituationPathEntry>();
                                                    sd.relevantPaths = new List<SituationPathEntry>();

                                                    situations.Add(sd);
                                                    sd.playersPaths.Add(new SituationPathEntry() { nodeID = nodeCar, pathEdges = GetPathToEnd(carExit[0]) });

                                                    foreach (int playerExit in playerExits)
                                                    {
                                                        if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Right || graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                                        {
                                                            List<int> path = GetPathToEnd(playerExit);
                                                            sd.relevantPaths.Add(new SituationPathEntry() { nodeID = nodePlayer, pathEdges = path });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits K1 for each route-filtered, non-pedestrian entrance whose goal node has no node group
    /// and at least two exits with different direction labels. The single player entry records that
    /// node and one edge: the previous edge of the node's first exit.
    /// </summary>
    private List<SituationData> ExtractK1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Only one entrance is required; exits are not checked.
        bool appliesToSituation = entrances.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                bool appliesToK1_1 = !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians);
                if (appliesToK1_1)
                {
                    int nodeCrossroad = graph.GetGoalNode(edgePlayer);
                    bool appliesToK1_2_1 = string.IsNullOrEmpty(graph.GetNodeGroup(nodeCrossroad));
                    if (appliesToK1_2_1)
                    {
                        List<int> outgoingEdges = graph.GetOutgoingEdges(nodeCrossroad);
                        bool appliesToK1_2_2 = false;
                        // Looks for any pair of exits with different labels, so two Left exits
                        // alone do not count. The break leaves only the inner loop, and the flag
                        // is never cleared afterwards.
                        if (outgoingEdges.Count > 1)
                        {
                            for (int i = 0; i < outgoingEdges.Count; i++)
                            {
                                for (int j = i + 1; j < outgoingEdges.Count; j++)
                                {
                                    if (graph.GetEdgeDirection(outgoingEdges[i]) != graph.GetEdgeDirection(outgoingEdges[j]))
                                    {
                                        appliesToK1_2_2 = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (appliesToK1_2_2)
                        {
                            SituationData sd = new SituationData();
                            sd.situationName = "K1";
                            sd.playersPaths = new List<SituationPathEntry>();
                            sd.relevantPaths = new List<SituationPathEntry>();

                            situations.Add(sd);

                            SituationPathEntry entry = new SituationPathEntry();
                            entry.nodeID = nodeCrossroad;
                            // EvaluateK1K2 checks the player on this edge and looks for a KP
                            // event, the code the session CSV exports as BrakesKey.
                            entry.pathEdges = new List<int> { graph.GetPreviousEdge(outgoingEdges[0]) };
                            sd.playersPaths.Add(entry);
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits K2 for each route-filtered, non-pedestrian entrance when the crossing has a pedestrian
    /// entrance and the entrance's goal node has no node group. The entry records the node and its
    /// first incoming edge.
    /// </summary>
    private List<SituationData> ExtractK2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                bool appliesToK2_1 = !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians);
                if (appliesToK2_1)
                {
                    bool appliesToK2_2 = false;
                    // The pedestrian check does not depend on the player edge, so it gives the
                    // same answer for every entrance of the crossing.
                    foreach (int edgePed in entrances) // Check that there are pedestrian lanes
                    {
                        if (graph.AllowsVehicleType(edgePed, VehicleType.Pedestrians))
                        {
                            appliesToK2_2 = true;
                            break;
                        }
                    }

                    if (appliesToK2_2)
                    {
                        int nodeCrossroad = graph.GetGoalNode(edgePlayer);
                        bool appliesToK2_3_1 = string.IsNullOrEmpty(graph.GetNodeGroup(nodeCrossroad));
                        if (appliesToK2_3_1)
                        {
                            SituationData sd = new SituationData();
                            sd.situationName = "K2";
                            sd.playersPaths = new List<SituationPathEntry>();
                            sd.relevantPaths = new List<SituationPathEntry>();

                            situations.Add(sd);

                            SituationPathEntry entry = new SituationPathEntry();
                            entry.nodeID = nodeCrossroad;
                            // Takes the node's first incoming edge, which need not be the player
                            // entrance itself when several edges end at the node.
                            entry.pathEdges = new List<int> { graph.GetIncomingEdges(nodeCrossroad)[0] };
                            sd.playersPaths.Add(entry);
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Same tests as K2, except that the goal node must have a node group. The entry keeps only the
    /// node with an empty edge list, and EvaluateE1L1 works from nodeID alone.
    /// </summary>
    private List<SituationData> ExtractL1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                bool appliesToL1_1 = !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians);
                if (appliesToL1_1)
                {
                    bool appliesToL1_2 = false;
                    foreach (int edgePed in entrances) // Check that there are pedestrian lanes
                    {
                        if (graph.AllowsVehicleType(edgePed, VehicleType.Pedestrians))
                        {
                            appliesToL1_2 = true;
                            break;
                        }
                    }

                    if (appliesToL1_2)
                    {
                        int nodeCrossroad = graph.GetGoalNode(edgePlayer);
                        bool appliesToL1_3_1 = !string.IsNullOrEmpty(graph.GetNodeGroup(nodeCrossroad));
                        if (appliesToL1_3_1)
                        {
                            SituationData sd = new SituationData();
                            sd.situationName = "L1";
                            sd.playersPaths = new List<SituationPathEntry>();
                            sd.relevantPaths = new List<SituationPathEntry>();

                            situations.Add(sd);

                            SituationPathEntry entry = new SituationPathEntry();
                            entry.nodeID = nodeCrossroad;
                            entry.pathEdges = new List<int>();
                            sd.playersPaths.Add(entry);

                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits L2 for a player entrance with perpendicular non-pedestrian entrances on both sides and
    /// no entrance exactly opposite. The player node and the negative-cross entrance's node must
    /// have no node group. Every exit of that negative-cross node must match the priority of the
    /// player node's first Left exit. Player paths follow the player node's Left exits and relevant
    /// paths all exits of the negative-cross node, one situation per qualifying pair of side
    /// entrances.
    /// </summary>
    private List<SituationData> ExtractL2(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that the player exits to the left
                    bool appliesToL2_1 = false;
                    int nodePlayer = graph.GetGoalNode(edgePlayer);
                    List<int> playerExits = graph.GetOutgoingEdges(nodePlayer);
                    // Priority of the first Left exit at the player's node, or 0 when there is
                    // none. In that case no player path is recorded below, though the situation
                    // can still be added.
                    int bestPriority = 0;
                    foreach (int playerExit in playerExits)
                    {
                        if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                        {
                            appliesToL2_1 = true;
                            bestPriority = graph.GetPriority(playerExit);
                            break;
                        }
                    }

                    // Check that there is one car to the left
                    bool appliesToL2_2 = false;
                    bool appliesToL2_2_sidewalk = false;
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            float angle = Vector3.Angle(playerVector, carVector1);
                            bool appliesToDisplace_2 = false;
                            if (angle == 90f)
                            {
                                // The first side entrance needs negative cross y; the second one
                                // below needs positive cross y.
                                Vector3 cross = Vector3.Cross(playerVector, carVector1);
                                appliesToDisplace_2 = cross.y < 0f;
                            }
                            if (appliesToDisplace_2)
                            {
                                // Check that there is another car to the left
                                foreach (int edgeCar2 in entrances)
                                {
                                    // The second side entrance must be a different, non-pedestrian
                                    // edge.
                                    if (edgeCar2 != edgePlayer && edgeCar2 != edgeCar1 && !graph.AllowsVehicleType(edgeCar2, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                                    {
                                        Vector3 carVector2 = graph.GetEdgeVector(edgeCar2);
                                        float angle2 = Vector3.Angle(playerVector, carVector2);

                                        bool appliesToDisplace_2_2 = false;
                                        if (angle2 == 90f)
                                        {
                                            appliesToDisplace_2_2 = Vector3.Cross(playerVector, carVector2).y > 0f;
                                        }

                                        if (appliesToDisplace_2_2)
                                        {
                                            // Check there isn't a car to the right
                                            bool appliesToDisplace_3 = true;
                                            // Scans all entrances, pedestrian ones and the player
                                            // edge included. The player edge has angle 0 with
                                            // itself, so it never trips the exact 180-degree test.
                                            foreach (int edge in entrances)
                                            {
                                                float angleCar = Vector3.Angle(playerVector, graph.GetEdgeVector(edge));
                                                if (angleCar == 180)
                                                {
                                                    appliesToDisplace_3 = false;
                                                    break;
                                                }
                                            }

                                            if (appliesToDisplace_3)
                                            {
                                                // Check there are not traffic lights
                                                int carNode1 = graph.GetGoalNode(edgeCar1);
                                                // Node-group check on the player node and the first
                                                // side entrance's node only.
                                                bool appliesToL2_4 = string.IsNullOrEmpty(graph.GetNodeGroup(nodePlayer)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode1));
                                                if (appliesToL2_4)
                                                {
                                                    // Check there are no pedestrians
                                                    bool appliesToL2_5 = true;
                                                    List<int> carOut = graph.GetOutgoingEdges(carNode1);
                                                    foreach (int pedEdge in carOut)
                                                    {
                                                        // Every exit at the first side entrance's node must
                                                        // equal the Left exit's priority. Example: a Left
                                                        // priority of 2 with exits {2,2} passes, while {2,3}
                                                        // fails.
                                                        if (graph.GetPriority(pedEdge) != bestPriority)
                                                        {
                                                            appliesToL2_5 = false;
                                                            break;
                                                        }
                                                    }

                                                    if (appliesToL2_5)
                                                    {
                                                        SituationData sd = new SituationData();
                                                        sd.situationName = "L2";
                                                        sd.playersPaths = new List<SituationPathEntry>();
                                                        sd.relevantPaths = new List<SituationPathEntry>();

                                                        situations.Add(sd);

                                                        foreach (int playerExit in playerExits)
                                                        {
                                                            if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Left)
                                                            {
                                                                sd.playersPaths.Add(new SituationPathEntry() { nodeID = nodePlayer, pathEdges = GetPathToEnd(playerExit) });
                                                            }
                                                        }
                                                        foreach (int carExit in carOut)
                                                        {
                                                            sd.relevantPaths.Add(new SituationPathEntry() { nodeID = carNode1, pathEdges = GetPathToEnd(carExit) });
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits L3 for a player entrance with a perpendicular non-pedestrian entrance on the
    /// positive-cross side and no entrance exactly opposite. Neither goal node may have a node
    /// group. Every exit of the side node must have a priority strictly below the player node's
    /// first exit. Player paths follow all exits of the player node, and relevant paths all exits
    /// of the side node.
    /// </summary>
    private List<SituationData> ExtractL3(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 3 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that there is one car to the right
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            float angle = Vector3.Angle(playerVector, carVector1);
                            bool appliesToDisplace_2 = false;
                            if (angle == 90f)
                            {
                                appliesToDisplace_2 = Vector3.Cross(playerVector, carVector1).y > 0f;
                            }
                            if (appliesToDisplace_2)
                            {
                                bool appliesToL3_3 = true;
                                // Check there is not car to the left
                                foreach (int edge in entrances)
                                {
                                    float angleCar = Vector3.Angle(playerVector, graph.GetEdgeVector(edge));
                                    if (angleCar == 180)
                                    {
                                        appliesToL3_3 = false;
                                        break;
                                    }
                                }
                                if (appliesToL3_3)
                                {
                                    // Check that the player exits to the right
                                    int carNode1 = graph.GetGoalNode(edgeCar1);
                                    int nodePlayer = graph.GetGoalNode(edgePlayer);
                                    bool appliesToL2_4 = string.IsNullOrEmpty(graph.GetNodeGroup(nodePlayer)) && string.IsNullOrEmpty(graph.GetNodeGroup(carNode1));
                                    if (appliesToL2_4)
                                    {
                                        List<int> playerExits = graph.GetOutgoingEdges(nodePlayer);
                                        // Priority of the first outgoing edge, whatever its label;
                                        // a player node without exits makes this index throw.
                                        int bestPriority = graph.GetPriority(playerExits[0]);

                                        bool appliesToL3_4 = true;

                                        // Check there are no pedestrians
                                        List<int> carOut = graph.GetOutgoingEdges(carNode1);
                                        foreach (int pedEdge in carOut)
                                        {
                                            // Example: a first player exit of priority 3 with side
                                            // exits {1,2} passes, while a side exit of 3 fails.
                                            if (graph.GetPriority(pedEdge) >= bestPriority)
                                            {
                                                appliesToL3_4 = false;
                                                break;
                                            }
                                        }

                                        if (appliesToL3_4)
                                        {
                                            SituationData sd = new SituationData();
                                            sd.situationName = "L3";
                                            sd.playersPaths = new List<SituationPathEntry>();
                                            sd.relevantPaths = new List<SituationPathEntry>();
                                            situations.Add(sd);
                                            foreach (int playerExit in playerExits)
                                            {
                                                sd.playersPaths.Add(new SituationPathEntry() { nodeID = nodePlayer, pathEdges = GetPathToEnd(playerExit) });
                                            }

                                            foreach (int carExit in carOut)
                                            {
                                                sd.relevantPaths.Add(new SituationPathEntry() { nodeID = carNode1, pathEdges = GetPathToEnd(carExit) });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits L4 for a player entrance with a perpendicular non-pedestrian entrance on the
    /// positive-cross side. The side entrance's node needs a Forward exit whose priority is
    /// strictly below every exit at the player's node, and neither node may have a node group. Here
    /// nodePlayer is the side entrance's node and nodeCar the player entrance's node. So player
    /// paths follow every exit of the player entrance's node, and the relevant path follows the
    /// side node's Forward exit.
    /// </summary>
    private List<SituationData> ExtractL4(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 2 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                if (!graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians)) // Check it is not a pedestrian one
                {
                    Vector3 playerVector = graph.GetEdgeVector(edgePlayer);

                    // Check that there is one car to the right
                    foreach (int edgeCar1 in entrances)
                    {
                        if (edgePlayer != edgeCar1 && !graph.AllowsVehicleType(edgeCar1, VehicleType.Pedestrians)) // Check edge belongs to situation, and it is not a pedestrian one
                        {
                            Vector3 carVector1 = graph.GetEdgeVector(edgeCar1);
                            bool appliesToL4_1 = false;
                            float angle = Vector3.Angle(playerVector, carVector1);
                            if (angle == 90f)
                            {
                                appliesToL4_1 = Vector3.Cross(playerVector, carVector1).y > 0f;
                                if (appliesToL4_1)
                                {
                                    // Check that the player exits with priority to the left
                                    int nodePlayer = graph.GetGoalNode(edgeCar1);
                                    List<int> playerExits = graph.GetOutgoingEdges(nodePlayer);
                                    bool appliesToL4_2 = false;
                                    // Stays 0 unless a Forward exit is found, and it is only read
                                    // in that case.
                                    int forwardExit = 0;
                                    foreach (int playerExit in playerExits)
                                    {
                                        if (graph.GetEdgeDirection(playerExit) == DirectionLabel.Forward)
                                        {
                                            appliesToL4_2 = true;
                                            forwardExit = playerExit;
                                            break;
                                        }
                                    }

                                    if (appliesToL4_2)
                                    {
                                        // Check that the player exits with priority 
                                        bool appliesToL4_3 = true;

                                        int nodeCar = graph.GetGoalNode(edgePlayer);
                                        List<int> carExits = graph.GetOutgoingEdges(nodeCar);

                                        foreach (int carExit in carExits)
                                        {
                                            // Example: a side Forward priority of 1 against
                                            // player-node exits {2,3} passes, while {1,3} fails.
                                            if (graph.GetPriority(carExit) <= graph.GetPriority(forwardExit))
                                            {
                                                appliesToL4_3 = false;
                                                break;
                                            }
                                        }

                                        if (appliesToL4_3)
                                        {
                                            // Check there are no traffic lights
                                            bool appliesToL2_4 = string.IsNullOrEmpty(graph.GetNodeGroup(nodeCar)) && string.IsNullOrEmpty(graph.GetNodeGroup(nodePlayer));
                                            if (appliesToL2_4)
                                            {
                                                SituationData sd = new SituationData();
                                                sd.situationName = "L4";
                                                sd.playersPaths = new List<SituationPathEntry>();
                                                sd.relevantPaths = new List<SituationPathEntry>();
                                                situations.Add(sd);
                                                foreach (int carExit in carExits)
                                                {
                                                    sd.playersPaths.Add(new SituationPathEntry() { nodeID = nodeCar, pathEdges = GetPathToEnd(carExit) });
                                                }

                                                sd.relevantPaths.Add(new SituationPathEntry() { nodeID = nodePlayer, pathEdges = GetPathToEnd(forwardExit) });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits M1 for each route-filtered entrance whose goal node has at least two exits with
    /// differing direction labels. One player entry is recorded per exit, all sharing that node.
    /// Pedestrian entrances are not filtered out, and no node-group check applies.
    /// </summary>
    private List<SituationData> ExtractM1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        // Needs one entrance and two exits.
        bool appliesToSituation = entrances.Count >= 1 && exits.Count >= 2;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                int nodePlayer = graph.GetGoalNode(edgePlayer);
                List<int> outgoingEdges = graph.GetOutgoingEdges(nodePlayer);
                bool appliesToM1_1 = outgoingEdges.Count > 1;

                if (appliesToM1_1)
                {
                    bool appliesToM1_2 = false;
                    for (int i = 0; i < outgoingEdges.Count; i++)
                    {
                        // Starting j at i compares each exit with itself, which never differs, so
                        // only distinct pairs can set the flag.
                        for (int j = i; j < outgoingEdges.Count; j++)
                        {
                            if (graph.GetEdgeDirection(outgoingEdges[i]) != graph.GetEdgeDirection(outgoingEdges[j]))
                            {
                                appliesToM1_2 = true;
                                break;
                            }
                        }
                    }

                    if (appliesToM1_2)
                    {
                        SituationData sd = new SituationData();
                        sd.situationName = "M1";
                        sd.playersPaths = new List<SituationPathEntry>();
                        sd.relevantPaths = new List<SituationPathEntry>();

                        situations.Add(sd);

                        foreach (int outEdge in outgoingEdges)
                        {
                            SituationPathEntry entry = new SituationPathEntry();
                            entry.nodeID = nodePlayer;
                            entry.pathEdges = GetPathToEnd(outEdge);
                            sd.playersPaths.Add(entry);
                        }
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Emits N1 for each route-filtered, non-pedestrian entrance whose goal node has a node group.
    /// It records that node and the entrance edge itself, which EvaluateN1 and EvaluateN2 read as
    /// pathEdges[0].
    /// </summary>
    private List<SituationData> ExtractN1(List<int> crossing, List<int> entrances, List<int> exits)
    {
        List<SituationData> situations = new List<SituationData>();

        bool appliesToSituation = entrances.Count >= 1 && exits.Count >= 1;
        if (appliesToSituation)
        {
            foreach (int edgePlayer in entrances) // Look for player edges of the situation
            {
                if (playerPathEdges.Count > 0 && !playerPathEdges.Contains(edgePlayer))
                    continue;
                int nodePlayer = graph.GetGoalNode(edgePlayer);
                bool appliesToN1_1 = !string.IsNullOrEmpty(graph.GetNodeGroup(nodePlayer));

                if (appliesToN1_1)
                {
                    bool appliesToN1_2 = !graph.AllowsVehicleType(edgePlayer, VehicleType.Pedestrians);

                    if (appliesToN1_2)
                    {
                        SituationData sd = new SituationData();
                        sd.situationName = "N1";
                        sd.playersPaths = new List<SituationPathEntry>();
                        sd.relevantPaths = new List<SituationPathEntry>();

                        situations.Add(sd);


                        SituationPathEntry entry = new SituationPathEntry();
                        entry.nodeID = nodePlayer;
                        entry.pathEdges = new List<int> { edgePlayer };
                        sd.playersPaths.Add(entry);
                    }
                }
            }
        }

        return situations;
    }

    /// <summary>
    /// Scores one live session against allSituations and uploads the result. Events become
    /// AnalysisEvents stamped with the given session and map IDs and DataLogic.UserID. They are
    /// then processed as in AnalyzeEvents (nearest node, buckets, traffic lights, duplicate
    /// removal), every evaluator runs, and one score string per report is sent. allSituations is
    /// used as it stands, so ExtractSituations must have run on the same map first.
    /// </summary>
    public void AnalyzeEventsRealtime(List<GameEvent> gameEvents, int sessionID, int mapID)
    {
        events = new List<AnalysisEvent>();
        foreach (GameEvent ev in gameEvents)
        {
            // The cast to int truncates the float time toward zero, so 3.9 becomes 3; all later
            // comparisons work on these whole ticks.
            AnalysisEvent analysisEvent = new AnalysisEvent
            {
                eventData = ev.data,
                eventID = ev.eventID,
                owner = ev.owner,
                posX = ev.posX,
                posZ = ev.posZ,
                rotation = ev.rotation,
                sessID = sessionID,
                time = (int)ev.time,
                userID = DataLogic.UserID,
                mapID = mapID
            };
            events.Add(analysisEvent);
        }

        // Nearest-node snapping by linear scan. Node 0 is the first guess, and another node
        // replaces it only when strictly closer, so ties keep the lower index. The event's height
        // is set to 0, while node positions are used as stored.
        foreach (AnalysisEvent analysisEvent in events)
        {
            int closestNode = 0;
            Vector3 analysisEventVec = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ);
            for (int n = 1; n < graph.GetNodeCount(); n++)
            {
                if (Vector3.Distance(graph.GetNodePosition(closestNode), analysisEventVec) > Vector3.Distance(graph.GetNodePosition(n), analysisEventVec))
                {
                    closestNode = n;
                }
            }
            analysisEvent.nodeID = closestNode;
        }

        // A report is opened per run of equal consecutive sessIDs. Every event here carries the
        // same sessionID, giving one report, or none for an empty event list. A sessionID of -1
        // would match the initial sID and index an empty list.
        int sID = -1;
        sessionReports = new List<SessionReport>();
        foreach (AnalysisEvent analysisEvent in events)
        {
            SessionReport sessionReport;
            // A change of session ID opens a new report; otherwise the last report keeps
            // collecting.
            if (analysisEvent.sessID != sID)
            {
                sID = analysisEvent.sessID;
                sessionReport = new SessionReport();
                sessionReport.playerID = analysisEvent.userID;
                sessionReport.sessionID = analysisEvent.sessID;
                sessionReports.Add(sessionReport);
            }
            else
            {
                sessionReport = sessionReports[sessionReports.Count - 1];
            }

            // Three buckets. M events are movements: owner P goes to the player's list and any
            // other owner to the vehicles' list. K events are the player's look directions.
            // Everything else lands in otherEvents with its eventData kept.
            if (analysisEvent.eventData.Equals("M"))
            {

                // An external entity has moved
                List<BasicEventEntry> movements;
                if (analysisEvent.owner.Equals("P"))
                {
                    movements = sessionReport.playerMovements;
                }
                else
                {
                    movements = sessionReport.vehiclesMovements;
                }
                movements.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner
                });

            }
            else if (analysisEvent.eventData.Equals("K"))
            {

                // The player has looked around
                sessionReport.playerLooks.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner
                });
            }
            else
            {
                sessionReport.otherEvents.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner,
                    eventData = analysisEvent.eventData
                });
            }
        }

        // Traffic-light histories are built from the full event list, not the buckets. Every event
        // whose owner starts with T becomes one state entry, in event order, on the light of that
        // name.
        foreach (SessionReport report in sessionReports)
        {
            // Add traffic lights as events
            foreach (AnalysisEvent analysisEvent in events)
            {
                if (analysisEvent.sessID == report.sessionID && analysisEvent.owner.StartsWith("T"))
                {
                    // GetByName finds no light for the first event of a name, so the light is
                    // created once.
                    TrafficLightEntry light = report.GetByName(analysisEvent.owner);
                    if (light == null)
                    {
                        light = new TrafficLightEntry();
                        light.name = analysisEvent.owner;
                        // Check what nodes are affected by this traffic light
                        string group = graph.GetNodeGroup(analysisEvent.nodeID);
                        // Affected nodes are all nodes sharing the node group of the event's
                        // nearest node. A light snapped to a node without a group gets an empty
                        // list.
                        if (!string.IsNullOrEmpty(group))
                        {
                            for (int n = 0; n < graph.GetNodeCount(); n++)
                            {
                                if (group.Equals(graph.GetNodeGroup(n)))
                                {
                                    light.affectedNodes.Add(n);
                                }
                            }
                        }
                        report.trafficLights.Add(light);
                    }

                    TrafficLightStateEntry entry;
                    entry.state = analysisEvent.eventData;
                    entry.time = analysisEvent.time;
                    light.states.Add(entry);
                }
            }
        }

        // Each kept event is compared with every later one. Equal eventData and rounded x and z
        // each within one unit remove the later event, whatever its time. Example: U events at
        // (10.4, 5.0) and (11.3, 5.6) round to (10, 5) and (11, 6) and differ by 1 and 1, so the
        // second goes. A chain at x = 0, 1, 2 loses only the middle one, because comparison is
        // always against the kept event.
        foreach (SessionReport report in sessionReports)
        {
            // Remove repeated events
            for (int i = 0; i < report.otherEvents.Count; i++)
            {
                int xPos1 = Mathf.RoundToInt(report.otherEvents[i].position.x);
                int zPos1 = Mathf.RoundToInt(report.otherEvents[i].position.z);

                for (int j = i + 1; j < report.otherEvents.Count; j++)
                {
                    int xPos2 = Mathf.RoundToInt(report.otherEvents[j].position.x);
                    int zPos2 = Mathf.RoundToInt(report.otherEvents[j].position.z);

                    if (report.otherEvents[i].eventData.Equals(report.otherEvents[j].eventData) && Mathf.Abs(xPos1 - xPos2) <= 1 && Mathf.Abs(zPos1 - zPos2) <= 1)
                    {
                        report.otherEvents.RemoveAt(j);
                        // j steps back after RemoveAt so the element that slid into slot j is not
                        // skipped.
                        j--;
                    }
                }
            }

            // Evaluate situations
            EvaluateA1(report);
            EvaluateA2(report);
            EvaluateB1(report);
            EvaluateB2(report);
            EvaluateB3(report);
            EvaluateC1(report);
            EvaluateC2(report);
            EvaluateC3(report);
            EvaluateD1(report);
            EvaluateD2(report);
            EvaluateF1(report);
            EvaluateF2(report);
            EvaluateG1(report);
            EvaluateH1(report);
            EvaluateJ1(report);
            EvaluateK1K2(report);
            // EvaluateE1L1 and EvaluateN1 can both add an E1 evaluation to the same report. The
            // score methods fold every evaluation of a name together, so both count.
            EvaluateE1L1(report);
            EvaluateL2(report);
            EvaluateL3(report);
            EvaluateL4(report);
            EvaluateM1(report);
            EvaluateN1(report);
            EvaluateN2(report);

            // Twenty-five success/count fields joined by ';' in a fixed order from A1 to N2. The
            // fields are positional, so their order defines which score is which.
            string scores = string.Empty;
            scores += GetFinalScore(report, "A1") + ";";
            scores += GetFinalScore(report, "A2") + ";";
            scores += GetFinalScore(report, "B1") + ";";
            scores += GetFinalScore(report, "B2") + ";";
            scores += GetFinalScore(report, "B3") + ";";
            scores += GetFinalScore(report, "C1") + ";";
            scores += GetFinalScore(report, "C2") + ";";
            scores += GetFinalScore(report, "C3") + ";";
            scores += GetFinalScore(report, "D1") + ";";
            scores += GetFinalScore(report, "D2") + ";";
            // E1 has no extractor; its score comes only from the E1 evaluations added by
            // EvaluateE1L1 and EvaluateN1.
            scores += GetFinalScore(report, "E1") + ";";
            scores += GetFinalScore(report, "F1") + ";";
            scores += GetFinalScore(report, "F2") + ";";
            scores += GetFinalScore(report, "G1") + ";";
            scores += GetFinalScore(report, "H1") + ";";
            scores += GetFinalScore(report, "J1") + ";";
            scores += GetFinalScore(report, "K1") + ";";
            scores += GetFinalScore(report, "K2") + ";";
            scores += GetFinalScore(report, "L1") + ";";
            scores += GetFinalScore(report, "L2") + ";";
            scores += GetFinalScore(report, "L3") + ";";
            scores += GetFinalScore(report, "L4") + ";";
            scores += GetFinalScore(report, "M1") + ";";
            scores += GetFinalScore(report, "N1") + ";";
            scores += GetFinalScore(report, "N2");
            DataLogic.UpdateSessionEvaluation(report.sessionID, scores);
        }
    }

    /// <summary>
    /// Batch counterpart of AnalyzeEventsRealtime, covering every stored event of
    /// DataLogic.SceneID. It appends the map's situation counts to maps_situations.csv. Then, per
    /// session, it splits the player trajectory into parts, writes them at 4 to 20 parts per row,
    /// runs the evaluators and appends one row to sessions_evaluations.csv. Sessions already in
    /// that file are skipped, so re-runs only append new sessions.
    /// </summary>
    private void AnalyzeEvents()
    {
        // int.MinValue and int.MaxValue pass the widest possible time range. Grouping below
        // expects events of one session to arrive next to each other; a session interrupted by
        // another yields two reports.
        events = DataLogic.GetAnalysisEvents(DataLogic.SceneID, int.MinValue, int.MaxValue);
        foreach (AnalysisEvent analysisEvent in events)
        {
            // Same nearest-node snapping as in AnalyzeEventsRealtime.
            int closestNode = 0;
            Vector3 analysisEventVec = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ);
            for (int n = 1; n < graph.GetNodeCount(); n++)
            {
                if (Vector3.Distance(graph.GetNodePosition(closestNode), analysisEventVec) > Vector3.Distance(graph.GetNodePosition(n), analysisEventVec))
                {
                    closestNode = n;
                }
            }
            analysisEvent.nodeID = closestNode;
        }

        // Same grouping and buckets as in AnalyzeEventsRealtime, but here the events can span many
        // sessions.
        int sessionID = -1;
        sessionReports = new List<SessionReport>();
        foreach (AnalysisEvent analysisEvent in events)
        {
            SessionReport sessionReport;
            if (analysisEvent.sessID != sessionID)
            {
                sessionID = analysisEvent.sessID;
                sessionReport = new SessionReport();
                sessionReport.playerID = analysisEvent.userID;
                sessionReport.sessionID = analysisEvent.sessID;
                sessionReports.Add(sessionReport);
            }
            else
            {
                sessionReport = sessionReports[sessionReports.Count - 1];
            }

            if (analysisEvent.eventData.Equals("M"))
            {
                // An external entity has moved
                List<BasicEventEntry> movements;
                if (analysisEvent.owner.Equals("P"))
                {
                    movements = sessionReport.playerMovements;
                }
                else
                {
                    movements = sessionReport.vehiclesMovements;
                }
                movements.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner
                });
            }
            else if (analysisEvent.eventData.Equals("K"))
            {
                // The player has looked around
                sessionReport.playerLooks.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner
                });
            }
            else
            {
                sessionReport.otherEvents.Add(new BasicEventEntry
                {
                    position = new Vector3(analysisEvent.posX, 0, analysisEvent.posZ),
                    nodeID = analysisEvent.nodeID,
                    rotation = analysisEvent.rotation,
                    time = analysisEvent.time,
                    actorName = analysisEvent.owner,
                    eventData = analysisEvent.eventData
                });
            }
        }

        // Drops sessions that already have a row in sessions_evaluations.csv; i steps back after
        // each removal so the next report is not skipped. The file is reopened and scanned once
        // per report.
        for (int i = 0; i < sessionReports.Count; i++)
        {
            if (SessionEvaluated(sessionReports[i].sessionID))
            {
                print("Session " + sessionReports[i].sessionID + " already evaluated");
                sessionReports.Remove(sessionReports[i]);
                i--;
            }
        }

        foreach (SessionReport report in sessionReports)
        {
            // Add traffic lights as events
            foreach (AnalysisEvent analysisEvent in events)
            {
                if (analysisEvent.sessID == report.sessionID && analysisEvent.owner.StartsWith("T"))
                {
                    TrafficLightEntry light = report.GetByName(analysisEvent.owner);
                    if (light == null)
                    {
                        light = new TrafficLightEntry();
                        light.name = analysisEvent.owner;
                        // Check what nodes are affected by this traffic light
                        string group = graph.GetNodeGroup(analysisEvent.nodeID);
                        if (!string.IsNullOrEmpty(group))
                        {
                            for (int n = 0; n < graph.GetNodeCount(); n++)
                            {
                                if (group.Equals(graph.GetNodeGroup(n)))
                                {
                                    light.affectedNodes.Add(n);
                                }
                            }
                        }
                        report.trafficLights.Add(light);
                    }

                    TrafficLightStateEntry entry;
                    entry.state = analysisEvent.eventData;
                    entry.time = analysisEvent.time;
                    light.states.Add(entry);
                }
            }
        }

        foreach (SessionReport report in sessionReports)
        {
            // Remove repeated events
            for (int i = 0; i < report.otherEvents.Count; i++)
            {
                int xPos1 = Mathf.RoundToInt(report.otherEvents[i].position.x);
                int zPos1 = Mathf.RoundToInt(report.otherEvents[i].position.z);

                for (int j = i + 1; j < report.otherEvents.Count; j++)
                {
                    int xPos2 = Mathf.RoundToInt(report.otherEvents[j].position.x);
                    int zPos2 = Mathf.RoundToInt(report.otherEvents[j].position.z);

                    if (report.otherEvents[i].eventData.Equals(report.otherEvents[j].eventData) && Mathf.Abs(xPos1 - xPos2) <= 1 && Mathf.Abs(zPos1 - zPos2) <= 1)
                    {
                        report.otherEvents.RemoveAt(j);
                        j--;
                    }
                }
            }
        }

        // One row of counts is appended per call; the header is written only when the file is
        // created.
        string path = Application.dataPath + "/maps_situations.csv";
        bool addHeader = false;
        FileStream f;
        if (File.Exists(path))
        {
            f = File.Open(path, FileMode.Append);
        }
        else
        {
            f = File.Create(path);
            addHeader = true;
        }
        StreamWriter writer = new StreamWriter(f);

        if (addHeader)
        {
            // The header lists only the 20 extracted names; evaluation-only names such as E1 have
            // no column here. Its order must match the CountSituations calls below.
            string txt = "MapID,A1,A2,B1,B2,B3,C1,C2,C3,D1,D2,F2,G1,K1,K2,L1,L2,L3,L4,M1,N1";
            writer.WriteLine(txt);
        }

        // SceneID keys the row. The counts come from allSituations, so the row describes whatever
        // map was extracted last.
        string text = DataLogic.SceneID + ",";
        text += CountSituations("A1") + ",";
        text += CountSituations("A2") + ",";
        text += CountSituations("B1") + ",";
        text += CountSituations("B2") + ",";
        text += CountSituations("B3") + ",";
        text += CountSituations("C1") + ",";
        text += CountSituations("C2") + ",";
        text += CountSituations("C3") + ",";
        text += CountSituations("D1") + ",";
        text += CountSituations("D2") + ",";
        text += CountSituations("F2") + ",";
        text += CountSituations("G1") + ",";
        text += CountSituations("K1") + ",";
        text += CountSituations("K2") + ",";
        text += CountSituations("L1") + ",";
        text += CountSituations("L2") + ",";
        text += CountSituations("L3") + ",";
        text += CountSituations("L4") + ",";
        text += CountSituations("M1") + ",";
        text += CountSituations("N1");

        writer.WriteLine(text);
        writer.Flush();
        // StreamWriter.Close also closes the underlying FileStream.
        writer.Close();
        f.Close();

        // Per session, the loop segments the trajectory, exports it at several resolutions,
        // evaluates the situations and writes the evaluation row.
        foreach (SessionReport report in sessionReports)
        {
            // startPos, endPos and the rotation sums describe the part being built and are reset
            // when a part closes.
            Vector3 startPos, endPos;
            startPos = endPos = Vector3.zero;
            float bikeRotSum = 0f;
            float lookRotSum = 0f;
            int actualRotations = 0, actualLooks = 0;
            int startTime = 0, endTime = 0;
            bool found = false;
            List<TrajectoryPart> parts = new List<TrajectoryPart>();

            // Export trajectories
            for (int i = 0; i < report.GetTotalSessionTime(); i++)
            {
                // Movement and look entries are fetched for each whole tick, from 0 to one before
                // the session length. Ticks without an entry contribute nothing.
                BasicEventEntry movement = report.GetPlayerMovementAtTime(i);

                // Look rotations are summed whenever present, even before the first movement of a
                // part.
                BasicEventEntry look = report.GetPlayerLookAt(i);
                if (look != null)
                {
                    lookRotSum += look.rotation;
                    actualLooks++;
                }

                if (movement != null)
                {
                    bikeRotSum += movement.rotation;
                    actualRotations++;

                    // The first movement after a reset opens a new part at its position and tick,
                    // unless it falls on the final tick.
                    if (actualRotations == 1 && i < report.GetTotalSessionTime() - 1)
                    {
                        startPos = movement.position;
                        endPos = movement.position;
                        startTime = i;
                    }
                    else if (i == report.GetTotalSessionTime() - 1 || Vector3.Distance(movement.position, endPos) < .1f)
                    {
                        // We have reached a point where the player is not moving, end part
                        float meanBikeRot = bikeRotSum / actualRotations;
                        // A part closes on the final tick or when the player moved less than 0.1
                        // since the last recorded end. Example: ticks 0, 1, 2 at x = 0, 1, 1.05
                        // give a part from x 0 at tick 0 to x 1 at tick 2, averaging three bike
                        // rotations. With no look entries in a part, 0 / 0 makes camRot NaN.
                        float meanLookRot = lookRotSum / actualLooks;

                        endTime = i;
                        // Resetting the counters makes the next movement satisfy actualRotations
                        // == 1 and open a new part.
                        lookRotSum = bikeRotSum = actualRotations = actualLooks = 0;
                        TrajectoryPart part = new TrajectoryPart
                        {
                            bikeRot = meanBikeRot,
                            camRot = meanLookRot,
                            endT = endTime,
                            endX = endPos.x,
                            endZ = endPos.z,
                            sessionID = report.sessionID,
                            startT = startTime,
                            startX = startPos.x,
                            startZ = startPos.z
                        };
                        parts.Add(part);
                    }
                    else
                    {
                        // Otherwise the part keeps growing, and its end moves to the latest
                        // position.
                        endPos = movement.position;
                    }
                }
            }

            // The same parts list is reshaped to 4, then 8, 12, 16 and 20 parts. Each pass starts
            // from the previous pass's result, not the raw segmentation. Example: 10 raw parts are
            // merged down to 4, then split back up to 8 from those 4.
            for (int q = 4; q <= 20; q += 4)
            {
                // One file per resolution, e.g. trajectories_8atts.csv, each with its own header
                // when created.
                path = Application.dataPath + "/trajectories_" + q + "atts.csv";
                addHeader = false;
                if (File.Exists(path))
                {
                    f = File.Open(path, FileMode.Append);
                }
                else
                {
                    f = File.Create(path);
                    addHeader = true;
                }
                writer = new StreamWriter(f);
                // Merging: the shortest part (the first one on ties) is folded into its right-hand
                // neighbour, or into the left one when it is the last part, until q remain. The
                // loop only runs with more than q ≥ 4 parts, so a left neighbour exists when
                // needed.
                while (parts.Count > q)
                {
                    // Remove smaller part
                    int smaller = 0;
                    int min = parts[0].GetLength();
                    for (int i = 1; i < parts.Count; i++)
                    {
                        if (min > parts[i].GetLength())
                        {
                            smaller = i;
                            min = parts[i].GetLength();
                        }
                    }

                    // Join with nearby part
                    if (smaller < parts.Count - 1)
                    {
                        // Join with part to the right
                        parts[smaller + 1].CombineWithBefore(parts[smaller]);
                    }
                    else
                    {
                        // Join with part to the left
                        parts[smaller - 1].CombineWithAfter(parts[smaller]);
                    }

                    parts.RemoveAt(smaller);
                }

                // Splitting: the longest part (the first on ties) is replaced by the parts Split
                // returns until at least q remain. An empty parts list, as for a session without
                // player movement, makes parts[0] throw here.
                while (parts.Count < q)
                {
                    // Search bigget segment and split it
                    int bigger = 0;
                    int max = parts[0].GetLength();
                    for (int i = 1; i < parts.Count; i++)
                    {
                        if (max < parts[i].GetLength())
                        {
                            bigger = i;
                            max = parts[i].GetLength();
                        }
                    }

                    // Split in two
                    TrajectoryPart[] newSegs = parts[bigger].Split();
                    // Inserting after the original and then removing it keeps the new pieces at
                    // the original's position.
                    parts.InsertRange(bigger + 1, newSegs);
                    parts.RemoveAt(bigger);
                }

                // The count can exceed q only if Split returned more than two parts. Such a
                // session just prints a warning and writes no row for this resolution.
                if (parts.Count == q)
                {
                    // Write data
                    if (addHeader)
                    {
                        addHeader = false;
                        string firstLine = "SessionID";
                        for (int i = 1; i <= q; i++)
                        {
                            firstLine += ",StartX" + i;
                            firstLine += ",StartZ" + i;
                            firstLine += ",EndX" + i;
                            firstLine += ",EndZ" + i;
                            firstLine += ",StartT" + i;
                            firstLine += ",EndT" + i;
                            firstLine += ",BikeRot" + i;
                            firstLine += ",CamRot" + i;
                        }
                        writer.WriteLine(firstLine);
                    }

                    // Row layout: session ID, then eight values per part in header order.
                    string txt = report.sessionID.ToString();

                    foreach (TrajectoryPart part in parts)
                    {
                        txt += "," + part.startX;
                        txt += "," + part.startZ;
                        txt += "," + part.endX;
                        txt += "," + part.endZ;
                        txt += "," + part.startT;
                        txt += "," + part.endT;
                        txt += "," + part.bikeRot;
                        txt += "," + part.camRot;
                    }

                    writer.WriteLine(txt);
                }
                else
                {
                    print("WARNING: Session " + report.sessionID + " does not have enough parts!!");
                }
                // Closing the writer closes this resolution's file before the next one is opened.
                writer.Close();
                writer.Dispose();
            }

            // The evaluators append to report.evaluations, which the row below reads through
            // GetFinalEval.
            EvaluateA1(report);
            EvaluateA2(report);
            EvaluateB1(report);
            EvaluateB2(report);
            EvaluateB3(report);
            EvaluateC1(report);
            EvaluateC2(report);
            EvaluateC3(report);
            EvaluateD1(report);
            EvaluateD2(report);
            EvaluateF1(report);
            EvaluateF2(report);
            EvaluateG1(report);
            EvaluateH1(report);
            EvaluateJ1(report);
            EvaluateK1K2(report);
            EvaluateE1L1(report);
            EvaluateL2(report);
            EvaluateL3(report);
            EvaluateL4(report);
            EvaluateM1(report);
            EvaluateN1(report);
            EvaluateN2(report);

            // Reopened per session in append mode; SessionEvaluated reads this file's first column
            // on the next run.
            path = Application.dataPath + "/sessions_evaluations.csv";
            addHeader = false;
            if (File.Exists(path))
            {
                f = File.Open(path, FileMode.Append);
            }
            else
            {
                f = File.Create(path);
                addHeader = true;
            }
            writer = new StreamWriter(f);
            // The header doubles as a template: the row starts as this same string, and each
            // column name is replaced by its value. string.Replace is ordinal and hits every
            // occurrence, so call order matters, and no inserted value may contain a name replaced
            // later. For example, a player name containing L1 would itself be rewritten.
            string header = "SessionID,SessionTime,MapID,PlayerID,PlayerName,PlayGroup,SubSample,Gender,Age,SessionLength,TotalDistance,Completed,UnnecessaryStops,DidNotStop,OppositeDirection,CorrectHandSignal,SidewalkDrive,CarAccidents,PedestrianAccidents,BikeAccidents,TramAccidents,RightSignal,LeftSignal,TimeOut,ObjectiveReached,BrakesKey,ForwardKey,RightKey,LeftKey,BackKey,AverageFPS,A1,A2,B1,B2,B3,C1,C2,C3,D1,D2,E1,F1,F2,G1,H1,J1,K1,K2,L1,L2,L3,L4,M1,N1,N2,X000,Z000,X005,Z005,X010,Z010,X015,Z015,X020,Z020,X025,Z025,X030,Z030,X035,Z035,X040,Z040,X045,Z045,X050,Z050,X055,Z055,X060,Z060,X065,Z065,X070,Z070,X075,Z075,X080,Z080,X085,Z085,X090,Z090,X095,Z095,X100,Z100,TimeLookingFront,TimeLookingRight,TimeLookingLeft,TimeLookingBack";
            if (addHeader)
            {
                text = header;
                writer.WriteLine(text);
            }

            // text restarts from the header; the assignment inside the if only served the header
            // line.
            text = header;

            // Extra details arrive as one ';'-separated string. The indices used are 0 name, 1
            // age, 2 average FPS, 3 gender, 4 play group and 5 sub-sample, so fewer than six
            // fields make these lookups throw.
            string extra = DataLogic.GetExtraDetailsForSession(report.sessionID);
            string[] extraDetails = extra.Split(";".ToCharArray());

            // An empty FPS field is written as NULL, the same placeholder used for missing
            // positions below.
            if (string.IsNullOrEmpty(extraDetails[2]))
                extraDetails[2] = "NULL";

            text = text.Replace("SessionID", report.sessionID.ToString());
            text = text.Replace("SessionTime", DataLogic.GetSessionTime(report.sessionID));
            text = text.Replace("MapID", DataLogic.SceneID.ToString());
            text = text.Replace("PlayerID", report.playerID.ToString());
            text = text.Replace("PlayerName", extraDetails[0]);
            text = text.Replace("PlayGroup", extraDetails[4]);
            text = text.Replace("SubSample", extraDetails[5]);
            text = text.Replace("Gender", extraDetails[3]);
            text = text.Replace("Age", extraDetails[1]);
            // SessionLength and the TimeLooking columns report half the tick count with integer
            // division; for example, 37 ticks give 18.
            text = text.Replace("SessionLength", (report.GetTotalSessionTime() / 2).ToString());
            text = text.Replace("TotalDistance", report.GetPlayerTotalDistance().ToString());
            text = text.Replace("Completed", DataLogic.MapCompleted(report.sessionID).ToString());
            // Counts of otherEvents by eventData code; the column name gives the meaning each code
            // is exported under.
            text = text.Replace("UnnecessaryStops", report.GetEventCount("U").ToString());
            text = text.Replace("DidNotStop", report.GetEventCount("D").ToString());
            text = text.Replace("OppositeDirection", report.GetEventCount("T").ToString());
            text = text.Replace("CorrectHandSignal", report.GetEventCount("H").ToString());
            text = text.Replace("SidewalkDrive", report.GetEventCount("W").ToString());
            text = text.Replace("CarAccidents", report.GetEventCount("AC").ToString());
            text = text.Replace("PedestrianAccidents", report.GetEventCount("AP").ToString());
            text = text.Replace("BikeAccidents", report.GetEventCount("AB").ToString());
            text = text.Replace("TramAccidents", report.GetEventCount("AT").ToString());
            text = text.Replace("RightSignal", report.GetEventCount("R").ToString());
            text = text.Replace("LeftSignal", report.GetEventCount("L").ToString());
            text = text.Replace("TimeOut", report.GetEventCount("TO").ToString());
            text = text.Replace("ObjectiveReached", report.GetEventCount("O").ToString());
            text = text.Replace("BrakesKey", report.GetEventCount("KP").ToString());
            text = text.Replace("ForwardKey", report.GetEventCount("KW").ToString());
            text = text.Replace("RightKey", report.GetEventCount("KD").ToString());
            text = text.Replace("LeftKey", report.GetEventCount("KA").ToString());
            text = text.Replace("BackKey", report.GetEventCount("KS").ToString());
            text = text.Replace("AverageFPS", extraDetails[2]);

            // Situation columns hold GetFinalEval's -1, 0 or 1.
            text = text.Replace("A1", GetFinalEval(report, "A1").ToString());
            text = text.Replace("A2", GetFinalEval(report, "A2").ToString());
            text = text.Replace("B1", GetFinalEval(report, "B1").ToString());
            text = text.Replace("B2", GetFinalEval(report, "B2").ToString());
            text = text.Replace("B3", GetFinalEval(report, "B3").ToString());
            text = text.Replace("C1", GetFinalEval(report, "C1").ToString());
            text = text.Replace("C2", GetFinalEval(report, "C2").ToString());
            text = text.Replace("C3", GetFinalEval(report, "C3").ToString());
            text = text.Replace("D1", GetFinalEval(report, "D1").ToString());
            text = text.Replace("D2", GetFinalEval(report, "D2").ToString());
            text = text.Replace("E1", GetFinalEval(report, "E1").ToString());
            text = text.Replace("F1", GetFinalEval(report, "F1").ToString());
            text = text.Replace("F2", GetFinalEval(report, "F2").ToString());
            text = text.Replace("G1", GetFinalEval(report, "G1").ToString());
            text = text.Replace("H1", GetFinalEval(report, "H1").ToString());
            text = text.Replace("J1", GetFinalEval(report, "J1").ToString());
            text = text.Replace("K1", GetFinalEval(report, "K1").ToString());
            text = text.Replace("K2", GetFinalEval(report, "K2").ToString());
            text = text.Replace("L1", GetFinalEval(report, "L1").ToString());
            text = text.Replace("L2", GetFinalEval(report, "L2").ToString());
            text = text.Replace("L3", GetFinalEval(report, "L3").ToString());
            text = text.Replace("L4", GetFinalEval(report, "L4").ToString());
            text = text.Replace("M1", GetFinalEval(report, "M1").ToString());
            text = text.Replace("N1", GetFinalEval(report, "N1").ToString());
            text = text.Replace("N2", GetFinalEval(report, "N2").ToString());

            float sessionLen = report.GetTotalSessionTime();
            // Samples the player position at 0 %, 5 %, … 100 % of the session, with t = length * x
            // / 100 rounded by Mathf.RoundToInt, which rounds halves to the even integer. Example:
            // a 37-tick session at x = 15 gives 5.55, so tick 6 fills X015 and Z015.
            for (int x = 0; x <= 100; x += 5)
            {
                float t = sessionLen * x * .01f;
                int tInt = Mathf.RoundToInt(t);
                BasicEventEntry mov = report.GetPlayerMovementAtTime(tInt);
                // Builds the three-digit token suffix: 000 and 005, then 010 to 095, then 100 for
                // the last sample.
                string fix = "100";
                if (x == 0 || x == 5)
                {
                    fix = "00" + x;
                }
                else if (x > 5 && x <= 95)
                {
                    fix = "0" + x;
                }
                // At 100 % the tick equals the session length, which may lie past the last
                // movement; such samples are written as NULL.
                if (mov != null)
                {
                    float posX = mov.position.x;
                    float posZ = mov.position.z;
                    text = text.Replace("X" + fix, posX.ToString());
                    text = text.Replace("Z" + fix, posZ.ToString());
                }
                else
                {
                    print("No movement found at " + tInt + " --  length is " + (int)sessionLen);
                    text = text.Replace("X" + fix, "NULL");
                    text = text.Replace("Z" + fix, "NULL");
                }
            }

            int timeLookingFront = 0;
            int timeLookingBack = 0;
            int timeLookingRight = 0;
            int timeLookingLeft = 0;

            // Look direction is classified only at ticks that have both a movement and a look
            // entry; i runs up to and including the session length.
            for (int i = 0; i <= report.GetTotalSessionTime(); i++)
            {
                BasicEventEntry mov = report.GetPlayerMovementAtTime(i);
                if (mov == null)
                    continue;

                BasicEventEntry look = report.GetPlayerLookAt(i);
                if (look == null)
                    continue;

                float rot1 = mov.rotation;
                float rot2 = look.rotation;

                // Shifting both angles by 180 - rot1 leaves their difference unchanged, so dif is
                // just look rotation minus movement rotation, without wrapping. Example: movement
                // 350 and look 10 give -340, counted as back; movement 90 and look 200 give 110,
                // counted as right.
                float rot = 180 - rot1;
                rot1 += rot;
                rot2 += rot;

                float dif = rot2 - rot1;

                // Bands: below 90 degrees is front and above 135 is back; in between, positive
                // differences count as right and negative ones as left.
                if (Mathf.Abs(dif) < 90f)
                    timeLookingFront++;
                else if (Mathf.Abs(dif) > 135)
                    timeLookingBack++;
                else if (dif > 0)
                    timeLookingRight++;
                else
                    timeLookingLeft++;
            }

            text = text.Replace("TimeLookingFront", (timeLookingFront / 2).ToString());
            text = text.Replace("TimeLookingRight", (timeLookingRight / 2).ToString());
            text = text.Replace("TimeLookingLeft", (timeLookingLeft / 2).ToString());
            text = text.Replace("TimeLookingBack", (timeLookingBack / 2).ToString());

            writer.WriteLine(text);
            writer.Flush();
            writer.Close();
            f.Close();
        }

    }

    /// <summary>
    /// Reduces all evaluations of one name to a single verdict. Each point adds 1 when y is
    /// non-zero and subtracts 1 when y is 0. A positive sum returns 1, a negative one -1, and a tie
    /// or an absent name 0. Example: points with y 1, 1, 0 sum to 1 and return 1.
    /// </summary>
    private int GetFinalEval(SessionReport report, string situation)
    {
        int sum = 0;
        bool found = false;

        foreach (SituationEvaluaton evaluation in report.evaluations)
        {
            if (situation.Equals(evaluation.situationName))
            {
                found = true;
                foreach (Vector2 point in evaluation.evaluations)
                {
                    if (point.y == 0)
                        sum--;
                    else
                        sum++;
                }
            }
        }

        if (!found)
        {
            print("Situation " + situation + " not found");
            return 0;
        }

        if (sum > 0)
        {
            print("Situation " + situation + " success");
            return 1;
        }
        else if (sum < 0)
        {
            print("Situation " + situation + " fail");
            return -1;
        }
        else
        {
            print("Situation " + situation + " not idea what happened");
            return 0;
        }
    }

    /// <summary>
    /// Builds a success/count string for one name. Only points whose x lies more than 7 from the
    /// previous point's x are counted, and that previous x starts at 0 for each evaluation.
    /// Example: x = 3, 12, 15, 30 with y = 1, 0, 1, 1 skips 3 and 15, counts 12 as a failure and 30
    /// as a success, giving 1/2. An absent name gives 0/0.
    /// </summary>
    private string GetFinalScore(SessionReport report, string situation)
    {
        int sum = 0;
        int success = 0;
        int count = 0;
        bool found = false;
        List<string> stringSits = new List<string>();

        foreach (SituationEvaluaton evaluation in report.evaluations)
        {
            if (situation.Equals(evaluation.situationName))
            {
                found = true;
                float time = 0;
                foreach (Vector2 point in evaluation.evaluations)
                {
                    if (Mathf.Abs(point.x - time) > 7f)
                    {
                        if (point.y == 0)
                            sum--;
                        else
                        {
                            sum++;
                            success++;
                        }
                        count++;
                    }
                    // time follows every point, counted or not, so spacing is always measured to
                    // the immediately preceding point.
                    time = point.x;
                }
            }
        }

        if (!found)
        {
            print("Situation " + situation + " 0/0");
            return "0/0";
        }
        else
        {
            print("Situation " + situation + " " + success + "/" + count);
            return success + "/" + count;
        }
    }

    /// <summary>
    /// Checks whether sessions_evaluations.csv already has a row for the session by parsing the
    /// first comma-separated field of each line after the header. A missing file counts as no row;
    /// a first field that is not an integer makes int.Parse throw.
    /// </summary>
    private bool SessionEvaluated(int sessionID)
    {
        string path = Application.dataPath + "/sessions_evaluations.csv";

        if (!File.Exists(path))
            return false;

        StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read));
        // This first ReadLine consumes the header line.
        string line = reader.ReadLine();
        while ((line = reader.ReadLine()) != null)
        {
            int sID = int.Parse(line.Split(",".ToCharArray())[0]);
            if (sID == sessionID)
            {
                reader.Close();
                return true;
            }
        }

        reader.Close();
        return false;
    }

    /// <summary>
    /// For every A1 situation, times the player on its player paths and every non-player actor on
    /// its relevant paths. Each player pass is then judged against car passes that started close to
    /// it. A pass fails when the player entered at or before the car's midpoint between entering
    /// and leaving; passes with no nearby car add no point. Exact duplicate points are dropped
    /// before the evaluation is stored.
    /// </summary>
    private void EvaluateA1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("A1"))
                continue;

            // Get player entrances to the crossroad
            List<int> playerEntrances = new List<int>();
            List<int> carEntrances = new List<int>();

            // Check the teleports
            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            // Each Vector4 is one pass: x the estimated approach tick (or -1), y the tick the
            // first path edge was entered, z the tick the exit edge was reached, w the first path
            // edge.
            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            // Actor P is skipped here because the player is timed separately above; every other
            // name is matched on every relevant path.
            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            // The first car start that matches is kept for the whole situation. Later car passes
            // starting 1 to 3 ticks after it also count as nearby, even if their start does not
            // match the player's.
            int previousCarTime = -1;
            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.x;
                int pEnter = (int)playerData.y;
                int pStop = (int)playerData.z;

                bool is_nearby = false;
                bool is_right_turn = true; //similar, just assume it's a TRUE until we see it is not.

                foreach (Vector4 carData in carLimits)
                {
                    int cStart = (int)carData.x;
                    int cEnter = (int)carData.y;
                    int cStop = (int)carData.z;

                    // Otherwise nearby means both approach ticks are known and differ by at most
                    // 4. Example: player approach 30 and car approach 33 match, 35 does not.
                    if ((((previousCarTime >= 0 && previousCarTime < cStart) && (cStart - previousCarTime) < 4) || (pStart != -1 && cStart != -1 && Mathf.Abs(pStart - cStart) <= 4)))
                    {

                        if (previousCarTime == -1)
                        {
                            previousCarTime = cStart;
                        }

                        is_nearby = true;
                        Debug.Log(report.sessionID + ": Situation A1 happened");

                        // Check if player has stopped before intersection 

                        int halfCarTime = cEnter + ((cStop - cEnter) / 2);

                        // halfCarTime is the car's entry tick plus half its time on the path,
                        // rounded down. Example: a car in at 20 and out at 27 gives 23, so a
                        // player entering at 22 fails and adds (22, 0) at once.
                        if (pEnter <= halfCarTime)//Check if player passed the intersection when the car was half way 
                        {

                            is_right_turn = false;
                            Vector2 p = new Vector2(pEnter, 0f);
                            points.Add(p);
                        }
                    }
                }

                // A nearby pass adds (pEnter, 1) or (pEnter, 0) after all cars have been checked.
                // A failure thus adds (pEnter, 0) twice, and the de-duplication below keeps one.
                if (is_nearby)
                {
                    float k = 1;
                    if (!is_right_turn)
                    {
                        k = 0;
                        Debug.Log(report.sessionID + ": Situation A1 fail");
                    }
                    else
                    {
                        Debug.Log(report.sessionID + ": Situation A1 success");
                    }

                    Vector2 p = new Vector2(pEnter, k);
                    points.Add(p);
                }

            }
        }

        // List.Contains compares Vector2 values component by component, so only exact repeats are
        // dropped.
        if (points.Count > 0)
        {
            List<Vector2> correctPoints = new List<Vector2>();

            foreach (Vector2 point in points)
            {
                if (!correctPoints.Contains(point))
                    correctPoints.Add(point);
            }

            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "A1",
                evaluations = correctPoints
            });
        }

    }

    /// <summary>
    /// For every A2 situation, pairs each player pass with car passes whose approach tick is within
    /// 4 of the player's. A pass fails on any U or MM event between the pair's earliest approach
    /// and latest exit, or within 3 units of the player's crossing node at any time. Each nearby
    /// pass adds (entry tick, 0 or 1), and exact duplicates are removed.
    /// </summary>
    private void EvaluateA2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        int found = 0;

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("A2"))
                continue;
            found++;
            // Get player entrances to the crossroad
            List<int> playerEntrances = new List<int>();
            List<int> carEntrances = new List<int>();

            // Check the teleports

            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (!name.Equals("P"))
                {
                    foreach (SituationPathEntry path in s.relevantPaths)
                    {
                        carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                    }
                }
            }

            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.x;
                int pEnter = (int)playerData.y;
                int pStop = (int)playerData.z;
                // The first incoming edge of the first path edge's start node ends at the player's
                // crossing node, so the closeness test below is measured against that node.
                int startEdge = graph.GetIncomingEdges(graph.GetStartNode((int)playerData.w))[0];

                bool is_nearby = false;
                bool is_left = true;

                foreach (Vector4 carData in carLimits)
                {
                    int cStart = (int)carData.x;
                    int cEnter = (int)carData.y;
                    int cStop = (int)carData.z;

                    if (pStart != -1 && cStart != -1 && Mathf.Abs(pStart - cStart) <= 4)
                    {
                        is_nearby = true;

                        // The window spans from the earlier of the two approach ticks to the later
                        // of the two exit ticks.
                        int min = Mathf.Min(pStart, cStart);
                        int max = Mathf.Max(pStop, cStop);

                        foreach (BasicEventEntry eventEntry in report.otherEvents)
                        {
                            if (eventEntry.eventData.Equals("U") || eventEntry.eventData.Equals("MM"))
                            {
                                // isClose ignores time, so a U or MM event near that node at any
                                // moment of the session fails every nearby pass.
                                bool isInside = eventEntry.time >= min && eventEntry.time <= max;
                                bool isClose = Vector3.Distance(eventEntry.position, graph.GetGoalNodePosition(startEdge)) < 3;
                                if (isInside || isClose)
                                    is_left = false;
                            }
                        }


                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_left)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pEnter, k);
                    points.Add(p);

                }
            }
        }

        if (points.Count > 0)
        {
            List<Vector2> correctPoints = new List<Vector2>();

            foreach (Vector2 point in points)
            {
                if (!correctPoints.Contains(point))
                    correctPoints.Add(point);
            }

            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "A2",
                evaluations = correctPoints
            });
        }
    }

    /// <summary>
    /// For each B1 situation, walks the player's look events on the edge entering the crossing
    /// node. Within 9 units of the node, looks far off the edge's heading count toward minRight
    /// (heading minus look ≥ 35) or minLeft (≤ -30). Both counts give a success point, while
    /// reaching a path edge first gives a failure point.
    /// </summary>
    private void EvaluateB1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();
        // Approach edges already judged, shared by all B1 situations of this report so none is
        // judged twice.
        List<int> places = new List<int>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("B1"))
                continue;

            // finished skips the remaining paths of this situation once a point has been produced.
            bool finished = false;

            // Check the teleports
            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (finished)
                    break;

                // The first incoming edge of the crossing node stands for the player's approach;
                // index 0 needs the node to have one.
                int playerStartEdge = graph.GetIncomingEdges(path.nodeID)[0];
                // An approach already judged ends this situation's path loop, not just this path.
                if (places.Contains(playerStartEdge))
                    break;

                Vector3 startPos = graph.GetNodePosition(path.nodeID);
                Vector3 playerVector = graph.GetEdgeVector(playerStartEdge);

                // Heading as an angle from world forward (+z). Vector3.Angle is unsigned, so an
                // edge pointing -x (Cross(forward, v).y = -1) is moved from 90 to 270. Other
                // angles stay as computed, so a -z heading stays 180.
                float playerAngle = Vector3.Angle(Vector3.forward, playerVector);
                Vector3 cross;
                if (playerAngle == 90)
                {
                    cross = Vector3.Cross(Vector3.forward, playerVector);
                    if (cross.y < 0f)
                    {
                        playerAngle = 270f;
                    }
                }

                int minLeft = 0, minRight = 0;
                bool hasStarted = false;

                foreach (BasicEventEntry eventEntry in report.playerLooks)
                {
                    int t = eventEntry.time;
                    // Reading .rotation needs a movement entry at every look tick; a missing one
                    // throws.
                    float playerRot = report.GetPlayerMovementAtTime(t).rotation;

                    // The zone is a look position on the approach edge within 9 units of the
                    // crossing node.
                    if (IsPositionOnEdge(eventEntry.position, playerStartEdge))
                    {

                        // Run to the left
                        if (Vector3.Distance(eventEntry.position, startPos) <= 9f)
                        {

                            hasStarted = true;
                            if (!places.Contains(playerStartEdge))
                                places.Add(playerStartEdge);

                            // Example with heading 90: look 50 gives 40, counted for minRight;
                            // look 130 gives -40, counted for minLeft; look 100 gives -10, counted
                            // for neither.
                            if (playerAngle - eventEntry.rotation >= 35)
                                minRight++;
                            else if (playerAngle - eventEntry.rotation <= -30)
                                minLeft++;

                        }
                    }
                    else if (hasStarted)
                    {
                        // Exiting the zone, look for left turn
                        foreach (int edgeID in path.pathEdges)
                        {
                            // After the zone was entered, the first look found on any player path
                            // edge adds a failure at that tick. The look loop keeps running
                            // afterwards, so later looks can still add points.
                            if (IsPositionOnEdge(eventEntry.position, edgeID))
                            {
                                Vector2 p = new Vector2(eventEntry.time, 0f);
                                finished = true;
                                points.Add(p);
                                break;
                            }
                        }
                    }

                    // Checked after every look, so reaching both counts ends this path at that
                    // tick with (tick, 1).
                    if (minLeft > 0 && minRight > 0)
                    {
                        Vector2 p = new Vector2(eventEntry.time, 1f);
                        finished = true;
                        points.Add(p);
                        break;
                    }
                }

            }
        }

        if (points.Count > 0)
        {
            List<Vector2> correctPoints = new List<Vector2>();

            foreach (Vector2 point in points)
            {
                if (!correctPoints.Contains(point))
                    correctPoints.Add(point);
            }

            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "B1",
                evaluations = correctPoints
            });
        }
    }

    /// <summary>
    /// Same walk as EvaluateB1, but a single look counted toward minLeft is enough for success.
    /// </summary>
    private void EvaluateB2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();
        List<int> places = new List<int>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("B2"))
                continue;

            bool finished = false;

            // Check the teleports
            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (finished)
                    break;

                int playerStartEdge = graph.GetIncomingEdges(path.nodeID)[0];
                if (places.Contains(playerStartEdge))
                    break;

                Vector3 startPos = graph.GetNodePosition(path.nodeID);
                Vector3 playerVector = graph.GetEdgeVector(playerStartEdge);

                float playerAngle = Vector3.Angle(Vector3.forward, playerVector);
                Vector3 cross;
                if (playerAngle == 90)
                {
                    cross = Vector3.Cross(Vector3.forward, playerVector);
                    if (cross.y < 0f)
                    {
                        playerAngle = 270f;
                    }
                }

                int minLeft = 0, minRight = 0;
                bool hasStarted = false;

                foreach (BasicEventEntry eventEntry in report.playerLooks)
                {
                    int t = eventEntry.time;
                    float playerRot = report.GetPlayerMovementAtTime(t).rotation;

                    if (IsPositionOnEdge(eventEntry.position, playerStartEdge))
                    {
                        // Run to the left
                        if (Vector3.Distance(eventEntry.position, startPos) <= 9f)
                        {

                            hasStarted = true;
                            if (!places.Contains(playerStartEdge))
                                places.Add(playerStartEdge);

                            // Both thresholds are 35 here, where EvaluateB1 uses -30 for minLeft.
                            if (playerAngle - eventEntry.rotation >= 35)
                                minRight++;
                            else if (playerAngle - eventEntry.rotation <= -35)
                                minLeft++;

                        }
                    }
                    else if (hasStarted)
                    {
                        // Exiting the zone, look for left turn
                        foreach (int edgeID in path.pathEdges)
                        {
                            if (IsPositionOnEdge(eventEntry.position, edgeID))
                            {
                                Vector2 p = new Vector2(eventEntry.time, 0f);
                                finished = true;
                                points.Add(p);
                                break;
                            }
                        }
                    }

                    if (minLeft > 0)
                    {
                        Vector2 p = new Vector2(eventEntry.time, 1f);
                        finished = true;
                        points.Add(p);
                        break;
                    }

                }

            }
        }

        if (points.Count > 0)
        {
            List<Vector2> correctPoints = new List<Vector2>();

            foreach (Vector2 point in points)
            {
                if (!correctPoints.Contains(point))
                    correctPoints.Add(point);
            }

            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "B2",
                evaluations = correctPoints
            });
        }
    }

    /// <summary>
    /// Same walk as EvaluateB2, but success needs one look counted toward minRight (heading minus
    /// look at least 35).
    /// </summary>
    private void EvaluateB3(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();
        List<int> places = new List<int>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("B3"))
                continue;

            bool finished = false;

            // Check the teleports
            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (finished)
                    break;

                int playerStartEdge = graph.GetIncomingEdges(path.nodeID)[0];
                if (places.Contains(playerStartEdge))
                    break;

                Vector3 startPos = graph.GetNodePosition(path.nodeID);
                Vector3 playerVector = graph.GetEdgeVector(playerStartEdge);

                float playerAngle = Vector3.Angle(Vector3.forward, playerVector);
                Vector3 cross;
                if (playerAngle == 90)
                {
                    cross = Vector3.Cross(Vector3.forward, playerVector);
                    if (cross.y < 0f)
                    {
                        playerAngle = 270f;
                    }
                }

                int minLeft = 0, minRight = 0;
                bool hasStarted = false;

                foreach (BasicEventEntry eventEntry in report.playerLooks)
                {
                    int t = eventEntry.time;
                    float playerRot = report.GetPlayerMovementAtTime(t).rotation;

                    if (IsPositionOnEdge(eventEntry.position, playerStartEdge))
                    {
                        // Run to the left
                        if (Vector3.Distance(eventEntry.position, startPos) <= 9f)
                        {

                            hasStarted = true;
                            if (!places.Contains(playerStartEdge))
                                places.Add(playerStartEdge);

                            if (playerAngle - eventEntry.rotation >= 35)
                                minRight++;
                            else if (playerAngle - eventEntry.rotation <= -35)
                                minLeft++;

                        }
                    }
                    else if (hasStarted)
                    {
                        // Exiting the zone, look for left turn
                        foreach (int edgeID in path.pathEdges)
                        {
                            if (IsPositionOnEdge(eventEntry.position, edgeID))
                            {
                                Vector2 p = new Vector2(eventEntry.time, 0f);
                                finished = true;
                                points.Add(p);
                                break;
                            }
                        }
                    }

                    if (minRight > 0)
                    {
                        Vector2 p = new Vector2(eventEntry.time, 1f);
                        finished = true;
                        points.Add(p);
                        break;
                    }

                }

            }
        }

        if (points.Count > 0)
        {
            List<Vector2> correctPoints = new List<Vector2>();

            foreach (Vector2 point in points)
            {
                if (!correctPoints.Contains(point))
                    correctPoints.Add(point);
            }

            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "B3",
                evaluations = correctPoints
            });
        }
    }

    /// <summary>
    /// For each C1 situation, pairs player passes with car passes whose approach ticks are within 4
    /// of each other. A pass fails when the player entered strictly before the car's midpoint on
    /// its path. Each nearby pass adds (entry tick, 0 or 1); unlike A1 and A2, duplicate points are
    /// kept.
    /// </summary>
    private void EvaluateC1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("C1"))
                continue;

            // Check the teleports

            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> seenCarLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    seenCarLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            // Now we have all the car journeys in the right order
            foreach (Vector4 playerData in playerLimits)
            {
                int pEnter = (int)playerData.y;
                int pStart = (int)playerData.x;

                bool is_nearby = false;
                bool is_right_turn = true;

                foreach (Vector4 seenCarData in seenCarLimits)
                {
                    int carLimits_Enter = (int)seenCarData.y;
                    int carLimits_Stop = (int)seenCarData.z;
                    int carLimits_Start = (int)seenCarData.x;

                    if (pStart != -1 && carLimits_Start != -1 && Mathf.Abs(pStart - carLimits_Start) <= 4)
                    {
                        is_nearby = true;
                        // Midpoint example: a car in at 10 and out at 15 gives 10 + 5 / 2 = 12.
                        // Entering at 11 fails and entering at 12 passes, whereas A1's <= would
                        // fail 12 too.
                        int halfSeenCarTime = carLimits_Enter + ((carLimits_Stop - carLimits_Enter) / 2);

                        if (pEnter < halfSeenCarTime) //It means that the player passed through the intersection when the car was approaching..
                        {
                            is_right_turn = false;
                        }
                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_right_turn)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pEnter, k);
                    points.Add(p);
                }

            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "C1",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each C2 situation, takes the first player pass and checks whether the player paused
    /// before entering. Success needs some tick from the approach tick to the entry tick after
    /// which displacement over the next 4 ticks is below 1. The point sits at the entry tick.
    /// </summary>
    private void EvaluateC2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("C2"))
                continue;

            // Get player entrances to the crossroad
            List<int> playerEntrances = new List<int>();
            List<int> carEntrances = new List<int>();

            // Check the teleports
            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            foreach (Vector4 playerData in playerLimits)
            {
                int exitTime = (int)playerData.y;
                int eTime = (int)playerData.x;
                float ended = 0;

                // An approach tick of -1 starts the scan at -1. A displacement result of -1 is
                // treated as no information, not as a stop.
                for (int i = eTime; i <= exitTime; i++)
                {
                    float displacement = report.GetPlayerDisplacementBetween(i, i + 4);

                    if (displacement != -1 && displacement < 1.0f)
                    {
                        // The player has stopped before the end of the situation, therefore it took sufficient time to make the decision in a safe way
                        ended = 1f;
                        break;
                    }
                }


                Vector2 p = new Vector2(exitTime, ended);
                points.Add(p);
                // The break ends the pass loop after one point, so each C2 situation adds at most
                // one point even if the player crossed several times.
                break;

            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "C2",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each C3 situation, pairs player passes with car passes whose approach ticks are within
    /// 4. A pass fails when the player moved more than 1 unit while that car was between entering
    /// and leaving its path. Points sit at the player's entry tick.
    /// </summary>
    private void EvaluateC3(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("C3"))
                continue;

            // Get player entrances to the crossroad
            List<int> playerEntrances = new List<int>();
            List<int> carEntrances = new List<int>();

            // Check the teleports
            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.y;
                int pEnter = (int)playerData.x;

                bool is_nearby = false;
                bool is_left_turn = true;

                foreach (Vector4 carData in carLimits) // Now we have all the car journeys in the right order 
                {
                    // The car's entry and exit ticks (y and z) bound the displacement window,
                    // while its approach tick (x) is only used for matching.
                    float cStart = carData.y;
                    float cStop = carData.z;
                    int cEnter = (int)carData.x;

                    if (cEnter != -1 && pEnter != -1 && Mathf.Abs(cEnter - pEnter) <= 4)
                    {
                        is_nearby = true;

                        if (report.GetPlayerDisplacementBetween((int)cStart, (int)cStop) > 1f)
                        {
                            is_left_turn = false;
                        }
                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_left_turn)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pStart, k);
                    points.Add(p);

                }
            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "C3",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each D1 situation, times the player on each player path, dropping edges from the front
    /// until a pass is found. A pass fails when its approach tick is unknown or the player stood
    /// within 6 units of the reference node at that tick. Points sit at the approach tick, or at
    /// the entry tick when no approach was found.
    /// </summary>
    private void EvaluateD1(SessionReport report)
    {
        int totaltime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData situation in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!situation.situationName.Equals("D1"))
                continue;

            // Check the teleports
            List<Vector4> playerLimits = new List<Vector4>();
            // The reference point is the goal node of the first edge of the first player path.
            Vector3 nodePos = graph.GetGoalNodePosition(situation.playersPaths[0].pathEdges[0]);
            foreach (SituationPathEntry path in situation.playersPaths)
            {
                List<int> subset = new List<int>();
                subset.AddRange(path.pathEdges);
                List<Vector4> subsetLimits;
                // Tries ever shorter tails of the path, stopping at the first try that yields
                // passes. Example: for [7, 8, 9] it tries [7, 8, 9], then [8, 9], then [9].
                do
                {
                    subsetLimits = GetEntranceAndExitTimes(subset, report.playerMovements, "P", report);
                    subset.RemoveAt(0);
                } while (subsetLimits.Count == 0 && subset.Count > 0);
                playerLimits.AddRange(subsetLimits);
            }

            // Check if user ended before the incoming lane
            foreach (Vector4 p in playerLimits)
            {
                int pe = (int)p.y;
                int s = (int)p.x;
                float ended = 1f;

                // Without an approach tick, the pass fails outright and is placed at the entry
                // tick.
                if (s == -1)
                {
                    ended = 0f;
                    s = pe;
                }
                else
                {
                    // The movement at the approach tick must exist, since its position is read
                    // directly.
                    Vector3 pos = report.GetPlayerMovementAtTime(s).position;
                    if (Vector3.Distance(pos, nodePos) < 6f)
                    {
                        ended = 0f;
                    }
                }

                Vector2 point = new Vector2
                {
                    x = s,
                    y = ended
                };

                points.Add(point);
            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "D1",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each D2 situation, finds the first tick i where the player moved under 1 unit over ticks
    /// i to i+2 and is within 6 units of the stop-line node at tick i+2. Stopping within 3 units
    /// passes and between 3 and 6 fails, giving at most one point per situation.
    /// </summary>
    private void EvaluateD2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("D2"))
                continue;

            Vector3 nodePos = graph.GetNodePosition(s.playersPaths[0].nodeID);

            // Check if user stops 2 seconds before the obstacle or before exiting  
            for (int i = 1; i <= totalTime - 4; i++)
            {
                float displacement = report.GetPlayerDisplacementBetween(i, i + 2);

                // A displacement of -1 is also below 1.0, so unmeasurable ticks go on to the
                // position check, and the null check then skips those without a movement.
                if (displacement < 1.0f)
                {
                    BasicEventEntry bec = report.GetPlayerMovementAtTime(i + 2);
                    if (bec == null)
                        continue;

                    Vector3 pos = bec.position;

                    float dist = Vector3.Distance(pos, nodePos);
                    if (dist < 6f)
                    {
                        float k = 1;
                        // Example: a stop 2.5 units from the node gives (i + 2, 1), 4 units gives
                        // (i + 2, 0), and 7 units keeps scanning.
                        if (dist > 3)
                        {
                            k = 0;
                        }

                        Vector2 p = new Vector2(i + 2, k);
                        points.Add(p);
                        break;
                    }
                }
            }

        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "D2",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// Not tied to extracted situations. Counts player movement entries on any edge that allows
    /// pedestrians. With at least 40, one point is added: a failure at the first AP event (exported
    /// as PedestrianAccidents), or else a success at the first such tick.
    /// </summary>
    private void EvaluateF1(SessionReport report)
    {
        List<Vector2> points = new List<Vector2>();

        int totalTime = report.GetTotalSessionTime();
        int timeOnSidewalk = 0;
        int firstTime = -1;

        List<int> sidewalkEdges = new List<int>();

        // The pedestrian edge list is rebuilt from the whole graph on every call.
        for (int i = 0; i < graph.GetEdgeCount(); i++)
        {
            if (graph.AllowsVehicleType(i, VehicleType.Pedestrians))
                sidewalkEdges.Add(i);
        }

        // Counts entries, not distinct ticks, so the threshold of 40 is in movement events.
        foreach (BasicEventEntry eventEntry in report.playerMovements)
        {
            if (IsPositionOnOneOf(eventEntry.position, sidewalkEdges))
            {
                timeOnSidewalk++;

                if (firstTime == -1)
                    firstTime = eventEntry.time;
            }
        }

        if (timeOnSidewalk >= 40)
        {
            float ended = 1f;
            int collisionTime = -1;

            // The first AP event anywhere in the session decides, wherever it happened.
            foreach (BasicEventEntry be in report.otherEvents)
            {
                if (be.eventData.Equals("AP"))
                {
                    ended = 0f;
                    collisionTime = be.time;
                    break;
                }
            }

            Vector2 p = new Vector2
            {
                x = ended == 1 ? firstTime : collisionTime,
                y = ended
            };

            points.Add(p);
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "F1",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each F2 player path, uses the first player pass only. Every D, SS or AP event from two
    /// ticks before the approach tick through the exit tick adds a failure point; with none, the
    /// pass succeeds. Points sit at the entry tick.
    /// </summary>
    private void EvaluateF2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("F2"))
                continue;

            // Check the teleports
            foreach (SituationPathEntry path in s.playersPaths)
            {
                List<Vector4> playerLimits = GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report);
                if (playerLimits.Count > 0)
                {
                    // The window starts two ticks before the approach tick, so an unknown approach
                    // (-1) starts it at -3.
                    int sTime = (int)playerLimits[0].x - 2;
                    int eTime = (int)playerLimits[0].y;
                    int cTime = (int)playerLimits[0].z;
                    bool fail = false;

                    // Each tick rescans the whole otherEvents list and requires exact tick
                    // equality.
                    for (int i = sTime; i <= cTime; i++)
                    {
                        foreach (BasicEventEntry eventEntry in report.otherEvents)
                        {
                            if (eventEntry.time == i && (eventEntry.eventData.Equals("D") || eventEntry.eventData.Equals("SS") || eventEntry.eventData.Equals("AP")))
                            {
                                Vector2 p = new Vector2(eTime, 0f);
                                points.Add(p);
                                fail = true;
                            }
                        }
                    }

                    if (!fail)
                    {
                        Vector2 p = new Vector2(eTime, 1f);
                        points.Add(p);
                    }
                }
            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "F2",
                evaluations = points
            });
        }
    }

    /// <summary>
    /// For each G1 path, watches the player's looks during the first pass, from approach to exit
    /// tick. Looks are gathered while the movement rotation is within 30 degrees of the heading and
    /// the player is on an exit edge or within 3 units of the node on the approach. A look 30 to 90
    /// degrees past the heading counts as a turn. The first look breaking either condition closes
    /// the window with (first tick, 1 if any turn else 0).
    /// </summary>
    private void EvaluateG1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        int count = 0;
        int c = 0;
        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("G1"))
                continue;

            count++;
            bool finished = false;
            // Check the teleports
            foreach (SituationPathEntry situationPath in s.playersPaths)
            {
                if (finished)
                    break;

                c++;
                // The approach edge is the first incoming edge of the path's node.
                int edgeIndex = graph.GetIncomingEdges(situationPath.nodeID)[0];
                Vector3 nodePos = graph.GetNodePosition(situationPath.nodeID);
                List<int> outgoing = graph.GetOutgoingEdges(situationPath.nodeID);

                List<Vector4> limits = GetEntranceAndExitTimes(situationPath.pathEdges, report.playerMovements, "P", report);
                // A path without a pass ends this situation's loop, skipping its remaining paths.
                if (limits.Count == 0)
                    break;

                Vector4 playerLimits = limits[0];
                Vector3 playerVector = graph.GetEdgeVector(edgeIndex);

                // Find possible turning angles
                float playerAngle = Vector3.Angle(Vector3.forward, playerVector);
                // Signed heading in 0 to 360: the unsigned angle from +z is negated when the edge
                // points toward -x, then wrapped. Example: an edge pointing -x gives 90, which
                // becomes -90 and then 270.
                if (Vector3.Cross(Vector3.forward, playerVector).y < 0)
                    playerAngle *= -1;

                if (playerAngle < 0f)
                    playerAngle = 360f + playerAngle;

                int turnTimes = 0;
                int firstTime = -1;
                foreach (BasicEventEntry view in report.playerLooks)
                {

                    if (finished)
                        break;

                    if (playerLimits.x != -1 && view.time >= playerLimits.x && view.time <= playerLimits.z)
                    {
                        float rot = report.GetPlayerMovementAtTime(view.time).rotation;

                        bool checkTurning = false;

                        // Only the four axis headings are handled. Any other heading never sets
                        // checkTurning, so its looks add no point.
                        if (playerAngle == 0f)
                        {
                            checkTurning = rot < 30f || rot > 330f;
                        }
                        else if (playerAngle == 90f)
                        {
                            checkTurning = rot > 60 && rot < 120;
                        }
                        else if (playerAngle == 180f)
                        {
                            checkTurning = rot > 150 && rot < 210;
                        }
                        else if (playerAngle == 270f)
                        {
                            checkTurning = rot > 240 && rot < 300;
                        }

                        if (checkTurning)
                        {
                            // Player is looking around
                            if ((Vector3.Distance(nodePos, view.position) <= 3 && IsPositionOnEdge(view.position, edgeIndex)) || IsPositionOnOneOf(view.position, outgoing))
                            {
                                if (playerAngle == 90f)
                                {
                                    if (Vector3.Cross(Vector3.forward, playerVector).y < 0f)
                                    {
                                        playerAngle = 270f;
                                    }
                                }

                                if (firstTime == -1)
                                    firstTime = view.time;

                                // Turn bands lie 30 to 90 degrees above the heading value, e.g.
                                // 120 to 180 for heading 90 and 300 to 360 for heading 270.
                                if (playerAngle == 0 && view.rotation > 30 && view.rotation < 90)
                                {
                                    turnTimes++;
                                }
                                else if (playerAngle == 90 && view.rotation > 120 && view.rotation < 180)
                                {
                                    turnTimes++;
                                }
                                else if (playerAngle == 180 && view.rotation > 210 && view.rotation < 270)
                                {
                                    turnTimes++;
                                }
                                else if (playerAngle == 270 && view.rotation > 300 && view.rotation < 360f)
                                {
                                    turnTimes++;
                                }
                                // continue keeps the window open; only a look failing the
                                // conditions reaches the scoring below.
                                continue;
                            }
                        }

                        // A closing look before any gathered look just resets the counters. If the
                        // looks run out while the window is still open, nothing is added.
                        if (firstTime != -1)
                        {
                            Vector2 p;
                            if (turnTimes > 0)
                            {
                                p = new Vector2(firstTime, 1f);
                            }
                            else
                            {
                                p = new Vector2(firstTime, 0f);
                            }

                            points.Add(p);
                            finished = true;
                        }

                        turnTimes = 0;
                        firstTime = -1;

                    }
                }
            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "G1",
                evaluations = points
            });
        }

    }
    /// <summary>
    /// Empty Unity callback; nothing is drawn.
    /// </summary>
    void OnGUI()
    {

    }

    /// <summary>
    /// Not tied to extracted situations. For each tick with a player movement, finds the first road
    /// edge under the player that is not pedestrian-only, not bicycle-only and outside any
    /// intersection. It adds 1 when the player is more than 0.1 units to the right of the line
    /// through the edge's start node, and subtracts 1 otherwise. A positive total gives (0, 1),
    /// anything else (0, 0), and H1 is added even without movements.
    /// </summary>
    private void EvaluateH1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();

        List<Vector2> points = new List<Vector2>();
        int sideWalkTime = 0;
        for (int i = 1; i <= totalTime; i++)
        {
            BasicEventEntry be = report.GetPlayerMovementAtTime(i);
            if (be == null)
                continue;

            Vector3 pos = be.position;
            for (int e = 0; e < graph.GetEdgeCount(); e++)
            {
                if (!graph.OnlyPedestrians(e) && !graph.OnlyBicycles(e) && string.IsNullOrEmpty(graph.GetIntersectionGroup(e)) && IsPositionOnEdge(pos, e))
                {
                    Vector3 startNodePos = graph.GetStartNodePosition(e);
                    Vector3 goalNodePos = graph.GetGoalNodePosition(e);

                    // Edges with equal start and goal x are treated as running along z; all others
                    // are treated as running along x, judged by x alone. Example: heading +z from
                    // start x = 5, a player at x = 5.3 adds 1 and one at x = 5.05 subtracts 1.
                    if (startNodePos.x == goalNodePos.x)
                    {
                        //VERTICAL
                        if (goalNodePos.z < startNodePos.z)
                        {
                            // "descending" pedestrian segment
                            // right side postive increment
                            if (pos.x + 0.1f < startNodePos.x)
                            {
                                sideWalkTime++;
                            }
                            else
                            {
                                sideWalkTime--;
                            }
                        }
                        else
                        {
                            // "ascending" pedestrian segment
                            // left side postive increment
                            if (pos.x - 0.1f > startNodePos.x)
                            {
                                sideWalkTime++;
                            }
                            else
                            {
                                sideWalkTime--;
                            }
                        }
                    }
                    else
                    {
                        // HORIZONTAL
                        if (goalNodePos.x < startNodePos.x)
                        {
                            // "descending" pedestrian segment
                            // left side postive increment
                            if (pos.z - 0.1f > startNodePos.z)
                            {
                                sideWalkTime++;
                            }
                            else
                            {
                                sideWalkTime--;
                            }
                        }
                        else
                        {
                            // "ascending" pedestrian segment
                            // right side postive increment
                            if (pos.z + 0.1f < startNodePos.z)
                            {
                                sideWalkTime++;
                            }
                            else
                            {
                                sideWalkTime--;
                            }
                        }
                    }
                    // Only the first matching edge is scored for each tick.
                    break;
                }
            }

        }

        float val = sideWalkTime <= 0 ? 0f : 1f;
        Vector2 point = new Vector2(0, val);

        points.Add(point);

        report.evaluations.Add(new SituationEvaluaton
        {
            situationName = "H1",
            evaluations = points
        });
    }

    private void EvaluateJ1(SessionReport report)
    {
        List<Vector2> points = new List<Vector2>();

        foreach (BasicEventEntry be in report.otherEvents)
        {
            if (be.eventData.Equals("MM") || be.eventData.Equals("U"))
            {
                for (int e = 0; e < graph.GetEdgeCount(); e++)
                {
                    if (IsPositionOnEdge(be.position, e))
                    {
                        if (Vector3.Distance(be.position, graph.GetStartNodePosition(e)) > 8f && Vector3.Distance(be.position, graph.GetGoalNodePosition(e)) > 8f)
                        {
                            Vector2 point = new Vector2(0, 0);
                            points.Add(point);
                            report.evaluations.Add(new SituationEvaluaton
                            {
                                situationName = "J1",
                                evaluations = points
                            });
                            return;
                        }
                    }
                }
            }
        }

        Vector2 point2 = new Vector2(0, 1);
        points.Add(point2);
        report.evaluations.Add(new SituationEvaluaton
        {
            situationName = "J1",
            evaluations = points
        });


    }

    private void EvaluateK1K2(SessionReport report)
    {
        List<Vector2> pointsK1 = new List<Vector2>();
        List<Vector2> pointsK2 = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("K1") && !s.situationName.Equals("K2"))
                continue;

            bool fail = false;
            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (fail)
                    break;

                int edgeID = path.pathEdges[0];
                int nodeID = path.nodeID;

                int time = 0;
                bool reachedExit = false;

                // Check player passed the edge
                bool appliesToK1_2_3 = false;
                foreach (BasicEventEntry bec in report.playerMovements)
                {
                    if (IsPositionOnEdge(bec.position, edgeID))
                    {
                        appliesToK1_2_3 = true;
                        break;
                    }
                }
                if (!appliesToK1_2_3)
                    continue;

                foreach (int outgoingEdge in graph.GetOutgoingEdges(nodeID))
                {
                    foreach (BasicEventEntry bec in report.playerMovements)
                    {
                        if (IsPositionOnEdge(bec.position, outgoingEdge))
                        {
                            time = bec.time;
                            reachedExit = true;
                            break;
                        }
                    }
                }

                if (!reachedExit)
                    continue;

                // Check if user braked before coming to the crossing
                float ended = 0f;
                fail = true;
                foreach (BasicEventEntry eventEntry in report.otherEvents)
                {
                    float d = 7f;

                    bool is_near = false;
                    if (Vector3.Distance(graph.GetNodePosition(nodeID), eventEntry.position) < d)
                    {
                        is_near = true;
                    }

                    if (eventEntry.eventData.Equals("KP") && IsPositionOnEdge(eventEntry.position, edgeID) && is_near)
                    {
                        ended = 1f;
                        time = eventEntry.time;
                        break;
                    }
                }

                List<Vector2> list;
                string sn;

                if (s.situationName.Equals("K1"))
                {
                    list = pointsK1;
                    sn = "K1";
                }
                else
                {
                    list = pointsK2;
                    sn = "K2";
                }

                Vector2 point = new Vector2
                {
                    x = time,
                    y = ended
                };

                list.Add(point);

            }
        }

        if (pointsK1.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "K1",
                evaluations = pointsK1
            });
        }

        if (pointsK2.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "K2",
                evaluations = pointsK2
            });
        }

    }

    private void EvaluateE1L1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> pointsL1 = new List<Vector2>();
        List<Vector2> pointsN1 = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("L1") && !s.situationName.Equals("N1"))
                continue;

            foreach (SituationPathEntry path in s.playersPaths)
            {
                int edgeID = graph.GetIncomingEdges(path.nodeID)[0];
                int nodeID = path.nodeID;
                List<int> outgoing = graph.GetOutgoingEdges(path.nodeID);

                foreach (int outEdge in outgoing)
                {
                    List<int> subset = new List<int>();
                    subset.Add(outEdge);
                    List<Vector4> playerLimits = GetEntranceAndExitTimes(subset, report.playerMovements, "P", report);
                    foreach (Vector4 play in playerLimits)
                    {
                        int sTime = (int)play.x;
                        int eTime = (int)play.y;

                        if (sTime == -1 || eTime == -1)
                            continue;

                        string sState = report.GetTrafficLightStateAt(nodeID, sTime);
                        string eState = report.GetTrafficLightStateAt(nodeID, eTime);

                        if ((sState.Equals("r") || sState.Equals("y")))
                        {
                            float p = 1f;

                            if (eState.Equals("r") || eState.Equals("y"))
                                p = 0f;

                            Vector2 point = new Vector2(eTime, p);

                            if (s.situationName.Equals("L1"))
                            {
                                pointsL1.Add(point);
                            }
                            else
                            {
                                pointsN1.Add(point);
                            }
                        }
                    }
                }
            }
        }

        if (pointsL1.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "L1",
                evaluations = pointsL1
            });
        }

        if (pointsN1.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "E1",
                evaluations = pointsN1
            });
        }
    }

    private void EvaluateL2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("L2"))
                continue;

            // Check the teleports

            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            // Now we have all the car journeys in the right order
            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.y;
                int pStop = (int)playerData.x;

                bool is_nearby = false;
                bool is_left = true;

                foreach (Vector4 carData in carLimits)
                {
                    int cStart = (int)carData.y;
                    int cStop = (int)carData.z;
                    int cTime = (int)carData.x;

                    int cHalf = (cStop - cStart) / 2 + cStart;

                    if (pStop != -1 && cTime != -1 && Mathf.Abs(pStop - cTime) <= 4 && pStop < cHalf) // Half of the car path
                    {
                        is_nearby = true;

                        if (report.GetPlayerDisplacementBetween(cStart, cStop) > 1f)
                        {
                            is_left = false;
                        }
                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_left)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pStart, k);
                    points.Add(p);
                }

            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "L2",
                evaluations = points
            });
        }
    }

    private void EvaluateL3(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("L3"))
                continue;

            // Check the teleports

            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            // Now we have all the car journeys in the right order
            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.y;
                int pStop = (int)playerData.x;

                bool is_nearby = false;
                bool is_left = true;

                foreach (Vector4 carData in carLimits)
                {
                    int cStart = (int)carData.y;
                    int cStop = (int)carData.z;
                    int cTime = (int)carData.x;

                    int cHalf = (cStop - cStart) / 2 + cStart;

                    if (pStop != -1 && cTime != -1 && Mathf.Abs(pStop - cTime) <= 4 && pStop < cHalf) // Half of the car path
                    {
                        is_nearby = true;

                        if (report.GetPlayerDisplacementBetween(cStart, cStop) > 1f)
                        {
                            is_left = false;
                        }
                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_left)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pStart, k);
                    points.Add(p);
                }

            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "L3",
                evaluations = points
            });
        }
    }

    private void EvaluateL4(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("L4"))
                continue;

            // Check the teleports

            List<Vector4> playerLimits = new List<Vector4>();
            List<Vector4> carLimits = new List<Vector4>();

            foreach (SituationPathEntry path in s.playersPaths)
            {
                playerLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report));
            }

            List<string> names = report.GetVehiclesActorNames();
            foreach (string name in names)
            {
                if (name.Equals("P"))
                    continue;

                foreach (SituationPathEntry path in s.relevantPaths)
                {
                    carLimits.AddRange(GetEntranceAndExitTimes(path.pathEdges, report.vehiclesMovements, name, report));
                }
            }

            // Now we have all the car journeys in the right order
            foreach (Vector4 playerData in playerLimits)
            {
                int pStart = (int)playerData.y;
                int pStop = (int)playerData.x;

                bool is_nearby = false;
                bool is_left = true;

                foreach (Vector4 carData in carLimits)
                {
                    int cStart = (int)carData.y;
                    int cStop = (int)carData.z;
                    int cTime = (int)carData.x;

                    if (pStop != -1 && cTime != -1 && Mathf.Abs(pStop - cTime) <= 4)
                    {
                        is_nearby = true;

                        if (report.GetPlayerDisplacementBetween(cStart, cStop) > 1f)
                        {
                            is_left = false;
                        }
                    }
                }

                if (is_nearby)
                {
                    float k = 1;
                    if (!is_left)
                    {
                        k = 0;
                    }

                    Vector2 p = new Vector2(pStart, k);
                    points.Add(p);
                }

            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "L4",
                evaluations = points
            });
        }

    }

    private void EvaluateM1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();
        int correct = 0;
        int wrong = 0;

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("M1"))
                continue;

            // Check the teleports
            foreach (SituationPathEntry path in s.playersPaths)
            {
                List<Vector4> playerLimits = GetEntranceAndExitTimes(path.pathEdges, report.playerMovements, "P", report);
                if (playerLimits == null || playerLimits.Count <= 0)
                    continue;

                DirectionLabel label = graph.GetEdgeDirection(path.pathEdges[0]);

                int lefts = 0, rights = 0;
                int nodeEdge = graph.GetPreviousEdge(path.pathEdges[0]);

                foreach (BasicEventEntry e in report.otherEvents)
                {
                    if (e.eventData.Equals("R"))
                    {
                        if (IsPositionOnEdge(e.position, nodeEdge))
                        {
                            rights++;
                        }
                    }
                    else if (e.eventData.Equals("L"))
                    {
                        if (IsPositionOnEdge(e.position, nodeEdge))
                        {
                            lefts++;
                        }
                    }
                }

                // Check that there were no mistakes
                if (label == DirectionLabel.Forward)
                {
                    if (lefts == 0 && rights == 0)
                    {
                        correct++;
                    }
                    else
                    {
                        wrong++;
                    }
                }
                else if (label == DirectionLabel.Right)
                {
                    if (rights == 0 || lefts > 0)
                    {
                        wrong++;
                    }
                    else
                    {
                        correct++;
                    }
                }
                else if (label == DirectionLabel.Left)
                {
                    if (lefts == 0 || rights > 0)
                    {
                        wrong++;
                    }
                    else
                    {
                        correct++;
                    }
                }
            }
        }

        float v = correct - wrong > 0 ? 1f : 0f;

        Vector2 point = new Vector2(0, v);
        points.Add(point);

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "M1",
                evaluations = points
            });
        }

    }

    private void EvaluateN1(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> pointsN1 = new List<Vector2>();
        List<Vector2> pointsE1 = new List<Vector2>();

        int initializer = 0, crosses = 0;

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("N1"))
                continue;

            bool ended = false;

            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (ended)
                    break;

                int edge = path.pathEdges[0];
                int nodeID = path.nodeID;
                int exitTime = -1;

                List<int> potentialPath;

                // Get subpath leaving the node
                potentialPath = new List<int>();
                List<int> outgoings = graph.GetOutgoingEdges(nodeID);
                foreach (int outgoing in outgoings)
                {
                    potentialPath.AddRange(GetPathToEnd(outgoing));
                }

                for (int i = 1; i <= totalTime; i++)
                {
                    if (ended)
                        break;

                    BasicEventEntry bec = report.GetPlayerMovementAtTime(i);
                    if (bec == null)
                        continue;

                    if (IsPositionOnEdge(bec.position, edge))
                    {
                        exitTime = -1;
                        for (int j = i + 1; j <= totalTime; j++)
                        {
                            if (exitTime != -1)
                                break;

                            BasicEventEntry bec2 = report.GetPlayerMovementAtTime(j);
                            if (bec2 == null)
                                continue;

                            if (IsPositionOnOneOf(bec2.position, potentialPath))
                            {
                                exitTime = j;
                                break;
                            }
                        }


                        if (exitTime != -1)
                        {
                            // The player has entered and exited the incoming lane
                            int red = -1;
                            for (int j = i; j <= exitTime; j++)
                            {
                                if (report.GetTrafficLightStateAt(nodeID, j).Equals("r"))
                                {
                                    red = j;
                                    break;
                                }
                            }

                            if (red != -1)
                            {
                                int yellow = -1;
                                for (int j = red + 1; j < exitTime; j++)
                                {
                                    if (report.GetTrafficLightStateAt(nodeID, j).Equals("y"))
                                    {
                                        yellow = j;
                                        break;
                                    }
                                }

                                if (yellow != -1)
                                {
                                    int green = -1;
                                    for (int j = yellow + 1; j < exitTime; j++)
                                    {
                                        if (report.GetTrafficLightStateAt(nodeID, j).Equals("g"))
                                        {
                                            green = j;
                                            break;
                                        }
                                    }

                                    ended = true;
                                    float v = 0f;

                                    if (green != -1)
                                    {
                                        // The player waited for the green light
                                        v = 1f;
                                    }

                                    Vector2 point = new Vector2(i, v);

                                    if (v != 0f)
                                    {
                                        pointsE1.Add(point);
                                    }
                                    pointsN1.Add(point);
                                }
                                else
                                {
                                    Vector2 point = new Vector2(i, 0f);
                                    pointsE1.Add(point);
                                }
                            }
                        }
                    }
                }

            }
        }

        if (pointsN1.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "N1",
                evaluations = pointsN1
            });
        }

        if (pointsE1.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "E1",
                evaluations = pointsE1
            });
        }
    }

    private void EvaluateN2(SessionReport report)
    {
        int totalTime = report.GetTotalSessionTime();
        List<Vector2> points = new List<Vector2>();

        int initializer = 0, crosses = 0;

        foreach (SituationData s in allSituations)
        {
            // Check if it is the situation we are looking for
            if (!s.situationName.Equals("N1"))
                continue;

            bool ended = false;

            foreach (SituationPathEntry path in s.playersPaths)
            {
                if (ended)
                    break;

                int edge = path.pathEdges[0];
                int nodeID = path.nodeID;
                int exitTime = -1;

                List<int> potentialPath;

                // Get subpath leaving the node
                potentialPath = new List<int>();
                List<int> outgoings = graph.GetOutgoingEdges(nodeID);
                foreach (int outgoing in outgoings)
                {
                    potentialPath.AddRange(GetPathToEnd(outgoing));
                }

                for (int i = 1; i <= totalTime; i++)
                {
                    if (ended)
                        break;

                    BasicEventEntry bec = report.GetPlayerMovementAtTime(i);
                    if (bec == null)
                        continue;

                    if (IsPositionOnEdge(bec.position, edge))
                    {
                        exitTime = -1;
                        for (int j = i + 1; j < totalTime; j++)
                        {
                            if (exitTime != -1)
                                break;

                            BasicEventEntry bec2 = report.GetPlayerMovementAtTime(j);
                            if (bec2 == null)
                                continue;

                            if (IsPositionOnOneOf(bec2.position, potentialPath))
                            {
                                exitTime = j;
                                break;
                            }
                        }

                        if (exitTime != -1)
                        {
                            // The player has entered and exited the incoming lane
                            int green = -1;
                            for (int j = i; j <= exitTime; j++)
                            {
                                if (report.GetTrafficLightStateAt(nodeID, j).Equals("g"))
                                {
                                    green = j;
                                    break;
                                }
                            }

                            if (green != -1)
                            {
                                int yellow = -1;
                                for (int j = green + 1; j <= exitTime; j++)
                                {
                                    if (report.GetTrafficLightStateAt(nodeID, j).Equals("y"))
                                    {
                                        yellow = j;
                                        break;
                                    }
                                }

                                if (yellow != -1)
                                {
                                    int red = -1;
                                    for (int j = yellow + 1; j <= totalTime; j++)
                                    {
                                        if (report.GetTrafficLightStateAt(nodeID, j).Equals("r"))
                                        {
                                            red = j;
                                            break;
                                        }
                                    }

                                    int thirdSeconds = yellow + 3;

                                    ended = true;
                                    float v = 1f;

                                    //Check if it was during the yellow light
                                    if (exitTime > thirdSeconds && exitTime <= red + 4)
                                    {
                                        // Check if the user exited the node as movement was finished
                                        v = 0f;
                                    }

                                    Vector2 point = new Vector2(i, v);
                                    points.Add(point);
                                }
                            }
                        }
                    }
                }
            }
        }

        if (points.Count > 0)
        {
            report.evaluations.Add(new SituationEvaluaton
            {
                situationName = "N2",
                evaluations = points
            });
        }

    }

    private int CountSituations(string situatioName)
    {
        int count = 0;

        foreach (SituationData sitData in allSituations)
        {
            if (sitData.situationName.Equals(situatioName))
                count++;
        }

        return count;
    }

    /// <summary>
    /// For each continuous pair of edge which contains one player's path edges, gets a packed vector indicating the timestamp in which the player began and finished the path, and the timestamp in which the specific NPC entered and exited the given crossing
    /// </summary>
    /// <returns>A packed vector: X = player path start time, Y = target NPC crossing incoming edge start time, Z = player path end time, W = target NPC crossing incoming edge end time</returns>
    private List<Vector4> GetEntranceAndExitTimes(List<int> pathEdges, List<BasicEventEntry> movements, string actorName, SessionReport report)
    {
        List<Vector4> entranceAndExitStatuses = new List<Vector4>();
        int startTimer = -1;
        int endTimer = -1;

        int nodeTarget = graph.GetGoalNode(pathEdges[pathEdges.Count - 1]);
        List<int> crossExits = graph.GetOutgoingEdges(nodeTarget);
        int exitEdge = crossExits[0];

        List<int> inGroupEdges = new List<int>();
        foreach (int path in pathEdges)
        {
            Debug.DrawLine(graph.GetStartNodePosition(path), graph.GetGoalNodePosition(path), Color.white, 1000f);
        }

        string groupName = graph.GetIntersectionGroup(pathEdges[0]);
        for (int i = 0; i < graph.GetEdgeCount(); i++)
        {
            if (groupName.Equals(graph.GetIntersectionGroup(i)))
                inGroupEdges.Add(i);
        }

        for (int i = 0; i < movements.Count; i++)
        {
            if (actorName.Equals(movements[i].actorName))
            {
                if (startTimer == -1)
                {
                    // Check if the event is in the target crossroad node entry
                    if (IsPositionOnEdge(movements[i].position, pathEdges[0]))
                    {
                        startTimer = movements[i].time;
                        endTimer = 0;
                    }
                }
                else
                {
                    // Check if the event is in the next crossroad node, but not in a consecutive node of the previous one
                    if (!IsPositionOnOneOf(movements[i].position, inGroupEdges))
                    {
                        if (IsPositionOnEdge(movements[i].position, exitEdge))
                        {
                            int endTime = movements[i].time; // We are now in the end lane of the crossing 

                            //Check during the previous 1.5 seconds if the player has had stopped at some distance from exit.  
                            Vector4 limits = new Vector4();

                            //Get the to edge previous to the starting edge:                            
                            int toedge = graph.GetPreviousEdge(pathEdges[0]);
                            Vector3 startnodepos = graph.GetGoalNodePosition(toedge);
                            int prevstop = -1;
                            //if the situation has "run" and it is not starting on an edge's end node
                            //A: Do rollback using the "Stop signal"

                            for (int i1 = startTimer; i1 >= 1; i1--)
                            {
                                // Obtain player movement in the match timer tick
                                BasicEventEntry bec = report.GetActorMovementAtTime(actorName, i1);
                                if (bec == null)
                                    continue;


                                if (IsPositionOnEdge(bec.position, toedge))
                                {
                                    // Check if the node was entered at the start node...
                                    if (Vector3.Distance(bec.position, startnodepos) < 6f)
                                        prevstop = i1;//store it
                                    else
                                        break; //if not, break; we are traveling on the Edge and probably having a good situation
                                }
                            }

                            //B : Proceed manually, checking the travel distance
                            if (prevstop == -1)
                            {
                                float prevposdist = 0;

                                for (int i1 = startTimer; i1 >= 1; i1--)
                                {
                                    // Obtain player movement in the match timer tick
                                    BasicEventEntry bec = report.GetActorMovementAtTime(actorName, i1);
                                    if (bec == null)
                                        continue;

                                    if (IsPositionOnEdge(bec.position, toedge))
                                    {
                                        prevposdist = Vector3.Distance(bec.position, startnodepos);
                                        prevstop = i1;
                                        break;
                                    }
                                }

                                if (prevstop != -1)
                                {
                                    //We assume that the speed over this distance was reasonable constant
                                    prevstop = Mathf.RoundToInt(Mathf.Lerp(prevstop, startTimer, 1f - (prevposdist / graph.GetEdgeLength(toedge))));
                                }
                            }
                            limits.x = prevstop;
                            limits.y = startTimer;
                            limits.z = endTime;
                            limits.w = pathEdges[0];
                            entranceAndExitStatuses.Add(limits);
                            startTimer = -1;
                        }
                        else
                        {
                            // Player continued crossing
                            startTimer = -1;
                        }
                    }
                }
            }
        }
        return entranceAndExitStatuses;
    }

    private List<int> GetPathToEnd(int firstEdge)
    {
        List<int> path = new List<int>();
        path.Add(firstEdge);

        for (int j = graph.GetNextEdge(firstEdge); j != -1 && !string.IsNullOrEmpty(graph.GetIntersectionGroup(j)); j = graph.GetNextEdge(j))
        {
            path.Add(j);
        }

        return path;
    }

    private bool IsPositionOnEdge(Vector3 position, int edgeID)
    {
        Vector3 edgevec = graph.GetEdgeVector(edgeID).normalized;
        Vector3 widthvector = edgevec * (graph.GetEdgeWidth(edgeID) / 2f);
        Vector3 sourcePos = graph.GetStartNodePosition(edgeID);
        Vector3 targetPos = graph.GetGoalNodePosition(edgeID);

        Vector3 v1 = sourcePos + (Quaternion.Euler(0f, 90f, 0f) * widthvector);
        Vector3 v2 = targetPos + (Quaternion.Euler(0f, -90f, 0f) * -widthvector);
        Vector3 v3 = sourcePos + (Quaternion.Euler(0f, -90f, 0f) * widthvector);
        Vector3 v4 = targetPos + (Quaternion.Euler(0f, 90f, 0f) * -widthvector);
        return PointInsideRect(new Vector2(position.x, position.z), new Vector2[] { new Vector2(v1.x, v1.z), new Vector2(v3.x, v3.z), new Vector2(v2.x, v2.z), new Vector2(v4.x, v4.z) });
    }

    private bool IsPositionOnOneOf(Vector3 position, List<int> edges)
    {
        foreach (int ed in edges)
        {
            if (IsPositionOnEdge(position, ed))
                return true;
        }

        return false;
    }

    private bool IsPositionOnOneOf(Vector3 position, List<int> edges, out int edgeIndex)
    {
        edgeIndex = -1;
        int count = 0;
        foreach (int ed in edges)
        {
            if (IsPositionOnEdge(position, ed))
            {
                edgeIndex = count;
                return true;
            }

            count++;
        }

        return false;
    }

    private bool PointInsideRect(Vector2 point, Vector2[] rect)
    {
        if (rect.Length != 4)
        {
            throw new System.ArgumentException("rect must be of length 4");
        }

        float dotP = Vector2.Dot(point - rect[0], rect[1] - rect[0]);
        float norm = Vector2.Dot(rect[1] - rect[0], rect[1] - rect[0]);

        bool left = dotP > 0f && norm > dotP;

        if (!left)
        {
            return false;
        }

        dotP = Vector2.Dot(point - rect[0], rect[3] - rect[0]);
        norm = Vector2.Dot(rect[3] - rect[0], rect[3] - rect[0]);
        bool up = dotP > 0f && norm > dotP;

        return up;
    }

    private List<int> GetGroupEdges(string groupName)
    {
        List<int> edges = new List<int>();
        for (int i = 0; i < graph.GetEdgeCount(); i++)
        {
            if (groupName.Equals(graph.GetIntersectionGroup(i)))
                edges.Add(i);
        }

        return edges;
    }

    private List<int> GetEntrances(List<int> crossing)
    {
        List<int> entrances = new List<int>();
        foreach (int edgeID in crossing)
        {
            int prevEdge = graph.GetPreviousEdge(edgeID);
            if (prevEdge != -1 && string.IsNullOrEmpty(graph.GetIntersectionGroup(prevEdge)) && !entrances.Contains(prevEdge))
                entrances.Add(prevEdge);
        }

        return entrances;
    }

    private List<int> GetExits(List<int> crossing)
    {
        List<int> exits = new List<int>();
        foreach (int edgeID in crossing)
        {
            List<int> outgoingEdge = graph.GetOutgoingEdges(graph.GetGoalNode(edgeID));
            if (outgoingEdge != null && outgoingEdge.Count == 1 && string.IsNullOrEmpty(graph.GetIntersectionGroup(outgoingEdge[0])) && !exits.Contains(outgoingEdge[0]))
                exits.Add(outgoingEdge[0]);
        }
        return exits;
    }

}
