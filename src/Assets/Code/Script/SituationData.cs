using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/*
 * This class models the grouping of multiple situation's data.
 * The paths each player should take to reach a goal, deviations and so on...
 */
public class SituationData
{
    // Name of the situation
    public String situationName;
    // Paths the player should have taken to reach the goal
    public List<SituationPathEntry> playersPaths;
    // All the other paths the player can take to reach a goal
    public List<SituationPathEntry> relevantPaths;
}

/*
 * This class represents a path of edges from one node to another
 * used for evaluating the players performance after a session is ended.
 */
public class SituationPathEntry
{
    // The node at which the player is supposed to be in
    public int nodeID;
    // The list of edge id's going from the nodeID to the next one de player should take.
    public List<int> pathEdges;
}
