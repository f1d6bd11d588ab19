using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// The buildings of level 7, by BuildingAdder's prefab index: name, width and height on the grid, and kind
        /// (a tree is only deleted, a car turns about its model's own axis and shows one of its bodies).
        /// </summary>
        static readonly object[][] Buildings =
        {
            new object[] { "House", 4, 4, "" },
            new object[] { "Shop", 6, 4, "" },
            new object[] { "Tree", 2, 2, "tree" },
            new object[] { "Car", 2, 4, "car" },
        };

        /// <summary>
        /// Level 7, environment and objectives: the static lane edges, then the objective buttons on their nodes
        /// ("PlayerObjectives"), the BuildingAdder and the palette of buildings with the display of the one picked, and
        /// a button back to marking objectives. A click on an object of the grid (the streets, a building) places
        /// nothing: the cursor looks for them with the main camera.
        /// </summary>
        static void BuildLevel7()
        {
            EditorParts e = EditorScene();
            Transform hud = e.HudCamera.transform;
            e.Cursor.GetComponent<Cursor>().gridCam = e.MainCamera.GetComponent<Camera>();
            // The grid builds the static lane edges from this edge prefab.
            e.Grid.AddComponent<InitialGraphBuilder>().edgeEditorPrefab = EdgePrefab(true);

            GameObject objectives = new GameObject("PlayerObjectives");
            objectives.AddComponent<PlayerObjectivesBuilder>().objectiveButtonPrefab = ObjectiveButtonPrefab();

            BuildingAdder adder = new GameObject("BuildingAdder").AddComponent<BuildingAdder>();
            adder.deleteTooltip = Make.ToolTip("DeleteBuildingToolTip", hud, "Remove the building").gameObject;
            adder.deleteTreeTooltip = Make.ToolTip("DeleteTreeToolTip", hud, "Remove the tree").gameObject;
            adder.rotateTooltip = Make.ToolTip("RotateBuildingToolTip", hud, "Turn the building").gameObject;
            adder.dragTooltip = Make.ToolTip("DragBuildingToolTip", hud, "Drag the building to move it").gameObject;
            // The prefab array is sized from the Buildings table, so an index into the table is
            // also an index into the array.
            adder.prefabs = new GameObject[Buildings.Length];

            GameObject palette = HudBar("BuildingPalette", hud, HUDAnchor.left);
            GameObject display = Make.Obj("Display", palette.transform, 1.4f, -2.5f, 0);
            for (int i = 0; i < Buildings.Length; i++)
            {
                string name = (string)Buildings[i][0];
                // The width and height are boxed ints. Unboxing with (int) throws
                // InvalidCastException unless the table entries stay int literals.
                int width = (int)Buildings[i][1], height = (int)Buildings[i][2];
                adder.prefabs[i] = BuildingPrefab(name, width, height, (string)Buildings[i][3]);

                // Buttons step down from y 3 by 0.5. With four buildings the Goals button lands at
                // 3 - 0.5 × 4 = 1.
                GameObject button = Make.Button(name + "Button", palette.transform, 0.5f, 3f - 0.5f * i, null);
                // the building's icon on the button: only the button takes the click
                Object.DestroyImmediate(Make.Box(name, button.transform, 0, 0, -0.1f, 0.8f, 0.8f, Color.white).GetComponent<Collider>());
                BuildingButton pick = button.AddComponent<BuildingButton>();
                pick.width = width;
                pick.height = height;
                pick.buildingPrefabIndex = i;
                Make.On(button, MouseActionType.MouseClicked, Make.Msg(button, "SetCurrentBuilding"));

                GameObject model = Make.Obj(name, display.transform);
                model.AddComponent<MeshFilter>();
                model.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, Color.white);
                // The models share one group and do not listen to the mouse. Only the picked
                // building's model is switched on from outside.
                VisibilitySwitcher shown = model.AddComponent<VisibilitySwitcher>();
                shown.listenToMouseEvents = false;
                shown.switchGroup = "BuildingDisplay";
                shown.speed = 5; // a fade in 10 frames of 0.02 s
                model.AddComponent<Rotator>();
            }
            Make.Button("Objectives", palette.transform, 0.5f, 3f - 0.5f * Buildings.Length, "Goals", Make.Msg(objectives, "SwitchOn"));
        }

        /// <summary>
        /// A building: a blank body that is dragged to move it, with its "Rotate" (not on a tree) and "Delete" buttons
        /// below it and the "___COLLIDER" child, its footprint, that turns with it (the body's own collider, which takes the
        /// mouse, stands in front of it). A car's model lies on its side, as imported models did (its y axis is the grid's -z): it turns about
        /// that axis, and its "Car" child shows one of its bodies.
        /// </summary>
        static GameObject BuildingPrefab(string name, int width, int height, string kind)
        {
            GameObject go = Make.Prefab(name);
            bool car = kind == "car";
            // A car's body is turned -90° about x, which is why OnGrid and Size swap its axes.
            go.transform.rotation = car ? Quaternion.Euler(-90, 0, 0) : Quaternion.identity;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, Color.white);
            // The body's collider is one unit deep. The footprint child below it is 0.8 deep.
            go.AddComponent<BoxCollider>().size = Size(car, width, height, 1);
            go.AddComponent<DragnDropGameobject>();
            Make.On(go, MouseActionType.MouseEntered, Make.Msg(null, "ShowToolTip"));
            Make.On(go, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));
            Building building = go.AddComponent<Building>();
            building.isTree = kind == "tree";
            building.isCar = car;

            foreach (string action in building.isTree ? new[] { "Delete" } : new[] { "Rotate", "Delete" })
            {
                GameObject b = Make.Box(action, go.transform, 0, 0, 0, 1, 1, Color.white);
                // For a building 4 high, the buttons stand at y -2.6, just below the body. For a
                // car, OnGrid(true, x, -2.6, -0.5) gives (x, 0.5, -2.6).
                b.transform.localPosition = OnGrid(car, action == "Rotate" ? -0.6f : 0.6f, -height / 2f - 0.6f, -0.5f);
                Make.On(b, MouseActionType.MouseClicked, Make.Msg(go, action));
                Make.On(b, MouseActionType.MouseEntered, Make.Msg(null, "ShowToolTip"));
                Make.On(b, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));
            }
            // For a car 2 x 4 this is (2, 0.8, 4) in its own axes.
            Make.Obj("___COLLIDER", go.transform).AddComponent<BoxCollider>().size = Size(car, width, height, 0.8f);

            if (car)
            {
                GameObject bodies = Make.Obj(name, go.transform);
                foreach (string body in new[] { "Sedan", "Van", "Taxi" })
                {
                    Make.Obj(body, bodies.transform).AddComponent<MeshRenderer>().sharedMaterial = Make.Material(body, Color.white);
                }
                bodies.AddComponent<RandomCarbodySelector>();
            }
            return go;
        }

        // a vector x, y, z of the grid in the building's own axes (a car's y is the grid's -z, its z the grid's y)
        static Vector3 OnGrid(bool car, float x, float y, float z)
        {
            // OnGrid(true, 1, 2, 3) is (1, -3, 2).
            return car ? new Vector3(x, -z, y) : new Vector3(x, y, z);
        }

        static Vector3 Size(bool car, float width, float height, float depth)
        {
            // Size(true, 2, 4, 1) is (2, 1, 4): the car's footprint lies on its own x and z.
            return car ? new Vector3(width, depth, height) : new Vector3(width, height, depth);
        }

        /// <summary>An objective button on a lane node: a click marks or unmarks it; its text child shows its number.</summary>
        static GameObject ObjectiveButtonPrefab()
        {
            GameObject button = Make.Prefab("ObjectiveButton");
            // Children of the prefab, such as the number, are scaled by 1.2 too.
            button.transform.localScale = new Vector3(1.2f, 1.2f, 1);
            button.AddComponent<MeshFilter>();
            button.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("ObjectiveButton", Color.yellow);
            Make.Text("Number", button.transform, "");
            button.AddComponent<BoxCollider>();
            button.AddComponent<PlayerObjectiveButton>();
            Make.On(button, MouseActionType.MouseClicked, Make.Msg(null, "SwitchObjectiveState"));
            return button;
        }
    }
}
