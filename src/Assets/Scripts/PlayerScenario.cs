using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectiveListBuilder))]
public class PlayerScenario : MonoBehaviour
{
    private int valueIndex;
    private int valueMultiplier = 10;
    /// <summary>
    /// Money value per marker, handed out in order. After the 40th marker the index wraps and the
    /// 41st again gets 5, while valueMultiplier grows tenfold each wrap (10, 100, ...).
    /// </summary>
    private int[] values = { 5, 5, 5, 10, 10, 10, 10, 10, 20, 20, 20, 20, 20, 20, 20, 25, 25, 25, 25, 25, 25, 25, 25, 25, 25, 25, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 };

    public List<int> targetPath;
    public string objectiveID;

    ObjectiveListBuilder builder;

    public GameObject markerPrefab;
    public GameObject aiBicyclePrefab;
    GameObject player;
    bool finished;
    public bool movePlayerToStart;
    CompiledGraph graph;

    Object aiBike;


    [HideInInspector]
    public bool playStarted;

    void Start()
    {
        builder = GetComponent<ObjectiveListBuilder>();
        builder.BuildList();

        graph = GlobalSceneManager.GetGraph();

    }


    public void RestartScenario()
    {
        List<TrafficVehicle> allCars = GlobalSceneManager.GetCarList().allVehicles;

        player = GlobalSceneManager.GetPlayerGameObject();

        player.GetComponentInChildren<TrafficGenerator>().pauseGenerationTime = 1.5f;

        //delete all cars
        for (int i = 0; i < allCars.Count; ++i)
        {
            TrafficVehicle car = allCars[i];

            //don't destroy the player's vehicle
            if (!car.isPlayer)
            {
                // An edge of -1 means the car is on no edge. Other cars are removed from their
                // graph edge list before destruction, so the graph keeps no destroyed cars.
                if (car.currentEdge != -1)
                    graph.GetCarsList(car.currentEdge).Remove(car);

                Destroy(car.gameObject);
            }
        }

        // Clearing and then re-adding the player leaves the list holding only the player's
        // vehicle.
        allCars.Clear();

        if (aiBicyclePrefab != null)
            aiBike = Instantiate(aiBicyclePrefab);

        playStarted = true;
        allCars.Add(player.GetComponent<TrafficVehicle>());

        if (movePlayerToStart)
        {
            int edge = 0;
            if (targetPath.Count > 0)
            {
                // The player starts on the first incoming edge of the first path node, which needs
                // at least one incoming edge. That node is then dropped, so the first marker goes
                // on the next node. With an empty path, edge 0 is used.
                edge = (graph.GetIncomingEdges(targetPath[0]))[0];
            }

            if (targetPath.Count > 0)
                targetPath.RemoveAt(0);

            player.transform.position = graph.GetEdgePosition(edge);

            Vector3 lookPos = graph.GetGoalNodePosition(edge);
            // Keeps the look target at the player's height so LookAt turns only about the vertical
            // axis.
            lookPos.y = player.transform.position.y;

            player.transform.LookAt(lookPos);
            player.GetComponentInChildren<TrafficVehicle>().currentEdge = edge;
        }
        GenerateMarker();
        SendMessage("OnPlayerStart", SendMessageOptions.DontRequireReceiver);
    }

    public void GenerateMarker()
    {
        // An empty path ends the scenario instead of placing a marker.
        if (targetPath.Count > 0)
        {
            GameObject marker = Instantiate(markerPrefab,
                                                        graph.GetNodePosition(targetPath[0]), Quaternion.identity);
            PlayerObjective ob = marker.GetComponent<PlayerObjective>();

            ob.objectives = this;
            ob.attachedNode = targetPath[0];
            ob.hitMessageName = graph.GetObjectiveID(targetPath[0]);
            
            ob.moneyValue = values[valueIndex++];

            if (valueIndex == values.Length)
            {
                valueIndex = 0;
                valueMultiplier *= 10;
            }
        }
        else
        {
            finished = true;
            SendMessage("ScenarioFinished", SendMessageOptions.DontRequireReceiver);
        }
    }

    public bool Finished()
    {
        return finished;
    }
}
