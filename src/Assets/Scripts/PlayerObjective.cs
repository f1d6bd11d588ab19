using UnityEngine;

/// <summary>
/// The marker of the player's next objective. When the player rides into it, the objective is done
/// and the scenario generates the marker of the next one.
/// </summary>
public class PlayerObjective : MonoBehaviour
{
    private const float NOTIFICATION_LIFETIME = 3f;

    public PlayerScenario objectives;
    public int attachedNode;
    public string hitMessageName;
    public int moneyValue;

    private bool reached;

    void OnTriggerEnter(Collider other)
    {
        TrafficVehicle vehicle = other.GetComponentInParent<TrafficVehicle>();
        if (reached || vehicle == null || !vehicle.isPlayer)
        {
            return;
        }
        reached = true;

        Transform player = vehicle.transform;
        EventReporter.ReportEvent(EventReporter.PLAYER, player.position.x, player.position.z,
            player.rotation.eulerAngles.y, EventReporter.OBJECTIVE);

        PlayerMonitor monitor = FindObjectOfType<PlayerMonitor>();
        if (monitor != null)
        {
            monitor.NotifyObjectiveComplete(NOTIFICATION_LIFETIME);
        }

        objectives.targetPath.Remove(attachedNode);
        objectives.GenerateMarker();
        Destroy(gameObject);
    }
}
