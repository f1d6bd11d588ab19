using System.Collections.Generic;
using UnityEngine;

/*
 * Holds all recorded data of one test session: the movements and looks of the player,
 * the movements of the vehicles, other events, evaluations and traffic light states.
 */
internal class SessionReport
{
    public int sessionID;
    public int playerID;
    public string playerName;
    public string playGroup;
    public string Gender;
    public string subSample;
    public int age;
    public int averageFPS;
    // largest distance the player moved between two recorded positions
    public float maxPlayerStep;
    public List<BasicEventEntry> playerMovements = new List<BasicEventEntry>();
    public List<BasicEventEntry> playerLooks = new List<BasicEventEntry>();
    public List<BasicEventEntry> vehiclesMovements = new List<BasicEventEntry>();
    public List<BasicEventEntry> otherEvents = new List<BasicEventEntry>();
    public List<SituationEvaluaton> evaluations = new List<SituationEvaluaton>();
    public List<TrafficLightEntry> trafficLights = new List<TrafficLightEntry>();

    /// <summary>
    /// Returns the player movement at the given time. If there is none, the one a second later
    /// and then the one a second earlier is returned.
    /// </summary>
    /// <param name="time">the time</param>
    /// <returns>the movement entry or null</returns>
    public BasicEventEntry GetPlayerMovementAtTime(int time)
    {
        // Prefers the exact second, then one later, then one earlier. Within each offset, the
        // first entry in list order wins.
        int[] offsets = { 0, 1, -1 };
        foreach (int offset in offsets)
        {
            foreach (BasicEventEntry movement in playerMovements)
            {
                if (movement.time == time + offset)
                {
                    return movement;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Counts the events with the given code.
    /// </summary>
    /// <param name="eventCode">the event code</param>
    /// <returns>the number of events</returns>
    public int GetEventCount(string eventCode)
    {
        int count = 0;
        foreach (BasicEventEntry entry in otherEvents)
        {
            // eventCode must not be null. Entries with a null eventData never match.
            if (eventCode.Equals(entry.eventData))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the movement of the given actor at the given time. "P" stands for the player.
    /// </summary>
    /// <param name="actorName">the name of the actor</param>
    /// <param name="time">the time</param>
    /// <returns>the movement entry or null</returns>
    public BasicEventEntry GetActorMovementAtTime(string actorName, int time)
    {
        // Only the player gets the one-second fallback. Vehicle movements must match the time
        // exactly.
        if ("P".Equals(actorName))
        {
            return GetPlayerMovementAtTime(time);
        }
        foreach (BasicEventEntry movement in vehiclesMovements)
        {
            if (movement.time == time && movement.actorName.Equals(actorName))
            {
                return movement;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the total distance the player moved and updates the largest step.
    /// </summary>
    /// <returns>the distance</returns>
    public float GetPlayerTotalDistance()
    {
        float total = 0f;
        for (int i = 1; i < playerMovements.Count; i++)
        {
            // Steps are taken between neighbours in list order, so the list is expected in time
            // order. Fewer than two movements gives 0.
            float step = Vector3.Distance(playerMovements[i].position, playerMovements[i - 1].position);
            // maxPlayerStep is only ever raised, so repeated calls keep the largest step seen so
            // far.
            if (step > maxPlayerStep)
            {
                maxPlayerStep = step;
            }
            total += step;
        }
        return total;
    }

    /// <summary>
    /// Returns where the player looked at the given time.
    /// </summary>
    /// <param name="time">the time</param>
    /// <returns>the look entry or null</returns>
    public BasicEventEntry GetPlayerLookAt(int time)
    {
        foreach (BasicEventEntry look in playerLooks)
        {
            if (look.time == time)
            {
                return look;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the state of the traffic light affecting the given node at the given time.
    /// </summary>
    /// <param name="affectedNodeID">the node</param>
    /// <param name="time">the time</param>
    /// <returns>the state, or "?" if no traffic light affects the node</returns>
    public string GetTrafficLightStateAt(int affectedNodeID, int time)
    {
        TrafficLightEntry light = null;
        foreach (TrafficLightEntry entry in trafficLights)
        {
            // Only the first light that affects the node is used.
            if (entry.affectedNodes.Contains(affectedNodeID))
            {
                light = entry;
                break;
            }
        }
        if (light == null)
        {
            return "?";
        }
        // The states are taken in list order, and the last one whose time is not after the given
        // time wins. A time before every state still returns states[0]. A matching light must have
        // at least one state.
        TrafficLightStateEntry current = light.states[0];
        foreach (TrafficLightStateEntry state in light.states)
        {
            if (state.time > time)
            {
                break;
            }
            current = state;
        }
        return current.state;
    }

    /// <summary>
    /// Returns the distance between the player positions at the given start and end time.
    /// Missing positions are searched up to three seconds outwards.
    /// </summary>
    /// <param name="startTime">the start time</param>
    /// <param name="endTime">the end time</param>
    /// <returns>the distance, or -1 if a position is missing</returns>
    public float GetPlayerDisplacementBetween(int startTime, int endTime)
    {
        // Each lookup already tries t, t+1 and t-1, and every retry moves one second outward. For
        // startTime 10 this covers 7 to 11. The end side covers endTime-1 to endTime+3.
        int tries = 3;
        BasicEventEntry start = null;
        BasicEventEntry end = null;
        do
        {
            start = GetPlayerMovementAtTime(startTime);
            startTime--;
            tries--;
        } while (start == null && tries > 0);
        tries = 3;
        do
        {
            end = GetPlayerMovementAtTime(endTime);
            endTime++;
            tries--;
        } while (end == null && tries > 0);
        if (start == null || end == null)
        {
            // The value -1 cannot be a real distance, so it marks a missing position.
            return -1f;
        }
        return Vector3.Distance(start.position, end.position);
    }

    /// <summary>
    /// Returns the traffic light with the given name.
    /// </summary>
    /// <param name="name">the name</param>
    /// <returns>the traffic light or null</returns>
    public TrafficLightEntry GetByName(string name)
    {
        foreach (TrafficLightEntry light in trafficLights)
        {
            if (light.name.Equals(name))
            {
                return light;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the latest time a player movement was recorded.
    /// </summary>
    /// <returns>the session time</returns>
    public int GetTotalSessionTime()
    {
        // Returns 0 when there are no movements.
        int latest = 0;
        foreach (BasicEventEntry movement in playerMovements)
        {
            if (latest < movement.time)
            {
                latest = movement.time;
            }
        }
        return latest;
    }

    /// <summary>
    /// Returns the distinct names of all vehicles that moved in the session.
    /// </summary>
    /// <returns>the names</returns>
    public List<string> GetVehiclesActorNames()
    {
        List<string> names = new List<string>();
        foreach (BasicEventEntry movement in vehiclesMovements)
        {
            // Names are kept in the order they are first seen.
            if (!names.Contains(movement.actorName))
            {
                names.Add(movement.actorName);
            }
        }
        return names;
    }
}

/*
 * The evaluation results of one situation.
 */
internal class SituationEvaluaton
{
    public string situationName;
    public List<Vector2> evaluations;
}

/*
 * A single recorded entry of an actor.
 */
internal class BasicEventEntry
{
    public Vector3 position;
    public int nodeID;
    public int time;
    public float rotation;
    public string actorName;
    public string eventData;
}

/*
 * A traffic light, the nodes it affects and its states over time.
 */
internal class TrafficLightEntry
{
    public string name;
    public List<int> affectedNodes = new List<int>();
    public List<TrafficLightStateEntry> states = new List<TrafficLightStateEntry>();
}

/*
 * A part of the trajectory of the player between a start and an end time.
 */
internal class TrajectoryPart
{
    public int sessionID;
    public float startX;
    public float startZ;
    public float endX;
    public float endZ;
    public int startT;
    public int endT;
    public float bikeRot;
    public float camRot;

    public int GetLength()
    {
        return endT - startT;
    }

    /// <summary>
    /// Extends this part by the following part.
    /// </summary>
    /// <param name="after">the following part</param>
    public void CombineWithAfter(TrajectoryPart after)
    {
        // The length is read before endT changes, because it weights this part's own rotation.
        int length = GetLength();
        endT = after.endT;
        endX = after.endX;
        endZ = after.endZ;
        // This is a time-weighted average. 4 s at 10 and 6 s at 20 give (40 + 120) / 10 = 16. If
        // both lengths are 0, the float division gives NaN.
        bikeRot = (bikeRot * length + after.bikeRot * after.GetLength()) / (length + after.GetLength());
        camRot = (camRot * length + after.camRot * after.GetLength()) / (length + after.GetLength());
    }

    /// <summary>
    /// Extends this part by the preceding part.
    /// </summary>
    /// <param name="before">the preceding part</param>
    public void CombineWithBefore(TrajectoryPart before)
    {
        // The length is read before startT changes, because it weights this part's own rotation.
        int length = GetLength();
        startT = before.startT;
        startX = before.startX;
        startZ = before.startZ;
        bikeRot = (bikeRot * length + before.bikeRot * before.GetLength()) / (length + before.GetLength());
        camRot = (camRot * length + before.camRot * before.GetLength()) / (length + before.GetLength());
    }

    /// <summary>
    /// Splits this part in the middle into two parts.
    /// </summary>
    /// <returns>the first and the second half</returns>
    public TrajectoryPart[] Split()
    {
        TrajectoryPart first = new TrajectoryPart();
        first.bikeRot = bikeRot;
        first.camRot = camRot;
        first.sessionID = sessionID;
        first.startT = startT;
        first.startX = startX;
        first.startZ = startZ;

        TrajectoryPart second = new TrajectoryPart();
        second.bikeRot = bikeRot;
        second.camRot = camRot;
        second.sessionID = sessionID;
        second.endT = endT;
        second.endX = endX;
        second.endZ = endZ;

        // Integer division rounds down, and the second half starts one second later, so the halves
        // share no second. For times 0 to 5 this gives 0 to 2 and 3 to 5. Both halves still share
        // the midpoint position.
        int middleT = startT + (endT - startT) / 2;
        float middleX = startX + (endX - startX) / 2f;
        float middleZ = startZ + (endZ - startZ) / 2f;
        first.endT = middleT;
        second.startT = middleT + 1;
        first.endX = second.startX = middleX;
        first.endZ = second.startZ = middleZ;
        return new TrajectoryPart[] { first, second };
    }
}
