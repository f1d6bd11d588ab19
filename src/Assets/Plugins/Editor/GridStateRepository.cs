/*
 * Keeps a fixed-size undo/redo history of map snapshots (GridState) and rebuilds the live street
 * grid from any snapshot. Each edit is pushed with addGridState; undo and redo move the current
 * index and call load(GridState), which copies the snapshot's street parts and crossings,
 * reconnects them, destroys the old elements of the Grid's StreetManager and installs the copies.
 * save and load(path) move the current snapshot to and from XML, held in PlayerPrefs for temporary
 * map names or in a file otherwise. Start must run before any other member, because it allocates
 * the history array and builds the XML serializer.
 */
using Assets.Scripts.EditorRoads;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

public class GridStateRepository : MonoBehaviour
{
    /// <summary>
    /// Other scripts pass this name to GameObject.Find to reach the object that carries this
    /// component.
    /// </summary>
    public static string GRID_STATE_REPOSITORY_NAME = "GridStateRepository";

    /// <summary>
    /// Holds up to maxElements snapshots; slots that were never filled stay null.
    /// </summary>
    public GridState[] gridStates;
    public int maxElements;
    private int index;  //current State	
    private int newUpperBound; //used to limit the redo operations, when the user goes back in the history and makes new modifications
    private XmlSerializer serializer;
    private int count;
    /// <summary>
    /// Only used as the lock object for count.
    /// </summary>
    private UnityEngine.Object semaphore = new UnityEngine.Object();
    
    void Start()
    {
        // The array is sized here, so maxElements must be set in the inspector before Start, and
        // init or addGridState called earlier would find no array.
        gridStates = new GridState[maxElements];

        // Lets the RouteElements list hold both subclasses: each item is written as a StreetPart
        // or Crossing element and read back as that concrete type.
        XmlAttributes xmlAttributes = new XmlAttributes();
        XmlElementAttribute streetpartAttribute = new XmlElementAttribute();
        streetpartAttribute.ElementName = "StreetPart";
        streetpartAttribute.Type = typeof(StreetPart);
        XmlElementAttribute crossingAttribute = new XmlElementAttribute();
        crossingAttribute.ElementName = "Crossing";
        crossingAttribute.Type = typeof(Crossing);

        xmlAttributes.XmlElements.Add(streetpartAttribute);
        xmlAttributes.XmlElements.Add(crossingAttribute);

        XmlAttributeOverrides attributeOverrides = new XmlAttributeOverrides();
        attributeOverrides.Add(typeof(GridState), "RouteElements", xmlAttributes);

        serializer = new XmlSerializer(typeof(GridState), attributeOverrides);
    }

    /// <summary>
    /// Fills the current slot, which is 0 on a fresh repository, without moving index or
    /// newUpperBound.
    /// </summary>
    public void init(GridState first)
    {
        gridStates[index] = first;
    }

    /// <summary>
    /// Out-of-range indexes return null instead of throwing; in-range slots that were never filled
    /// also return null.
    /// </summary>
    public GridState getGridState(int i)
    {
        if (maxElements > i && i >= 0)
        {                        
            return gridStates[i];
        }
        else return null;        
    }

    public GridState getCurrentGridState()
    {
        return gridStates[index];
    }

    /// <summary>
    /// This is used to add a new state. It also reorders the history if user goes back in the history (by the undo) and makes
    /// changes to the map
    /// </summary>
    /// <param name="after"></param>
    public void addGridState(GridState after)
    {

        // While there is room, the new state goes in the next slot and overwrites whatever redo
        // history was there, e.g. index 3 becomes 4 and slot 4 is replaced.
        if (index < (maxElements - 1))
        {
            index++;
            gridStates[index] = after;

        }
        else
        {
            // The history is full, so every state shifts one slot toward 0 and the oldest is
            // dropped; with maxElements 10 the old slot 1 becomes slot 0 and the new state lands
            // in slot 9 while index stays 9.
            GridState[] new_states = new GridState[maxElements];
            for (int i = 0; i < maxElements - 1; i++)
            {
                new_states[i] = gridStates[i + 1];
            }
            new_states[maxElements - 1] = after;
            gridStates = new_states;
        }

        // Redo can never pass the state just added, even if later slots still hold states from
        // before an undo.
        newUpperBound = index;

    }
    /// <summary>
    /// This takes us forward in the history only if it exists, if it doesn't exist it returns last one in the history.
    /// </summary>
    public void redo()
    {
        // In both clamped cases the index goes back without calling load, so redo at the newest
        // state leaves the grid unchanged; e.g. with newUpperBound 4 and index 4, index goes to 5
        // and is set back to 4.
        index++;
        if (index > maxElements - 1)
        {
            index = maxElements - 1;
        }
        else if (index > newUpperBound)
        {
            index = newUpperBound;
        }
        else
        {
            load(gridStates[index]);
        }
    }

    /// <summary>
    /// This takes us backward in the history, but not totally - ex. at most 10 steps.
    /// </summary>
    public void undo()
    {
        // At slot 0 the index is restored to 0 and nothing is reloaded.
        index--;

        if (index < 0)
        {
            index = 0;
        }
        else
        {
            load(gridStates[index]);
        }

    }

    /// <summary>
    /// Rebuilds the grid from a snapshot using copies, so the snapshot kept in the history is not
    /// turned into the live objects. Crossing fillers are merged into the element list for the
    /// rebuild and split out again at the end.
    /// </summary>
    public void load(GridState toLoad)
    {
        // Collects the copies; a crossing already copied for one street part is found here and
        // reused, so every street part touching it joins the same copy.
        List<RouteElement> loadedRouteElements = new List<RouteElement>();
        List<RouteElement> elements = toLoad.RouteElements;
        
        // elements is the snapshot's own RouteElements list, so the fillers are added to it here
        // and removed again below.
        foreach (StreetPart streetPart in toLoad.CrossingFillers)
        {
            elements.Add(streetPart);
        }

        foreach (RouteElement element in elements)
        {
            if (element is StreetPart)
            {
                StreetPart streetPart = element as StreetPart;
                // Lower, Upper and Direction are taken from the original after copy(), so the
                // lookups below can match the original crossings against the copies already made.
                StreetPart copiedStreetPart = streetPart.copy() as StreetPart;
                copiedStreetPart.Lower = streetPart.Lower;
                copiedStreetPart.Upper = streetPart.Upper;
                copiedStreetPart.Direction = streetPart.Direction;

                if (copiedStreetPart.Lower != null)
                {
                    // The false/true argument of addStreetPart tells the crossing whether the part
                    // is attached at its lower or its upper end.
                    if (loadedRouteElements.Contains(copiedStreetPart.Lower))
                    {
                        Crossing crossing = loadedRouteElements[loadedRouteElements.IndexOf(copiedStreetPart.Lower)] as Crossing;
                        crossing.addStreetPart(copiedStreetPart, false);
                    }
                    else
                    {
                        Crossing newCrossing = copiedStreetPart.Lower.copy() as Crossing;
                        newCrossing.addStreetPart(copiedStreetPart, false);
                        loadedRouteElements.Add(newCrossing);
                    }
                }
                if (copiedStreetPart.Upper != null)
                {
                    if (loadedRouteElements.Contains(copiedStreetPart.Upper))
                    {
                        Crossing crossing = loadedRouteElements[loadedRouteElements.IndexOf(copiedStreetPart.Upper)] as Crossing;
                        crossing.addStreetPart(copiedStreetPart, true);
                    }
                    else
                    {
                        Crossing newCrossing = copiedStreetPart.Upper.copy() as Crossing;
                        newCrossing.addStreetPart(copiedStreetPart, true);
                        loadedRouteElements.Add(newCrossing);
                    }
                }
                
                // The street part is added after its crossings, so a crossing met later in the
                // list is seen as already copied and is not copied twice.
                loadedRouteElements.Add(copiedStreetPart);


            }
            else
            {
                Crossing crossing = element as Crossing;
                // A crossing with no street part attached is copied only if no street part has
                // already brought in its copy.
                if (!loadedRouteElements.Contains(crossing))
                {
                    Crossing crossingCopy = crossing.copy() as Crossing;
                    loadedRouteElements.Add(crossingCopy);
                }
            }
        }
        //Clean grid
        {
            // Every element currently on the grid is destroyed before the copies replace the
            // StreetManager list.
            List<RouteElement> RouteElements = GameObject.Find("Grid").GetComponent<StreetManager>().RouteElements;

            foreach (RouteElement element in RouteElements)
                element.destroy();

            // Takes the fillers added above back out of the snapshot's RouteElements.
            foreach (StreetPart streetPart in toLoad.CrossingFillers)
            {
                elements.Remove(streetPart);
            }

            // The list given to StreetManager is the same object that RemoveAll changes below, so
            // the manager's list ends up without the fillers.
            GameObject.Find("Grid").GetComponent<StreetManager>().RouteElements = loadedRouteElements;
            //update new Route elements
            foreach (RouteElement element in loadedRouteElements)
                element.update();
            // the fillers, drawn with them, stay the map's fillers and not route elements
            StreetManager streetManager = GameObject.Find("Grid").GetComponent<StreetManager>();
            // A filler is recognised by its StreetID matching one of the manager's filler, corner
            // or external corner ids.
            toLoad.CrossingFillers = loadedRouteElements.OfType<StreetPart>().Where(p => p.StreetID == streetManager.fillerStreetID || p.StreetID == streetManager.cornerStreetID || p.StreetID == streetManager.externalCornerStreetID).ToList();
            loadedRouteElements.RemoveAll(e => toLoad.CrossingFillers.Contains(e as StreetPart));
        }
     }

    /// <summary>
    /// Property zero based indexing - a pointer to the current state position in the gridStates.
    /// </summary>
    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    /// <summary>
    /// Serializes the current snapshot. The map name is the last path segment up to its first dot,
    /// e.g. "maps/city.v2.xml" gives "city".
    /// </summary>
    public void save(string path)
    {
        IncreaseSemaphore();

        String[] fields = path.Split("/".ToCharArray());
        if (fields.Length > 0)
        {
            string name = fields[fields.Length - 1].Split(".".ToCharArray())[0];

            UnityEngine.Object.FindObjectOfType<EditorModeManager>().SetMapName(name);


            // Only a map saved to a real file gets a new area name, built as player name, a dot
            // and the map name; temporary maps keep the area name they already have.
            if (MapKey(path) == null)
            {
                EditorModeManager editorModeManager = UnityEngine.Object.FindObjectOfType<EditorModeManager>();
                editorModeManager.areaName = editorModeManager.GetPlayerName() + "." + name;
                this.getCurrentGridState().AreaName = editorModeManager.areaName;
            }
        }

        // The XML is written to a string first, so the same text can go either to PlayerPrefs or
        // to the file.
        var sb = new StringBuilder();
        var writer = new StringWriter(sb);
        serializer.Serialize(writer, getCurrentGridState());
        writer.Flush();
        writer.Close();
        if (MapKey(path) != null) PlayerPrefs.SetString(MapKey(path), sb.ToString()); else File.WriteAllText(path, sb.ToString());
        DecreaseSemaphore();
    }

    

    /// <summary>
    /// Reads a map saved by save, puts it into the current history slot and rebuilds the grid from
    /// it.
    /// </summary>
    public void load(String path)
    {
        IncreaseSemaphore();
        if (Application.loadedLevel == UnityEngine.Object.FindObjectOfType<EditorModeManager>().drawStreetsMapIndex)
        {
            //destroy current grid first
            Transform grid = GameObject.Find("Grid").transform;
            // Object.Destroy is deferred to the end of the frame, so the children keep their
            // indexes while this loop walks them.
            int g = 0;
            for (g = 0; g < grid.childCount; g++)
                UnityEngine.Object.Destroy(grid.GetChild(g).gameObject);
        }

        // A temporary key that was never stored yields an empty string.
        string mapXml = MapKey(path) != null ? PlayerPrefs.GetString(MapKey(path), String.Empty) : File.ReadAllText(path);
        var reader = new StringReader(mapXml);
        GridState gridState = serializer.Deserialize(reader) as GridState;
        // Stepping back before addGridState makes the loaded state replace the current slot: index
        // 3 becomes 2, then addGridState writes slot 3. At index 0 it becomes -1 and the state
        // goes to slot 0.
        this.index--;
        this.addGridState(gridState);
        this.load(gridState);
        
        String[] fields = path.Split("/".ToCharArray());
        if (fields.Length > 0)
        {
            string name = fields[fields.Length - 1].Split(".".ToCharArray())[0];
            
            UnityEngine.Object.FindObjectOfType<EditorModeManager>().SetMapName(name);
            
            EditorModeManager editorModeManager = UnityEngine.Object.FindObjectOfType<EditorModeManager>();
            // Unlike save, the area name is taken from the loaded snapshot.
            editorModeManager.areaName = this.getCurrentGridState().AreaName;

        }
        DecreaseSemaphore();
    }

    // the temporary maps (mode switches, undo levels) are kept in prefs, one for each name; others are files
    private static string MapKey(string path)
    {
        string file = Path.GetFileName(path);
        // An empty file name maps to "TmpMap". A name starting with TEMP_FILE_NAME maps to
        // "TmpMap" plus the name with that prefix removed, e.g. TEMP_FILE_NAME + "2.xml" gives
        // "TmpMap2.xml". Any other name returns null, which callers treat as a file path.
        return file.Length == 0 || file.StartsWith(EditorModeManager.TEMP_FILE_NAME) ? "TmpMap" + file.Replace(EditorModeManager.TEMP_FILE_NAME, "") : null;
    }

    /// <summary>
    /// Loads the map, then sets up traffic signs and street colliders for the editor mode being
    /// entered; a mode matching none of the branches changes neither.
    /// </summary>
    public void load(String path, int editorMode)
    {
        load(path);

        if (editorMode == EditorModeManager.DRAW_STREETS)
        {
            DisableStreetColliders();
        }
        else if (editorMode == (int)EditorModes.DrawStreets)
        {
            this.DeserializeTrafficSigns();
					DisableStreetColliders();
        }
        else if (editorMode == (int)EditorModes.DrawTrafficSigns)
        {
            this.DeserializeTrafficSignStaticIcons();
            this.EnableStreetColliders();
        }
        else if (editorMode == (int)EditorModes.EvaluateMap)
        {
            this.DeserializeTrafficSignStaticIcons();
            this.EnableStreetColliders();
        }
        else if (editorMode == (int)EditorModes.PlayGame)
        {
            this.DeserializeTrafficSignStaticIcons();
            DisableStreetColliders();
        }
        else if (editorMode == (int)EditorModes.PlayerGame)
        {
            EnableStreetColliders();
        }

    }

    /// <summary>
    /// The signs are copied out before the state's list is cleared, so each one can still be handed
    /// to TrafficSignPlaceHolder.Deserialize.
    /// </summary>
    private void DeserializeTrafficSigns()
    {
        List<TrafficSign> trafficSigns = new List<TrafficSign>();
        foreach (TrafficSign trafficSign in this.getCurrentGridState().TrafficSigns)
        {
            trafficSigns.Add(trafficSign);
        }
        this.getCurrentGridState().TrafficSigns.Clear();
        foreach (TrafficSign trafficSign in trafficSigns)
            TrafficSignPlaceHolder.Deserialize(trafficSign);


        TrafficSignList.UpdateStateList();
    }

    /// <summary>
    /// Unlike DeserializeTrafficSigns, this leaves the state's sign list untouched.
    /// </summary>
    private void DeserializeTrafficSignStaticIcons()
    {
        TrafficSignStaticIconBuilder signBuilder = UnityEngine.Object.FindObjectOfType<TrafficSignStaticIconBuilder>();
        foreach (TrafficSign trafficSign in this.getCurrentGridState().TrafficSigns)
        {
            signBuilder.DeSerialize(trafficSign);
        }

    }


    /// <summary>
    /// A street object without a collider is given a MeshCollider, so after this every object
    /// tagged Street has one.
    /// </summary>
    public void EnableStreetColliders()
    {
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Street"))
        {
            if (go.GetComponent<Collider>() != null)
            {
                go.GetComponent<Collider>().enabled = true;
            }
            else
                go.AddComponent<MeshCollider>();
        }
    }

    /// <summary>
    /// Objects that have no collider are left as they are.
    /// </summary>
    public void DisableStreetColliders()
    {
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Street"))
        {
            if (go.GetComponent<Collider>() != null)
            {
                go.GetComponent<Collider>().enabled = false;
            }


        }

    }

    /// <summary>
    /// The counter is changed only inside the lock on semaphore.
    /// </summary>
    private void IncreaseSemaphore()
    {
        lock (semaphore)
        {
            count++;
        }
    }

    private void DecreaseSemaphore()
    {
        lock (semaphore)
        {
            count--;
        }
    }
}
