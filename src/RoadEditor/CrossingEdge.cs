/*
 * Controls one crossing edge in the road editor. It shows the edge's priority as a number, or as a
 * red X, switches the edge's renderers and colliders on or off, and writes priority changes back
 * into the current grid state held by a GridStateRepository. Each frame, Update reads the
 * selection state and applies the highlight shader. In edit mode it also turns mouse clicks into
 * priority changes. Priorities 1 to 9 mean the edge is active and 10 means it is disabled; Update
 * keeps the enabled state matched to that value. Priority edits made by clicks or CyclePriority
 * first save an undo state when an EditorModeManager exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

    public class CrossingEdge : MonoBehaviour
    {
        public CrossingEdgeProperties properties;
        public bool staticMode = false; //if true, priority and activity are read from properties instead of setting them in the scene. use for real game
        private GridStateRepository repository;

        private List<Vector3> points;

        private EditorModeManager editorManager;

        private bool selected;
        private bool selectionActivated;
        public bool trafficSignSelected;

        public Color hilightColor = Color.yellow;
        public Shader normalShader;
        public Shader selectedShader;

        /// <summary>
        /// Finds the first GridStateRepository in the scene on first use and caches it; the search
        /// repeats on each access while none is found.
        /// </summary>
        private GridStateRepository Repository
        {
            get
            {
                if (repository == null)
                {
                    repository = FindObjectOfType<GridStateRepository>();
                }
                return repository;
            }
        }

        void Start()
        {
            trafficSignSelected = false;
            editorManager = FindObjectOfType<EditorModeManager>();

            // Clamps a priority that is out of range. A value below 1 becomes 1 and enables the
            // edge; a value above 10 becomes 10 and disables it; both are pushed to the grid
            // state. Values already in range are left alone here, and Update brings the enabled
            // state in line on the first frame.
            if (properties.priority < 1)
            {
                properties.priority = 1;
                EnableEdge(true);
            }
            if (properties.priority > 10)
            {
                properties.priority = 10;
                DisableEdge(true);
            }
        }

        void Update()
        {
            LineRenderer renderer = GetComponent<LineRenderer>();

            // Handle hightlight/selected shader according to selection
            if (!staticMode)
            {
                // In edit mode the selection comes only from the flag set by ActivateSelection and
                // DeactivateSelection.
                selected = IsSelected();
            }
            else
            {
                selected = trafficSignSelected;
            }
            if (selected)
            {
                renderer.GetComponent<Renderer>().material.shader = selectedShader;
                renderer.GetComponent<Renderer>().material.color = hilightColor;

                if (!staticMode)
                {
                    //activate traffic sign
                    SendMessage("SwitchOn");

                    // A left click on a disabled edge (10) restores priority 1 and saves its own
                    // undo state, because it skips CyclePriority, which saves one itself.
                    if (Input.GetMouseButtonUp(0)) //left mouse button
                    {
                        if (properties.priority == 10) {
                            if (editorManager != null)
                            {
                                editorManager.SaveUndoState();
                            }
                            properties.priority = 1;
                            OnPropertiesChange();
                        } else {
                            CyclePriority();
                        }
                    }
                    else if (Input.GetMouseButtonDown(1)) //right mouse button
                    {
                        // A right click toggles between disabled and priority 1. For example, 4
                        // becomes 10 and 10 becomes 1.
                        if (editorManager != null)
                        {
                            editorManager.SaveUndoState();
                        }
                        if (properties.priority == 10) {
                            properties.priority = 1;
                        } else {
                            properties.priority = 10;
                        }
                        OnPropertiesChange();
                    }
                }
            }
            else
            {
                renderer.GetComponent<Renderer>().material.shader = normalShader;

                if (!staticMode)
                {
                    //de-activate traffic sign
                    SendMessage("SwitchOff");
                }
            }

            // set number
            TextMesh text = GetComponentInChildren<TextMesh>();

            // The label and the enabled state are derived from the priority every frame. Setting
            // the priority to 10 anywhere therefore hides the edge on the next frame through
            // DisableEdge, and any other value shows it again. For example, priority 3 shows a
            // black "3".
            if (properties.priority != 10)
            {
                text.text = "" + properties.priority;
                text.color = Color.black;
                if (!IsEdgeEnabled())
                {
                    EnableEdge(true);
                }
            }
            else
            {
                text.text = "X";
                text.color = Color.red;
                if (IsEdgeEnabled())
                {
                    DisableEdge(true);
                }
            }
        }

        public bool CurrentlySelected()
        {
            return selected;
        }

        public void ActivateSelection()
        {
            selectionActivated = true;
        }

        public void DeactivateSelection()
        {
            selectionActivated = false;
        }

        private bool IsSelected() //changed name to avoid confusion with isEnabled
        {
            if (selectionActivated)
            {
                return true;
            }
            return false;
        }

         /// <summary>
         /// Cycles through 1 to 9 and wraps around: 9 goes to 1, and any other value goes up by one
         /// through DecreasePriority (3 becomes 4). It never reaches 10, so cycling never disables
         /// the edge.
         /// </summary>
         public void CyclePriority()
        {
            if (editorManager != null)
            {
                editorManager.SaveUndoState();
            }

            if(properties.priority == 9){
             properties.priority = 1;
             OnPropertiesChange();
             return;
            }
            else{
            DecreasePriority();}
        }


        public void IncreasePriority()
        {
            // Lowers the number by one, stopping at 1, and saves no undo state.
            if (properties.priority > 1)
            {
                properties.priority--;
                OnPropertiesChange();
            }

        }

        public void DecreasePriority()
        {
            // Raises the number by one, stopping at 9; at 9 nothing changes and no update is
            // pushed.
            if (properties.priority < 9)
            {
                properties.priority++;
                OnPropertiesChange();
            }
        }

        public void CopyPropertiesFrom(CrossingEdgeProperties source)
        {
            // Pushes the copied values to the grid state so the two stay matched.
            properties.CopyFrom(source);
            OnPropertiesChange();
        }

        //porpouses of updateState -> if you change shit here -> DON'T DAMAGE STATE (navigation data)...
        //signals with priority 10 will be stored in  LEVEL but not in volatile state
        public void DisableEdge(bool updateState = true)
        {
            // disable traffic signs for this connection

            foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>())
            {
                childRenderer.enabled = false;
            }

            //and arrow?
            GetComponent<LineRenderer>().enabled = false;

            //disable colliders
            foreach (Collider childCollider in this.GetComponentsInChildren<Collider>())
            {
                childCollider.enabled = false;

            }
            // Forcing 10 keeps the number consistent with the hidden edge. Otherwise Update would
            // see a priority other than 10 on a disabled edge and re-enable it on the next frame.
            properties.priority = 10; //temporary? hack, yep
            // Asks the scene's CrossingBuilder to recompute editor edge positions after the
            // visibility change.
            FindObjectOfType<CrossingBuilder>().RefreshEditorEdgesPositions();
            //update state, priority is being changed in properties, unessesary?
            if (updateState) {
                OnPropertiesChange();
            }
        }


        /// <summary>
        /// The LineRenderer's enabled flag stands for the edge's enabled state; EnableEdge and
        /// DisableEdge both set it.
        /// </summary>
        public bool IsEdgeEnabled()
        {
            LineRenderer line = GetComponent<LineRenderer>();
            return line.enabled;
        }

        // porpouses of updateState -> if you change shit here -> DON'T DAMAGE STATE (navigation data)...
        //signals with priority 10 will be stored in  LEVEL but not in volatile state
        public void EnableEdge(bool updateState = true)
        {
            // enable traffic signs for this connection

            foreach (Renderer childRenderer in GetComponentsInChildren<Renderer>())
            {
                childRenderer.enabled = true;
            }

            //and arrow
            this.GetComponent<LineRenderer>().enabled = true;

            //enable colliders
            foreach (Collider childCollider in this.GetComponentsInChildren<Collider>())
            {
                childCollider.enabled = true;
            }
            // An edge re-enabled at 10 gets priority 1. If it kept 10, Update would disable it
            // again on the next frame.
            if (properties.priority == 10)
            {
                properties.priority = 1; //temporary? hack, yep
            }
            FindObjectOfType<CrossingBuilder>().RefreshEditorEdgesPositions();
            if (updateState)
            {
                OnPropertiesChange();
            }

        }

        /// <summary>
        /// Scans every active EditorEdge in the scene on each call and returns the first whose goal
        /// is this edge's start node, or null if none matches.
        /// </summary>
        public EditorEdge FindIncomingEdge()
        {
            EditorEdge[] allEdgeEditors = FindObjectsOfType<EditorEdge>();
            foreach (EditorEdge edge in allEdgeEditors)
            {
                if (edge.properties.goal == properties.startNode)
                {
                    return edge;
                }
            }
            return null;
        }
        /// <summary>
        /// Same scan in the other direction: returns the first EditorEdge whose start is this
        /// edge's goal node, or null.
        /// </summary>
        public EditorEdge FindOutgoingEdge()
        {
            EditorEdge[] allEdgeEditors = FindObjectsOfType<EditorEdge>();
            foreach (EditorEdge edge in allEdgeEditors)
            {
                if (edge.properties.start == properties.goalNode)
                {
                    return edge;
                }
            }
            return null;
        }

       private void OnPropertiesChange()
        {
            // Looks up the matching entry in the current grid state by IsSameOf and copies this
            // edge's values into it. If there is no match, the list gets this component's own
            // properties object.
            CrossingEdgeProperties stateProperties = null;
            foreach (CrossingEdgeProperties state in Repository.getCurrentGridState().CrossingEdges)
            {
                if (state.IsSameOf(properties))
                {
                    stateProperties = state;
                    break;
                }
            }
            if (stateProperties != null)
            {
                stateProperties.CopyFrom(properties);
            }
            else
            {
                Repository.getCurrentGridState().CrossingEdges.Add(properties);
            }
        }
    }
