/*
 * Holds an array of TrafficSign data and returns one by index, or null when the index is outside 0
 * to Length-1.
 */
using UnityEngine;

public class TrafficSignRepository : MonoBehaviour
{
    public static string TRAFFIC_SIGN_REPOSITORY_NAME = "TrafficSignRepository";

    public TrafficSign[] trafficSigns;

    public TrafficSign getTrafficSign(int i)
    {
        if (this.trafficSigns.Length > i && i >= 0)
        {
            return this.trafficSigns[i];
        }
        return null;
    }
}
