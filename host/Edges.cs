using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 3's path editor: the EdgeEditorManager on "Grid" with its HUD (select by type, enable and disable each
        /// vehicle type, speed up and down, switch direction), then the InitialGraphBuilder that builds the lane edges.
        /// The manager comes first: the edges ask its selection (made in its Start) when they are built.
        /// </summary>
        static void PathEditor(EditorParts e)
        {
            GameObject bar = HudBar("PathsBar", e.HudCamera.transform, HUDAnchor.left);
            string[][] select =
            {
                new[] { "SelectAll", "All", "SelectAll" },
                new[] { "SelectCars", "Cars", "SelectAllCars" },
                new[] { "SelectLargeVehicles", "Trucks", "SelectAllLargeVehicles" },
                new[] { "SelectBicycles", "Bikes", "SelectAllBicycles" },
                new[] { "SelectTrams", "Trams", "SelectAllTrams" },
            };
            for (int i = 0; i < select.Length; i++)
            {
                Make.Button(select[i][0], bar.transform, 0.5f, 3f - 0.5f * i, select[i][1], Make.Msg(e.Grid, select[i][2]));
            }
            string[] types = { "Cars", "LargeVehicles", "Bicycles", "Trams" };
            HUDBinaryStateSwitcher[] switchers = new HUDBinaryStateSwitcher[8];
            for (int i = 0; i < types.Length; i++)
            {
                switchers[2 * i] = OnOffButton(types[i] + "On", bar.transform, 1.4f, 3f - 0.5f * (i + 1), "Enable" + types[i], types[i], e.Grid);
                switchers[2 * i + 1] = OnOffButton(types[i] + "Off", bar.transform, 2.3f, 3f - 0.5f * (i + 1), "Disable" + types[i], types[i], e.Grid);
            }
            Make.Button("SpeedDown", bar.transform, 0.5f, 0f, "-", Make.Msg(e.Grid, "DecreaseMaxSpeed"));
            TextMesh speed = Make.Text("MaxSpeed", bar.transform, "", 1.4f, 0f, 0.9f);
            Make.Button("SpeedUp", bar.transform, 2.3f, 0f, "+", Make.Msg(e.Grid, "IncreaseMaxSpeed"));
            Make.Button("SwitchDirection", bar.transform, 0.5f, -0.5f, "Turn", Make.Msg(e.Grid, "SwitchDirection"));

            EdgeEditorManager manager = e.Grid.AddComponent<EdgeEditorManager>();
            manager.carsOn = switchers[0];
            manager.carsOff = switchers[1];
            manager.largeVehiclesOn = switchers[2];
            manager.largeVehiclesOff = switchers[3];
            manager.bicyclesOn = switchers[4];
            manager.bicyclesOff = switchers[5];
            manager.tramsOn = switchers[6];
            manager.tramsOff = switchers[7];
            manager.maxSpeedText = speed;

            e.Grid.AddComponent<InitialGraphBuilder>().edgeEditorPrefab = EdgePrefab(false);
        }

        /// <summary>
        /// An enable or disable button of a vehicle type: it sends its message to the manager and lights up, switching
        /// its partner off (one switch group a type); the manager sets both from the selection.
        /// </summary>
        static HUDBinaryStateSwitcher OnOffButton(string name, Transform parent, float x, float y, string message, string group, GameObject grid)
        {
            GameObject button = Make.Button(name, parent, x, y, name.EndsWith("On") ? "On" : "Off", Make.Msg(grid, message));
            TextureSwitcher state = Make.Textures(button, MouseActionType.MouseClicked, MouseActionType.None, MouseActionType.None, group,
                Make.Material(name + "Lit", Color.green), button.GetComponent<Renderer>().sharedMaterial);
            state.speed = 0;
            return state;
        }

        /// <summary>
        /// A lane edge: a bar along the lane (its x scale is set to half the lane's length) coloured by its traffic,
        /// with the arrow and speed child that shows on long car lanes. On level 3 it is clicked to select it;
        /// its collider reaches in front of the street tile it lies on. On level 4 the edges are static.
        /// </summary>
        static GameObject EdgePrefab(bool isStatic)
        {
            GameObject edge = Make.Prefab("EdgeEditor");
            edge.AddComponent<MeshFilter>();
            edge.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("Edge", Color.white);
            GameObject arrow = Make.Obj("Arrow", edge.transform, 0, 0, -0.1f);
            arrow.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("EdgeArrow", Color.white);
            Make.Text("Speed", arrow.transform, "");
            EditorEdge editorEdge = edge.AddComponent<EditorEdge>();
            editorEdge.isStatic = isStatic;
            editorEdge.carsColor = new Color(0.2f, 0.4f, 1f);
            editorEdge.pedestriansColor = new Color(0.4f, 0.9f, 0.4f);
            editorEdge.bicyclesColor = new Color(1f, 0.6f, 0.1f);
            editorEdge.tramsColor = new Color(0.8f, 0.2f, 0.8f);
            editorEdge.normal = new Texture2D(1, 1) { name = "EdgeNormal" };
            editorEdge.hover = new Texture2D(1, 1) { name = "EdgeHover" };
            editorEdge.selected = new Texture2D(1, 1) { name = "EdgeSelected" };
            if (!isStatic)
            {
                edge.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
                Make.On(edge, MouseActionType.MouseClicked, Make.Msg(null, "ProcessSelection"));
                Make.On(edge, MouseActionType.MouseEntered, Make.Msg(null, "HoverOn"));
                Make.On(edge, MouseActionType.MouseExited, Make.Msg(null, "HoverOff"));
            }
            return edge;
        }

        /// <summary>
        /// Level 4's crossing editor: the static lane edges (InitialGraphBuilder), then the CrossingBuilder that joins
        /// them at each crossing, and the CrossingEdgeVisibility with its filter buttons. With isStatic (level 6) the
        /// connections are only shown: the builder's static mode, and no filters.
        /// </summary>
        static void CrossingEditor(EditorParts e, bool isStatic = false)
        {
            e.Grid.AddComponent<InitialGraphBuilder>().edgeEditorPrefab = EdgePrefab(true);
            CrossingBuilder builder = e.Grid.AddComponent<CrossingBuilder>();
            builder.crossingEdgePrefab = CrossingEdgePrefab();
            builder.dragMarker = DragMarkerPrefab();
            builder.staticMode = isStatic;
            if (isStatic)
            {
                return;
            }

            e.Grid.AddComponent<CrossingEdgeVisibility>();
            GameObject bar = HudBar("FilterBar", e.HudCamera.transform, HUDAnchor.left);
            string[][] filters =
            {
                new[] { "FilterStraight", "Straight", "SwitchStraight" },
                new[] { "FilterLeft", "Left", "SwitchLeft" },
                new[] { "FilterRight", "Right", "SwitchRight" },
                new[] { "FilterUTurn", "U-turn", "SwitchUTurn" },
                new[] { "FilterCars", "Cars", "SwitchCars" },
                new[] { "FilterBicycles", "Bikes", "SwitchBicycles" },
                new[] { "FilterTrams", "Trams", "SwitchTrams" },
                new[] { "FilterPedestrians", "Walkers", "SwitchPedestrians" },
            };
            for (int i = 0; i < filters.Length; i++)
            {
                Make.Button(filters[i][0], bar.transform, 0.5f, 3f - 0.5f * i, filters[i][1], Make.Msg(e.Grid, filters[i][2]));
            }
        }

        /// <summary>
        /// A connection across a crossing: its line, and at its entrance a sign with its priority that the builder
        /// stacks behind the others of that entrance. The mouse over the sign selects it (the edge then takes the
        /// mouse buttons) and shows its highlight; the selected sign grows (the switcher that the edge's SwitchOn and
        /// SwitchOff reach). The HUD button comes before the edge, so that the priority the edge writes is what shows.
        /// </summary>
        static GameObject CrossingEdgePrefab()
        {
            GameObject edge = Make.Prefab("CrossingEdge");
            LineRenderer line = edge.AddComponent<LineRenderer>();
            line.sharedMaterial = Make.Material("CrossingEdge", Color.white);
            line.SetWidth(0.3f, 0.1f);
            edge.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            edge.AddComponent<HUDButton>();
            CrossingEdge crossingEdge = edge.AddComponent<CrossingEdge>();
            crossingEdge.normalShader = Shader.Find("Diffuse");
            crossingEdge.selectedShader = Shader.Find("Selected");
            Make.Text("Priority", edge.transform, "", 0, 0, -0.2f);
            GameObject highlight = Make.Obj("Highlight", edge.transform, 0, 0, -0.1f);
            highlight.transform.localScale = new Vector3(2, 2, 1);
            highlight.AddComponent<MeshFilter>();
            highlight.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("CrossingEdgeHighlight", Color.yellow);
            edge.AddComponent<MouseOverShower>().target = highlight.transform;
            Make.On(edge, MouseActionType.MouseEntered, Make.Msg(edge, "ActivateSelection"));
            Make.On(edge, MouseActionType.MouseExited, Make.Msg(edge, "DeactivateSelection"));
            ScaleSwitcher grow = edge.AddComponent<ScaleSwitcher>();
            grow.listenToMouseEvents = false;
            grow.switchOnScaleFactor = new Vector2(1.2f, 1.2f);
            return edge;
        }

        /// <summary>A marker at a crossing's entrance (green) or exit (red); a drag from one to the other draws its line.</summary>
        static GameObject DragMarkerPrefab()
        {
            GameObject marker = Make.Prefab("DragMarker");
            marker.AddComponent<MeshFilter>();
            marker.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("DragMarker", Color.white);
            marker.AddComponent<BoxCollider>();
            LineRenderer line = marker.AddComponent<LineRenderer>();
            line.SetVertexCount(2);
            line.enabled = false;
            marker.AddComponent<CrossingEdgeDragger>();
            return marker;
        }
    }
}
