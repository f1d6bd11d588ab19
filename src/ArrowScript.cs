using UnityEngine;

public class ArrowScript : MonoBehaviour {
  StoryManager mgr;
  public int currentObjectiveNode;
  CompiledGraph graph;
  Renderer rend;
  
	// Use this for initialization
	void Start () {
    rend = GetComponent<Renderer>();
    graph = GlobalSceneManager.GetGraph();
    mgr = GlobalSceneManager.GetStoryManager();
	}
	
	// Update is called once per frame
	void Update () {
    bool hideArrow = true;
    currentObjectiveNode = -1;
    
    if (mgr != null) {
      PlayerScenario currentObjective = mgr.currentObjectives;
      if (currentObjective != null && currentObjective.targetPath.Count > 0) {
        currentObjectiveNode = currentObjective.targetPath[0];
        Vector3 goalPosition = graph.GetNodePosition(currentObjectiveNode);
        goalPosition.y = transform.position.y;
        
        transform.LookAt(goalPosition);
        
        hideArrow = Vector3.Distance(transform.position, goalPosition)<5.0f;
      }
    }
    
    //hide arrow when close to objective or when there is none
    rend.enabled = !hideArrow;
	}
}
