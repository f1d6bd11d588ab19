using UnityEngine;

/// <summary>
/// Keeps the road markers of the sign level: the children of "Grid" named "RM-...".
/// They are stored with the traffic signs of the map.
/// </summary>
public class RoadMarkerManager : MonoBehaviour
{
    public const string MARKER_PREFIX = "RM-";

    // the marker picked to be placed; none while a traffic sign is picked
    public GameObject currentMarker;

    public void ClearAllMarkers()
    {
        foreach (Transform child in transform)
        {
            if (child.name.StartsWith(MARKER_PREFIX))
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void RestoreMarkersFromState()
    {
        GridStateRepository repository = FindObjectOfType<GridStateRepository>();
        foreach (TrafficSign sign in repository.getCurrentGridState().TrafficSigns.ToArray())
        {
            if (sign.SignName.StartsWith(MARKER_PREFIX) && !IsPlaced(sign))
            {
                repository.getCurrentGridState().TrafficSigns.Remove(sign);
                TrafficSignPlaceHolder.Deserialize(sign);
            }
        }
    }

    private bool IsPlaced(TrafficSign sign)
    {
        foreach (Transform child in transform)
        {
            if (child.name == sign.SignName && (Vector2)child.localPosition == sign.Position)
            {
                return true;
            }
        }
        return false;
    }
}
