/*
 * Flashes a vehicle's blinker lights before a turn at a junction, using the same junction test as
 * the hand signals but with the current edge's graph length as the trigger. blinkState holds 0 for
 * none, 1 for right and -1 for left. Update sets it from intendedTurn and toggles that side's
 * lights every 0.25 seconds. It resets everything once the car is more than 10.5 units from the
 * junction node. WillTurnLeft, WillTurnRight and WillDriveFroward expose blinkState.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (TrafficVehicle))]
public class BlinkerActivator : MonoBehaviour {
    
    private Light[] right;
    private Light[] left;
    private TrafficVehicle vehicle;
    private CompiledGraph graph;
    private bool blinking = false;
    private float blinkTimer = 0.25f;
    private int blinkState = 0;
    private Vector3 startPosition;
    private const float BLINKING_DISTANCE_THRESHOLD = 10.5f;
    // Use this for initialization
    void Start () {
        // Needs four child objects with these exact names, each carrying a Light; index 0 is the
        // back lamp, index 1 the front.
        right = new Light[] {transform.FindChild("BlinkerBR").GetComponent<Light>(),
                             transform.FindChild("BlinkerFR").GetComponent<Light>()};

        left = new Light[] {transform.FindChild("BlinkerBL").GetComponent<Light>(),
                            transform.FindChild("BlinkerFL").GetComponent<Light>()};

        vehicle = GetComponent<TrafficVehicle>();

        graph = GlobalSceneManager.GetGraph();
        StopBlinking();
    }

    public bool WillTurnLeft()
    {
        return (blinkState == -1);
    }

    public bool WillTurnRight()
    {
        return (blinkState == 1);
    }

    public bool WillDriveFroward()
    {
        return !WillTurnLeft() && !WillTurnRight();
    }
	
	// Update is called once per frame
	void Update () {
        if (!blinking)
        {
            if (vehicle.currentEdge != -1 && vehicle.nextEdge != -1)
            {
                List<int> outgoingEdges = graph.GetOutgoingEdges(vehicle.nextNode);
                if (outgoingEdges.Count >= 2 || (outgoingEdges.Count == 1 && !string.IsNullOrEmpty(graph.GetIntersectionGroup(vehicle.nextEdge))))
                {
                    // The signal starts when the whole current edge is shorter than
                    // incomingDetectionThreshold, or when the car has come within it of the goal.
                    if (graph.GetEdgeLength(vehicle.currentEdge) < vehicle.incomingDetectionThreshold ||
                        vehicle.GetDistanceToGoal() < vehicle.incomingDetectionThreshold)
                        
                    {

                        DirectionLabel dir = vehicle.intendedTurn;
                        if (dir == DirectionLabel.Forward)
                        {
                            blinking = false;
                            blinkState = 0;
                            StopBlinking();

                        }
                        else if (dir == DirectionLabel.Right)
                        {
                            blinking = true;
                            blinkState = 1;
                            startPosition = vehicle.nextNodePosition;

                        }
                        else if (dir == DirectionLabel.Left)
                        {
                            blinking = true;
                            blinkState = -1;
                            startPosition = vehicle.nextNodePosition;
                        }
                    }
                }
            }
        }
        else
        {
            if (Vector3.Distance(transform.position, startPosition) > BLINKING_DISTANCE_THRESHOLD)
            { 
                StopBlinking();
                blinking = false;
            }
        }

        // At 60 fps the 0.25-second timer drops below zero on about the 16th frame, so the lights
        // toggle roughly every quarter second, a full on-off cycle about half a second.
        if (blinkState != 0)
        {
            blinkTimer -= Time.deltaTime;
            if (blinkTimer < 0)
            {
                blinkTimer = 0.25f;

                if (blinkState == 1)
                {
                    BlinkRight();
                }
                else if (blinkState == -1)
                {
                    BlinkLeft();
                }
            }
        }
	}

    void BlinkRight()
    {
        SwitchLights(right);
    }

    void BlinkLeft()
    {
        SwitchLights(left);
    }

    void StopBlinking()
    {
        // Clearing blinkState halts the toggle loop in Update and makes WillTurnLeft and
        // WillTurnRight return false.
        blinkState = 0;
        foreach (Light l in right)
        {
            l.enabled = false;
        }
        foreach (Light l in left)
        {
            l.enabled = false;
        }
    }

    /// <summary>
    /// Each lamp is inverted on its own; since StopBlinking turns all off first, the pair in a
    /// group stays in step.
    /// </summary>
    void SwitchLights(Light[] lights)
    {
        foreach (Light l in lights)
        {
            l.enabled = !l.enabled;
        }
    }
}
