/*
 * Builds the scenario's target path from graph nodes whose objective ID starts with the scenario's
 * objectiveID, ordered by the sorted IDs. Start only hides the warning, and BuildList must be
 * called to build the path. Fewer than two targets shows the warning, and a PlayerMonitor, if one
 * is found, receives the count minus one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(PlayerScenario))]
public class ObjectiveListBuilder : MonoBehaviour {
  private PlayerScenario ps;
  private CompiledGraph graph;
  public GameObject noObjectiveWarning;

  // Use this for initialization
  void Start () {
    noObjectiveWarning.SetActive(false);
  }
  
  public void BuildList() {
    ps = GetComponent<PlayerScenario>();
    graph = GlobalSceneManager.GetGraph();
    if (!string.IsNullOrEmpty(ps.objectiveID)){
      ps.targetPath = new List<int>();
      //Collect objective IDs
      List<string> ids = new List<string>();
      for (int i=0; i<graph.GetNodeCount(); i++){
        string currObjectiveID = graph.GetObjectiveID(i);
        if (!string.IsNullOrEmpty(currObjectiveID) && currObjectiveID.StartsWith(ps.objectiveID)){
          ps.targetPath.Add(i);
          ids.Add(graph.GetObjectiveID(i));
        }
      }
      //Sort objective ids   
      ids.Sort();

      //Go through sorted objectives, add objecitves nodes to namesake path
      List<int> targets = new List<int>();
      for (int i = 0; i < ids.Count; i++) {
        for (int j = 0; j < ps.targetPath.Count; j++) {
          // Each sorted ID takes the first collected node carrying it. For example, IDs "Q2" on
          // node 4 and "Q1" on node 7 give the path [7, 4].
          if (graph.GetObjectiveID(ps.targetPath[j]).Equals(ids[i])){
            targets.Add(ps.targetPath[j]);
            break;
          }
        }
      }
      ps.targetPath = targets;

      if (targets.Count < 2) {
        noObjectiveWarning.SetActive (true);
      }

      PlayerMonitor PM = FindObjectOfType<PlayerMonitor>();
      
      if (PM != null)
        PM.totalObjetctives = targets.Count - 1;
    }
  }
}
