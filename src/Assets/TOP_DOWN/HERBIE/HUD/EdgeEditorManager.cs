/*
 * Edits the properties of selected road edges and keeps the HUD in step with them. Selection
 * methods fill a list of EditorEdge objects and call OnSelectionChanged. That method grows the
 * selection along edges chained end to start, sets each on/off switcher pair and the speed text
 * from the first edge, and clears any pair whose value differs across the set. Property commands
 * save an undo state when something is selected, change every selected edge, and call
 * OnPropertiesUpdate, which writes the changes into the current grid state and refreshes every
 * edge.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EdgeEditorManager : MonoBehaviour {

    public HUDBinaryStateSwitcher carsOn;
    public HUDBinaryStateSwitcher carsOff;
    public HUDBinaryStateSwitcher largeVehiclesOn;
    public HUDBinaryStateSwitcher largeVehiclesOff;

    public HUDBinaryStateSwitcher bicyclesOn;
    public HUDBinaryStateSwitcher bicyclesOff;

    public HUDBinaryStateSwitcher tramsOn;
    public HUDBinaryStateSwitcher tramsOff;

    public TextMesh maxSpeedText;

    /// <summary>
    /// OnSelectionChanged replaces this list with the expanded one, so it can hold edges that were
    /// never clicked directly.
    /// </summary>
    private List<EditorEdge> selection;
    /// <summary>
    /// Cache filled by GetAllEdges. Several methods declare a local named all that hides this
    /// field.
    /// </summary>
    private EditorEdge[] all;

    private GridStateRepository rep;

    private EditorModeManager editorManager;

	// Use this for initialization
	void Start () {
        selection = new List<EditorEdge>();
        rep = FindObjectOfType<GridStateRepository>();

        // Runs once with an empty selection, so every switcher starts off and the speed text shows
        // N/A.
        OnSelectionChanged();

        editorManager = FindObjectOfType<EditorModeManager>();
	}


    // Update is called once per frame
    void Update()
    {
        // GetKey rather than GetKeyDown, so SelectAll runs again on every frame that Ctrl+A is
        // held.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKey(KeyCode.A))
            {
                SelectAll();
            }
        }
    }

    public void SetSelected(EditorEdge edge)
    {
        selection.Clear();
        selection.Add(edge);

        OnSelectionChanged(); 
    }

    /// <summary>
    /// Non-editable edges are skipped without notice. Duplicates are not checked, so adding an edge
    /// twice lists it twice.
    /// </summary>
    public void AddToSelection(EditorEdge edge, bool fireEvent)
    {
        if(edge.Editable)
            selection.Add(edge);
        if (fireEvent)
            OnSelectionChanged();
    }

    public void RemoveFromSelection(EditorEdge edge, bool fireEvent)
    {
        // List.Remove drops only the first occurrence of the edge.
        selection.Remove(edge);

        edge.UpdateEdge();
        
        // Removes the edges chained forward and backward from this one, reversing the expansion
        // that OnSelectionChanged applies.
        ExpandDeselctionThroughZebraCrossings(edge);

        if (fireEvent)
            OnSelectionChanged();
    }

    public bool IsSelected(EditorEdge edge)
    {
        return selection.Contains(edge);
    }
    
    public bool NoneSelected()
    {
        return GetSelected().Length == 0;
    }

    public EditorEdge[] GetSelected()
    {
        return selection.ToArray();
    }

    /// <summary>
    /// The selection is emptied before each edge's view is refreshed, so every edge is drawn as
    /// unselected. OnSelectionChanged then takes its empty branch and resets the switchers.
    /// </summary>
    public void ClearSelection()
    {
        selection.Clear();

        EditorEdge[] all = GetAllEdges();

        foreach (EditorEdge ed in all)
            ed.UpdateView();

        OnSelectionChanged();

    }

    public void SelectAll()
    {
        // Edges are added with fireEvent false so the HUD is worked out once at the end instead of
        // once per edge.
        ClearSelection();
        EditorEdge[] all = GetAllEdges();

        foreach (EditorEdge e in all)
            AddToSelection(e, false);

        OnSelectionChanged();
    }

    public void SelectAllLargeVehicles()
    {
        ClearSelection();
        EditorEdge[] all = GetAllEdges();

        for (int i = 0; i < all.Length; i++)
        {
            EditorEdge e = all[i];
            if (e.properties.largeVehicles)
            {
                AddToSelection(e, false);
            }
        }
        OnSelectionChanged();
    }

    public void SelectAllTrams()
    {
        ClearSelection();
        EditorEdge[] all = GetAllEdges();

        for (int i = 0; i < all.Length; i++)
        {
            EditorEdge e = all[i];
            if (e.properties.trams)
            {
                AddToSelection(e, false);
            }
        }
        OnSelectionChanged();
    }

    public void IncreaseMaxSpeed()
    {
        if (NoneSelected())
            return;

        EditorEdge[] set = GetSelected();
        // The undo snapshot is taken before any speed changes.
        if(editorManager != null)
            editorManager.SaveUndoState();

        // If every selected edge has the same speed, each goes up by 5 (e.g. 30 becomes 35). A
        // mixed selection is first set to 30 instead.
        if (HaveSameSpeed(set))
        {
            // increment by five kph.
            foreach (EditorEdge e in set)
            {
                e.properties.maxSpeed += 5;
            }
        }
        // reset to 30
        else
        {
            foreach (EditorEdge e in set)
            {
                e.properties.maxSpeed = 30;
            }
        }

        // Shows the first edge's new speed, cut to an integer.
        maxSpeedText.text = ((int)set[0].properties.maxSpeed).ToString();
        OnPropertiesUpdate();
    }

    public void DecreaseMaxSpeed()
    {
        if (NoneSelected())
            return;

        EditorEdge[] set = GetSelected();
        if(editorManager != null)
            editorManager.SaveUndoState();

        // Goes down only when the shared speed is at least 10, so 5 is the lowest value reachable;
        // e.g. 10 becomes 5, and 5 then stays 5. A mixed selection is set to 30.
        if (HaveSameSpeed(set))
        {
            // decrement by five kph.
            if (set[0].properties.maxSpeed >= 10)
            {
                foreach (EditorEdge e in set)
                {
                    e.properties.maxSpeed -= 5;
                }
            }
        }
        //reset to 30
        else
        {
            foreach (EditorEdge e in set)
            {
                e.properties.maxSpeed = 30;
            }
        }
         maxSpeedText.text = ((int)set[0].properties.maxSpeed).ToString();
        OnPropertiesUpdate(); 
    }

    /// <summary>
    /// Compares every speed with the first one using exact float equality. It reads set[0], so
    /// callers make sure the selection is not empty first.
    /// </summary>
    private bool HaveSameSpeed(EditorEdge[] set)
    {
        bool result = true;
        float lastCheck = set[0].properties.maxSpeed;
        foreach (EditorEdge e in set)
        {
            if (e.properties.maxSpeed != lastCheck)
            {
                result = false;
                break;
            }
        }
        return result;
    }

    public void SelectAllCars()
    {
        ClearSelection();
        EditorEdge[] all = GetAllEdges();

        for (int i = 0; i < all.Length; i++)
        {
            EditorEdge e = all[i];
            if (e.properties.cars || e.properties.largeVehicles)
            {
                AddToSelection(e, false);
            }
        }
        OnSelectionChanged();
    }

    public void SwitchDirection()
    {
        // An undo state is saved only when something is selected. With an empty selection the loop
        // does nothing and OnPropertiesUpdate only refreshes the edges.
        if(!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();
        
        EditorEdge[] target = GetSelected();
        foreach(EditorEdge e in target)
        {
            e.SwitchDirection();
        }

        OnPropertiesUpdate();
    }

    public void SelectAllBicycles()
    {
        ClearSelection();
        EditorEdge[] all = GetAllEdges();

        for (int i = 0; i < all.Length; i++)
        {
            EditorEdge e = all[i];
            if (e.properties.bicycles)
            {
                AddToSelection(e, false);
            }
        }
        OnSelectionChanged();
    }

    private void OnSelectionChanged()
    {
        // set button on none available
        if (NoneSelected())
        {
            // With nothing selected, both switchers of every pair go off, so no value is shown.
            carsOn.SwitchOff();
            carsOff.SwitchOff();

            largeVehiclesOn.SwitchOff();
            largeVehiclesOff.SwitchOff();

            bicyclesOn.SwitchOff();
            bicyclesOff.SwitchOff();

            tramsOn.SwitchOff();
            tramsOff.SwitchOff();

            maxSpeedText.text = "N/A";
            return;
        }
        else
        {
           EditorEdge[] rawSet = GetSelected();
            // The expansion also writes back into the selection field, so later GetSelected calls
            // include the chained edges.
            EditorEdge[] set = ExpandSelectionThroughZebraCrossings(rawSet);
            EditorEdge first = set[0];
            SetButtonState(carsOn, carsOff, first.properties.cars);
            SetButtonState(largeVehiclesOn, largeVehiclesOff, first.properties.largeVehicles);

            SetButtonState(bicyclesOn, bicyclesOff, first.properties.bicycles);
            SetButtonState(tramsOn, tramsOff, first.properties.trams);

            maxSpeedText.text = ((int)first.properties.maxSpeed).ToString();


            // Any later edge that differs from the first clears both switchers of that pair, and a
            // differing speed shows "**"; e.g. speeds 30 and 50 give "**".
            for (int i = 1; i < set.Length; i++)
            {
                EditorEdge curr = set[i];
                EdgeProperties lp = first.properties;
                EdgeProperties cp = curr.properties;
                if (cp.bicycles != lp.bicycles)
                {
                    bicyclesOn.SwitchOff();
                    bicyclesOff.SwitchOff();
                }

                if (cp.cars != lp.cars)
                {
                    carsOn.SwitchOff();
                    carsOff.SwitchOff();
                }

                if (cp.largeVehicles != lp.largeVehicles)
                {
                    largeVehiclesOn.SwitchOff();
                    largeVehiclesOff.SwitchOff();
                }

                if (cp.trams != lp.trams)
                {
                    tramsOn.SwitchOff();
                    tramsOff.SwitchOff();
                }

                if (cp.maxSpeed != lp.maxSpeed)
                {
                    maxSpeedText.text = "**";
                }

                
            }
        }
        // Reached only with a non-empty selection, because the empty branch returns before this
        // point.
        foreach(EditorEdge v in GetAllEdges())
        {
            v.UpdateEdge();
        }
    }

    /// <summary>
    /// For each source edge this walks forward with FindNext and backward with FindPrev, adding
    /// each edge it meets. A walk ends when no neighbour is found or when it reaches an edge
    /// already in the list, which also stops cycles. E.g. with A (1→2) and B (2→3), selecting A
    /// adds B on the forward walk.
    /// </summary>
    private EditorEdge[] ExpandSelectionThroughZebraCrossings(EditorEdge[] source)
    {
        List<EditorEdge> expanded = new List<EditorEdge>(source);
        
        foreach(EditorEdge e in source)
        {
            EditorEdge curr = e;
            while((curr = FindNext(curr)) != null)
            {
                if (!expanded.Contains(curr))
                    expanded.Add(curr);
                else
                    break;
            }
            curr = e;
            while ((curr =FindPrev(curr)) != null)
            {
                if (!expanded.Contains(curr))
                    expanded.Add(curr);
                else
                    break;
            }
        }
        selection = expanded;

        return expanded.ToArray();
    }

    /// <summary>
    /// Walks the same chains as the expansion and removes every edge met from the selection. The
    /// passed list ends a walk that comes back around a cycle.
    /// </summary>
    private void ExpandDeselctionThroughZebraCrossings(EditorEdge target)
    {
        List<EditorEdge> passed = new List<EditorEdge>();
        EditorEdge curr = target;
        while ((curr = FindNext(curr)) != null && !passed.Contains(curr))
        {
            passed.Add(curr);
            if (selection.Contains(curr))
                selection.Remove(curr);
        }

        passed.Clear();
        curr = target;
        while ((curr = FindPrev(curr)) != null && !passed.Contains(curr))
        {
            passed.Add(curr);
            if (selection.Contains(curr))
                selection.Remove(curr);
        }
    }

    /// <summary>
    /// Returns the first edge, in GetAllEdges order, whose start equals current's goal, or null if
    /// there is none. When several edges match, only that first one is followed.
    /// </summary>
    private EditorEdge FindNext(EditorEdge current)
    {
        EditorEdge[] all = GetAllEdges();
        foreach (EditorEdge value in all)
        {
            if (value.properties.start == current.properties.goal)
            {
                return value;
            }
        }
        return null;
    }


    /// <summary>
    /// The mirror of FindNext: returns the first edge whose goal equals current's start, or null.
    /// </summary>
    private EditorEdge FindPrev(EditorEdge current)
    {
        EditorEdge[] all = GetAllEdges();
        foreach (EditorEdge value in all)
        {
            if (value.properties.goal == current.properties.start)
            {
                return value;
            }
        }
        return null;
    }

    /// <summary>
    /// For each selected edge, copies its properties into every grid-state entry that IsSameOf
    /// matches. If no entry matches, the edge's properties are added to the grid state. All edges
    /// are refreshed afterwards, even when nothing is selected.
    /// </summary>
    private void OnPropertiesUpdate()
    {
        EditorEdge[] source = GetSelected();
        
        if (source != null && source.Length > 0)
        {
            foreach (EditorEdge e in source)
            {
                bool updateDone = false;
                foreach (EdgeProperties v in rep.getCurrentGridState().Edges)
                {
                    if (e.properties.IsSameOf(v))
                    {
                        v.CopyFrom(e.properties);
                        updateDone = true;
                    }
                }

                

                if (!updateDone)
                    rep.getCurrentGridState().Edges.Add(e.properties);
            }

            
        }

        EditorEdge[] all = GetAllEdges();

        foreach (EditorEdge ew in all)
        {
            ew.UpdateEdge();
        }

    }

    /// <summary>
    /// Like every Enable and Disable command below: an undo state is saved only when something is
    /// selected, the flag is set on each selected edge, and the grid state is then synced.
    /// </summary>
    public void EnablePedestrians()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.pedestrians = true;
        }

        OnPropertiesUpdate();
        
    }

    public void DisablePedestrians()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.pedestrians = false;
        }

        OnPropertiesUpdate();
    }

    public void EnableCars()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.cars = true;
        }

        OnPropertiesUpdate();
    }

    public void DisableCars()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.cars = false;
        }

        OnPropertiesUpdate();
    }

    public void EnableLargeVehicles()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.largeVehicles = true;
        }

        OnPropertiesUpdate();
    }

    public void DisableLargeVehicles()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.largeVehicles = false;
        }

        OnPropertiesUpdate();
    }

    public void EnableBicycles()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.bicycles = true;
        }

        OnPropertiesUpdate();
    }

    public void DisableBicycles()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.bicycles = false;
        }

        OnPropertiesUpdate();
    }

    public void EnableTrams()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.trams = true;
        }

        OnPropertiesUpdate();
    }

    public void DisableTrams()
    {
        if (!NoneSelected() && editorManager != null)
            editorManager.SaveUndoState();

        EditorEdge[] target = GetSelected();
        foreach (EditorEdge e in target)
        {
            e.properties.trams = false;
        }

        OnPropertiesUpdate();
    }
    // The pressed switcher is always positive, so I can use a fixed switch
    private void SetButtonState(HUDBinaryStateSwitcher positive, HUDBinaryStateSwitcher negative, bool property)
    {
        if (property)
        {
            negative.SwitchOff();
            positive.SwitchOn();
        }
        else
        {
            positive.SwitchOff();
            negative.SwitchOn();
        }
    }

    private EditorEdge[] GetAllEdges()
    {
        // The cache is filled again when it is null or when its first entry compares equal to
        // null, as a destroyed Unity object does. An empty result stays cached.
        if (all == null || (all.Length > 0 && all[0] == null))
        {
            all = FindObjectsOfType<EditorEdge>();
        }
        return all;
    }
}
