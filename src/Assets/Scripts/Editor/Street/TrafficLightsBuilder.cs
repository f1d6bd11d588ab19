/*
 * Creates traffic light buttons in the scene when it starts. Crossing edges get one light for each
 * distinct start point, and each edge where traffic enters an intersection group from an edge
 * outside any group gets a light too. Each light is parented under this object and linked to the
 * TrafficLightEditorsManager on this object. Its world position is stored in its properties, and
 * its hover messages are pointed at the two tooltip objects. After both builders run, stored light
 * records in the repository's current grid state that match no light in the scene by x and y are
 * dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficLightsBuilder : MonoBehaviour
{
    public GameObject trafficLightPrefab;
    public GameObject zebraTrafficLightPrefab;
    public Material zebraOn;
    public Material zebraOff;
    public GameObject enableTLTooltip;
    public GameObject configureTooltip;

    void Start()
    {
        BuildCrossingTrafficLights();
        BuildZebraTrafficLights();
        // This must run after both builders, because it compares the stored records with every
        // TrafficLightButton present at that moment, including the ones just created.
        CleanRemovedLightsFromState();
    }

    void BuildCrossingTrafficLights()
    {
        // Lights made in this pass. Crossing edges whose start point lands on the same x and y
        // share one of these lights instead of stacking a new one.
        List<GameObject> addedObjects = new List<GameObject>();
        GridStateRepository repository = FindObjectOfType<GridStateRepository>();

        foreach (CrossingEdge edge in FindObjectsOfType<CrossingEdge>())
        {
            Vector3 startNode = edge.properties.startNode;
            EditorEdge previus = null;
            EditorEdge[] editorEdges = FindObjectsOfType<EditorEdge>();
            foreach (EditorEdge other in editorEdges)
            {
                // Finds the first editor edge whose goal equals the crossing's start node exactly.
                // The next step then moves one more edge back from it.
                if (other.properties.goal == edge.properties.startNode)
                {
                    previus = other;
                    break;
                }
            }

            previus = previus != null ? previus.FindPrevius(editorEdges) : null;
            if (previus != null && !string.IsNullOrEmpty(previus.properties.intersectionGroup))
            {
                // When the edge two steps back is in a group whose name starts with "CZ", the
                // light moves to that edge's start. The z value is zeroed and then shifted by -1,
                // so a start of (4, 7, 0.3) becomes (4, 7, -1).
                if (previus.properties.intersectionGroup.StartsWith("CZ"))
                {
                    startNode = previus.properties.start;
                    startNode.z = 0;
                    startNode += new Vector3(0, 0, -1);
                }
            }


            bool alreadyExists = false;
            foreach(GameObject go in addedObjects)
            {
                // Matching ignores z and uses exact float equality, so two crossings share a light
                // only when x and y agree exactly. The shared light just gains this edge in
                // attachedEdges.
                if (go.transform.position.x == startNode.x)
                {
                    if (go.transform.position.y == startNode.y)
                    {
                        alreadyExists = true;
                        go.GetComponent<TrafficLightButton>().attachedEdges.Add(edge);
                        break;
                    }
                }
            }
            if (!alreadyExists)
            {
                GameObject go = Instantiate(trafficLightPrefab, startNode, Quaternion.identity * Quaternion.Euler(0, 180, 0));
                go.transform.localPosition = startNode;
                go.GetComponent<TrafficLightButton>().manager = GetComponent<TrafficLightEditorsManager>();
                go.GetComponent<TrafficLightButton>().attachedEdges.Add(edge);
                // The position is read while the object still has no parent, so local and world
                // values coincide. This x/y pair is the key that CleanRemovedLightsFromState
                // compares with the stored records.
                go.GetComponent<TrafficLightButton>().properties.position = go.transform.position;
                go.transform.parent = this.transform;
                addedObjects.Add(go);
                ActionListener ownListener = go.GetComponent<ActionListener>();
                // Points the first custom message of the root's MouseExited and MouseStayed
                // listeners at the enable tooltip, so each such listener needs at least one custom
                // message. The first child's listeners are then pointed at the configure tooltip
                // the same way.
                foreach(MouseActionListener l in ownListener.monitoredMouseActions)
                {
                    if (l.eventType == MouseActionType.MouseExited || l.eventType == MouseActionType.MouseStayed)
                    {
                        l.customMessages[0].target = this.enableTLTooltip;
                    }
                }

                ownListener = go.transform.GetChild(0).GetComponent<ActionListener>();
                foreach (MouseActionListener l in ownListener.monitoredMouseActions)
                {
                    if (l.eventType == MouseActionType.MouseExited || l.eventType == MouseActionType.MouseStayed)
                    {
                        l.customMessages[0].target = this.configureTooltip;
                    }
                }
            }       

            // Hides the crossing edge's own renderer and those of its children, whether a new
            // light was made or an existing one was reused.
            Renderer[] rs = edge.GetComponentsInChildren<Renderer>();
            foreach(Renderer r in rs)
            {
                r.enabled = false;
            }
        }
    }

    void BuildZebraTrafficLights()
    {
        // Gets all edges from grid
        EditorEdge[] allEdges = FindObjectsOfType<EditorEdge>();
        foreach (EditorEdge edge in allEdges)
        {
            // Finds out if there is an incoming traffic edge to this edge
            EditorEdge previus = edge.FindPrevius(allEdges);

            // Logging only. For an edge in an intersection group with no previous edge, it prints
            // every edge whose goal lies within 1 unit of this edge's start, and it changes no
            // state.
            if (!string.IsNullOrEmpty(edge.properties.intersectionGroup) && previus == null)
            {
                print("My Start = " + edge.properties.start);

                foreach (EditorEdge candidate in FindObjectsOfType<EditorEdge>())
                {
                    if (Vector3.Distance(candidate.properties.goal, edge.properties.start) < 1f)
                    {
                        print("Possible incoming " + candidate.name + " Position" + candidate.properties.goal);
                    }
                }
            }

            // Is it an incoming traffic edge that does not contains cars nor bicycles?
            // Then it is a zebra traffic light.
            bool isZebraLight = !string.IsNullOrEmpty(edge.properties.intersectionGroup) && previus != null &&
                string.IsNullOrEmpty(previus.properties.intersectionGroup);
            // An entry edge that carries cars or bicycles counts only when its group name starts
            // with "ZE". An entry edge with neither counts whatever its group is named.
            if (isZebraLight && (edge.properties.cars || edge.properties.bicycles))
            {
                isZebraLight = edge.properties.intersectionGroup.StartsWith("ZE");
            }

            if (isZebraLight)
            {
                EditorEdge crossingEdge;
                bool pedestrians = false;
                // For pedestrian edges the walk starts at the following edge, or at this edge when
                // none follows. It keeps advancing while the next edge is still in a group. For A
                // (grouped) -> B -> C (grouped) -> D (ungrouped), it stops at C and the light sits
                // at C's goal.
                if (edge.properties.pedestrians)
                {
                    crossingEdge = edge.FindNext(allEdges) != null ? edge.FindNext(allEdges) : edge;
                    while(crossingEdge != null && crossingEdge.FindNext(allEdges) != null && 
                        !string.IsNullOrEmpty(crossingEdge.FindNext(allEdges).properties.intersectionGroup))
                    {
                        crossingEdge = crossingEdge.FindNext(allEdges);
                    }

                    pedestrians = true;
                }
                else
                {
                    // This is the ungrouped edge leading in, which isZebraLight already required
                    // to be non-null, so the light sits where traffic reaches the group.
                    crossingEdge = edge.FindPrevius(allEdges);
                }

                Vector3 startNode = crossingEdge.properties.goal;
                // The depth is forced to -1 whatever the goal's z is.
                startNode.z = -1;

                // Unlike crossing lights, there is no check for an existing light at the same
                // point. The edge goes into attachedEditorEdges rather than attachedEdges.
                GameObject go = Instantiate(trafficLightPrefab, startNode, Quaternion.identity * Quaternion.Euler(0, 180, 0));
                go.transform.localPosition = startNode;
                go.GetComponent<TrafficLightButton>().manager = GetComponent<TrafficLightEditorsManager>();
                go.GetComponent<TrafficLightButton>().attachedEditorEdges.Add(edge);
                go.transform.parent = this.transform;

                // Changing material for pedestrian lights
                if (pedestrians)
                {
                    // Only pedestrian lights swap their on/off materials for the zebra pair. The
                    // others keep the prefab's materials.
                    TextureSwitcher sw = go.GetComponent<TextureSwitcher>();
                    sw.switchedOnMaterial = zebraOn;
                    sw.switchedOffMaterial = zebraOff;
                }

                go.GetComponent<TrafficLightButton>().properties.position = go.transform.position;

                // Changing tooltip messages
                ActionListener al = go.GetComponent<ActionListener>();
                // Same tooltip retargeting as for crossing lights: the root's listeners go to the
                // enable tooltip and the first child's listeners go to the configure tooltip.
                foreach (MouseActionListener l in al.monitoredMouseActions)
                {
                    if (l.eventType == MouseActionType.MouseExited || l.eventType == MouseActionType.MouseStayed)
                    {
                        l.customMessages[0].target = this.enableTLTooltip;
                    }
                }

                al = go.transform.GetChild(0).GetComponent<ActionListener>();
                foreach (MouseActionListener l in al.monitoredMouseActions)
                {
                    if (l.eventType == MouseActionType.MouseExited || l.eventType == MouseActionType.MouseStayed)
                    {
                        l.customMessages[0].target = this.configureTooltip;
                    }
                }
            }
        }
    }

    void CleanRemovedLightsFromState()
    {
        GridStateRepository repository = FindObjectOfType<GridStateRepository>();
        List<TrafficLightProperties> lightsToRemove = new List<TrafficLightProperties>();
        TrafficLightButton[] lites = FindObjectsOfType<TrafficLightButton>();
        // The first pass only collects records with no TrafficLightButton at the same x and y,
        // using exact equality and ignoring z. Removal waits for a second pass, because removing
        // from TrafficLights while foreach enumerates it would throw.
        foreach (TrafficLightProperties tlp in repository.getCurrentGridState().TrafficLights)
        {
            bool addIt = true;
            foreach (TrafficLightButton tlb in lites)
            {
                if (tlb.properties.position.x == tlp.position.x)
                {
                    if (tlb.properties.position.y == tlp.position.y)
                    {
                        addIt = false;
                        break;
                    }
                }
            }

            if (addIt)
            {
                lightsToRemove.Add(tlp);
            }
        }

        foreach (TrafficLightProperties tlp in lightsToRemove)
        {
            // Each collected record removes the first stored record at the same x and y. Every
            // duplicate at an unmatched point was collected, so all of them go.
            for (int i = 0; i < repository.getCurrentGridState().TrafficLights.Count; i++)
            {
                TrafficLightProperties other = repository.getCurrentGridState().TrafficLights[i];
                if (other.position.x == tlp.position.x)
                {
                    if (other.position.y == tlp.position.y)
                    {
                        repository.getCurrentGridState().TrafficLights.Remove(other);
                        break;
                    }
                }
            }
        }

    }
}
