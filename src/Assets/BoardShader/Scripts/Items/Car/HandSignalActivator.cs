/*
 * Drives a driver model's Animator from its TrafficVehicle's route: a head-check layer near
 * intersections and right or left hand signals before a turn. Each Update reads the vehicle's
 * current and next edge and node from the shared CompiledGraph and raises a signal once close to a
 * junction. It clears the signal after the car moves more than 10.5 units from the node it was
 * approaching. WillTurnRight, WillTurnLeft and WillDriveForward read the Animator bools back for
 * other code.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (TrafficVehicle))]
public class HandSignalActivator : MonoBehaviour {
    
    private bool signaling = false;
    private CompiledGraph graph;
    private Vector3 startPosition;
    private const float SIGNALIING_DISTANCE_THRESHOLD = 10.5f;

    private Animator anim;
    private TrafficVehicle vehicle;

    void Start () {
        graph = GlobalSceneManager.GetGraph();
        anim = GetComponent<Animator>();
        vehicle = GetComponent<TrafficVehicle>();
        StopSignaling();
    }
    private int lookingState = Animator.StringToHash("Head Layer.looking_right_left_back");
    void Update () {

        // Layer 1 is faded out whenever it is not in the head-check state; the next block sets it
        // again in the same frame while its condition holds.
        if (anim.GetCurrentAnimatorStateInfo(1).nameHash != lookingState)
        {
            anim.SetLayerWeight(1, 0);
            anim.SetBool("CheckLeftAndRight", false);
        }

        if (vehicle.stopDistance != -1 && vehicle.currentEdge != -1 && vehicle.nextNode != -1 && vehicle.nextEdge != -1 &&
            graph.GetOutgoingEdges(vehicle.nextNode).Count > 1 && !string.IsNullOrEmpty(graph.GetIntersectionGroup(vehicle.nextEdge)) &&
            vehicle.GetDistanceToGoal() < vehicle.incomingDetectionThreshold)
        {
            anim.SetLayerWeight(1, 1);
            anim.SetBool("CheckLeftAndRight", true);

        }
        if (!signaling && vehicle.currentEdge != -1)
        {
            if (vehicle.currentEdge != -1 && vehicle.nextEdge != -1)
            {
                 List<int> outgoingEdges = graph.GetOutgoingEdges(vehicle.nextNode);

                if (outgoingEdges.Count >= 2 || (outgoingEdges.Count == 1 && !string.IsNullOrEmpty(graph.GetIntersectionGroup(vehicle.nextEdge))))
                {
                    // Edges shorter than 10 units signal at once; longer ones only within
                    // incomingDetectionThreshold of the goal.
                    if (vehicle.currentEdgeLength < 10 ||
                        vehicle.GetDistanceToGoal() < vehicle.incomingDetectionThreshold)
                    {

                        DirectionLabel dir = vehicle.intendedTurn;
                        if (dir == DirectionLabel.Forward)
                        {
                            signaling = false;
                            StopSignaling();
                        }
                        else if (dir == DirectionLabel.Right)
                        {
                            signaling = true;

                            anim.SetBool("RightSignal", true);

                            // The junction node becomes the anchor for clearing the signal below.
                            startPosition = vehicle.nextNodePosition;

                        }
                        else if (dir == DirectionLabel.Left)
                        {
                            signaling = true;
                            anim.SetBool("LeftSignal", true);
                            startPosition = vehicle.nextNodePosition;
                        }
                    }
                }
            }
        }
        else
        {
            // Also reached when not signaling and currentEdge is -1, where the last stored anchor
            // decides.
            if (Vector3.Distance(transform.position, startPosition) > SIGNALIING_DISTANCE_THRESHOLD)
            {
                StopSignaling();
                signaling = false;
            }
        }
    }

    /// <summary>
    /// Reflects whatever Update last set in the Animator, not the vehicle's intendedTurn directly.
    /// </summary>
    public bool WillTurnRight()
    {
        return anim.GetBool("RightSignal");
    }

    public bool WillTurnLeft()
    {
        return anim.GetBool("LeftSignal");
    }

    public bool WillDriveForward()
    {
        return (!WillTurnRight() && !WillTurnLeft());
    }

    void StopSignaling()
    {
        anim.SetBool("RightSignal", false);
        anim.SetBool("LeftSignal", false);
    }
}
