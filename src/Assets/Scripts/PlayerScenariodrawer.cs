/*
 * Draws the scenario's target path over the compiled scene graph every frame, in edit mode too:
 * cyan debug lines join consecutive nodes and, if a DebugTextDrawer is attached, each node is
 * labelled with its objective ID.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(PlayerScenario))]
public class PlayerScenariodrawer : MonoBehaviour
{
    PlayerScenario scenario;

    void Start()
    {
        scenario = GetComponent<PlayerScenario>();
    }

    void Update()
    {
        CompiledGraph graph = GlobalSceneManager.GetGraph();

        if (graph == null)
        {
            return;
        }


        if (scenario.targetPath.Count > 0)
        {
            DebugTextDrawer dtd = GetComponent<DebugTextDrawer>();

            // Stops one short so i + 1 stays in range; the last label is drawn after the loop, so
            // a one-node path gets a label but no line.
            for (int i = 0; i < scenario.targetPath.Count-1; ++i)
            {
                if (dtd != null)
                    dtd.DrawTextAtPosition(graph.GetObjectiveID(scenario.targetPath[i]),
                                       graph.GetNodePosition(scenario.targetPath[i]));
                Debug.DrawLine(graph.GetNodePosition(scenario.targetPath[i]),
                               graph.GetNodePosition(scenario.targetPath[i + 1]), Color.cyan);
            }
            if (dtd != null)
                dtd.DrawTextAtPosition(graph.GetObjectiveID(scenario.targetPath[scenario.targetPath.Count - 1]),
                                       graph.GetNodePosition(scenario.targetPath[scenario.targetPath.Count - 1]));
        }
    }
}
