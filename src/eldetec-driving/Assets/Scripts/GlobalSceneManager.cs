using UnityEngine;

/// <summary>
/// This component is used within scene to set/recover references between used components.
/// It should be self initialized and never referenced directly within the scene.
/// </summary>
[ExecuteInEditMode]
public class GlobalSceneManager : MonoBehaviour {
    /*Editor<->Scene glue.
    Only glue between anything within scene, and editor tools*/
    static StoryManager storyManager;

    /// <summary>
    /// Its a static accessor to register vehicles into game traffic manager.
    /// </summary>
    static GlobalCarList carList;

    /// <summary>
    /// Static accessor for scene traffic information manager.
    /// </summary>
    static CompiledGraph graph;

    /// <summary>
    /// Accessor to player object
    /// </summary>
    static TrafficVehicle player;

    public const string PLAYER_TAG = "Player";
    public const string TRAFFIC_MANAGER_TAG = "TrafficManager";
    public const string STORY_MANAGER_TAG = "StoryManager";
    public const string NODE_TAG = "Node";
    public const string EDGE_TAG = "Edge";
    public const string GROUND_TAG = "Ground";
    public const string BUILDING_TAG = "Building";
    public const string STREET_TAG = "Street";

    /// <summary>
    /// Player lookup tolerates a missing tagged object and leaves the reference null. The traffic
    /// manager and story manager are dereferenced directly, so objects carrying those tags must
    /// exist in the scene.
    /// </summary>
    void Awake()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag(PLAYER_TAG);
        player = playerObject != null ? playerObject.GetComponentInChildren<TrafficVehicle>() : null;
        GameObject trafficManager = GameObject.FindGameObjectWithTag(TRAFFIC_MANAGER_TAG);
        graph = trafficManager.GetComponent<CompiledGraph>();
        carList = trafficManager.GetComponent<GlobalCarList>();
        storyManager = GameObject.FindGameObjectWithTag(STORY_MANAGER_TAG).GetComponent<StoryManager>();
    }

    /// <summary>
    /// Runs in edit mode too. Any cached reference that became null, including one whose object was
    /// destroyed (Unity's == null is true for destroyed objects), is looked up again by tag.
    /// Statics can then recover after scene changes without anything referencing this component.
    /// </summary>
    void Update()
    {
        if (player == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag(PLAYER_TAG);
            player = playerObject != null ? playerObject.GetComponentInChildren<TrafficVehicle>() : null;
        }
        if (graph == null || carList == null)
        {
            GameObject trafficManager = GameObject.FindGameObjectWithTag(TRAFFIC_MANAGER_TAG);
            graph = trafficManager.GetComponent<CompiledGraph>();
            carList = trafficManager.GetComponent<GlobalCarList>();
        }
        if (storyManager == null)
        {
            storyManager = GameObject.FindGameObjectWithTag(STORY_MANAGER_TAG).GetComponent<StoryManager>();
        }
    }

    public static StoryManager GetStoryManager()
    {
        return storyManager;
    }

    public static CompiledGraph GetGraph()
    {
        return graph;
    }

    public static GlobalCarList GetCarList()
    {
        return carList;
    }

    public static TrafficVehicle GetPlayerVehicle()
    {
        return player;
    }

    /// <summary>
    /// Dereferences the player directly, so call it only while GetPlayerVehicle() returns non-null.
    /// </summary>
    public static GameObject GetPlayerGameObject()
    {
        return player.transform.gameObject;
    }
}
