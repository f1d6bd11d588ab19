/*
 * Steps a traffic light through the cycle spelled by stateString, one letter per tick, and opens
 * or closes the graph nodes of nodeGroup to match. SwitchState reads the letter (R, Y, G or O),
 * sets state and, except for Y, lastState. It also toggles the lights and emissive mask, reports
 * an event when the letter changes and advances the wrapping tick. Update counts down the tick
 * timer and reapplies node access every frame, with yellow's effect depending on lastState.
 * OpenNodes and CloseNodes share nodesOpen, so the graph is written only on a real change.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrafficLightSystem : MonoBehaviour
{
    public enum TrafficLightState
    {
        red = 0,
        green,
        yellow,
        off
    };

    private TrafficLightState state;
    private TrafficLightState lastState;

    public MeshRenderer lightsRenderer;

    public Texture redMask;
    public Texture yellowMask;
    public Texture greenMask;

    public string nodeGroup;

    /// <summary>
    /// Node ids of nodeGroup, fetched once in Start and reused by every open or close.
    /// </summary>
    private List<int> affectedNodes;

    public float ticksPerSecond = 1f;

    private int currentTick = 0;
    private int numberOfTicks;

    public Light green;
    public Light red;
    public Light yellow;

    public string stateString;

    /// <summary>
    /// Mirrors the last open value written to all affected nodes.
    /// </summary>
    private bool nodesOpen = false;

    private CompiledGraph graph;

    private float tickTimeout;

    private float currentTickTime;

	void Start ()
    {

        // Ticks index into this string, so at least one letter is required.
        if (string.IsNullOrEmpty(stateString))
        {
            throw new Exception("State string cannot be empty");
        }
        // Upper-casing lets lowercase letters match; other letters leave the state unchanged but
        // still use up a tick.
        stateString = stateString.ToUpper();

        graph = GlobalSceneManager.GetGraph();
        affectedNodes = graph.GetGroupNodes(nodeGroup);

        // state still holds its default, red, here, so setting nodesOpen true first forces
        // CloseNodes to really close every group node.
        if (state == TrafficLightState.red)
        {
            nodesOpen = true;
            CloseNodes();
        }
        else if (state == TrafficLightState.green)
        {
            nodesOpen = false;
            OpenNodes();
        }
        currentTick = 0;
        numberOfTicks = stateString.Length;

        //initial event
        char letter = stateString[0];
        // Any first letter other than R, G or O is reported as y.
        string ledStateChar = letter == 'R' ? "r" : (letter == 'G' ? "g" : (letter == 'O' ? "o" : "y"));
        EventReporter.ReportEvent(EventReporter.GetTrafficLightActorName(this), transform.position.x, transform.position.z, 0.0f, ledStateChar);


        // For example, 2 ticks per second gives 0.5 seconds per letter.
        tickTimeout = 1f / ticksPerSecond;
	}


    void Update ()
    {
        // currentTickTime starts at 0, so the first Update switches to letter 0 immediately.
        currentTickTime -= Time.deltaTime;

        if (currentTickTime <= 0f)
        {
            currentTickTime = tickTimeout;
            SwitchState();
        }

        if (state == TrafficLightState.green)
        {
            OpenNodes();
        }
        else if (state == TrafficLightState.red)
        {
            CloseNodes();
        }
        else if (state == TrafficLightState.yellow)
        {

            // Yellow after red keeps nodes closed. Yellow after green queues CloseNodes one second
            // later on each frame, and calls after the first return early. Yellow after off opens
            // nodes.
            if (lastState == TrafficLightState.red)
            {
                //do nothing
            }
            else if (lastState == TrafficLightState.green)
            {
                Invoke("CloseNodes", 1);
            }
            else if (lastState == TrafficLightState.off)
            {
                OpenNodes();
            }
        }
    }

    void OpenNodes()
    {
        // Update calls this every frame, so the early return avoids rewriting every node.
        if (nodesOpen)
        {
            return;
        }

        foreach (int node in affectedNodes)
        {
            graph.SetNodeOpen(node, true);
        }

        nodesOpen = true;
    }

    void CloseNodes()
    {
        if (!nodesOpen)
        {
            return;
        }

        foreach (int node in affectedNodes)
        {
            graph.SetNodeOpen(node, false);
        }
        nodesOpen = false;
    }

    void SwitchState()
    {
        // Y leaves lastState alone, so lastState keeps the last R, G or O.
        if (stateString[currentTick] == 'R')
        {
            lastState = TrafficLightState.red;
            state = TrafficLightState.red;
        }
        else if (stateString[currentTick] == 'Y')
        {
            state = TrafficLightState.yellow;
        }
        else if (stateString[currentTick] == 'G')
        {
            lastState = TrafficLightState.green;
            state = TrafficLightState.green;
        }
        else if (stateString[currentTick] == 'O')
        {
            state = TrafficLightState.off;
            lastState = TrafficLightState.off;
        }

        if (red != null) red.gameObject.SetActive(state == TrafficLightState.red);
        if (green != null) green.gameObject.SetActive(state == TrafficLightState.green);
        if (yellow != null) yellow.gameObject.SetActive(state == TrafficLightState.yellow);

        if (lightsRenderer != null)
        {
            if (state == TrafficLightState.red && redMask != null)
            {
                // Only the second material's _Illum texture shows the lit colour, and off leaves
                // the previous mask in place.
                lightsRenderer.materials[1].SetTexture("_Illum", redMask);
            }
            if (state == TrafficLightState.yellow && yellowMask != null)
            {
                lightsRenderer.materials[1].SetTexture("_Illum", yellowMask);
            }
            if (state == TrafficLightState.green && greenMask != null)
            {
                lightsRenderer.materials[1].SetTexture("_Illum", greenMask);
            }
        }

        // The previous index wraps, so tick 0 compares with the final letter: in "RGY", tick 0
        // compares R with Y and reports.
        int lastTick = currentTick - 1;
        if (lastTick < 0)
        {
            lastTick = numberOfTicks - 1;
        }

        //only report events on state change
        if (stateString[currentTick] != stateString[lastTick])
        {
            char letter = stateString[currentTick];

            string ledStateChar = letter == 'R' ? "r" : (letter == 'G' ? "g" : (letter == 'O' ? "o" : "y"));

            EventReporter.ReportEvent(EventReporter.GetTrafficLightActorName(this), transform.position.x, transform.position.z, 0.0f, ledStateChar);
        }

        currentTick++;

        // After the last letter, the cycle restarts at letter 0.
        if (currentTick == numberOfTicks)
        {
            currentTick = 0;
        }
    }
}
