using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 2, traffic signs: the sign palette with the picked sign's display, the tool tips and the help panel
        /// that a click on the grid closes; the cursor adds place holders on the streets, each with its Rotate and
        /// Delete buttons and dragged to move it; "Grid" keeps the road markers.
        /// </summary>
        static void BuildLevel2()
        {
            // made before the editor's objects: the palette's buttons and the list must be there when
            // EditorModeManager starts, as its map load turns the map's signs into place holders
            GameObject library = new GameObject("TrafficSignLibrary");
            SignModels(library.transform);
            TrafficSignButtonsManager buttons = library.AddComponent<TrafficSignButtonsManager>();
            TrafficSignList list = new GameObject("TrafficSignList").AddComponent<TrafficSignList>();

            EditorParts e = EditorScene();
            Transform hud = e.HudCamera.transform;
            list.gridStateRepository = e.Repository.GetComponent<GridStateRepository>();
            e.Grid.AddComponent<RoadMarkerManager>();

            GameObject palette = HudBar("SignPalette", hud, HUDAnchor.left);
            buttons.guiRoot = palette.transform;
            buttons.buttonPrefab = SignButton();
            buttons.numebrOfColumns = 2;
            buttons.xStartPosition = 0.5f;
            buttons.yStartPosition = 3f;
            buttons.xIncrement = 0.9f;
            buttons.yIncrement = -0.9f;
            buttons.mainDisplay = Make.Box("SignDisplay", palette.transform, 0.95f, -2.2f, 1, 1.2f, 1.2f, Color.white).GetComponent<Renderer>();
            buttons.secondaryDisplay = Make.Box("AdditionalDisplay", palette.transform, 0.95f, -3.1f, 1, 1.2f, 0.4f, Color.white).GetComponent<Renderer>();
            buttons.secondaryDisplay.enabled = false;
            buttons.rotateTooltip = Make.ToolTip("RotateToolTip", hud, "Turn the sign").gameObject;
            buttons.deleteTooltip = Make.ToolTip("DeleteToolTip", hud, "Remove the sign").gameObject;
            buttons.dragTooltip = Make.ToolTip("DragToolTip", hud, "Drag the sign to move it").gameObject;

            GameObject help = Make.Box("SignHelp", hud, 0, 20, 3, 8, 3, Color.white);
            help.layer = Make.HudLayer;
            Make.Text("Text", help.transform, "Pick a sign, then click on a street to place it there.");
            PositionSwitcher slide = help.AddComponent<PositionSwitcher>();
            slide.switchOnTranslationDelta = new Vector2(0, -20);
            slide.listenToMouseEvents = false;
            Make.Button("SignHelpButton", HudBar("HelpBar", hud, HUDAnchor.downLeft).transform, 0.5f, 0.3f, "Help", Make.Msg(help, "CycleState"));

            TrafficSignAdder adder = e.Cursor.AddComponent<TrafficSignAdder>();
            adder.buttonManager = buttons;
            adder.placeHolderPrefab = PlaceHolder();
            adder.panelSwitches = new[] { help };
        }

        /// <summary>
        /// A palette button: the sign (OriginalBox) and its plate (AdditionalBox) on a background that lights up under
        /// the mouse and stays lit while its sign is the one picked.
        /// </summary>
        static GameObject SignButton()
        {
            GameObject button = Make.Prefab("TrafficSignButton");
            button.layer = Make.HudLayer;
            button.transform.localScale = new Vector3(0.8f, 0.8f, 1);
            button.AddComponent<MeshFilter>();
            Material off = Make.Material("SignButton", Color.gray);
            button.AddComponent<MeshRenderer>().sharedMaterial = off;
            button.AddComponent<BoxCollider>();
            SignPlane("OriginalBox", button.transform, 0, 0.1f, 0.7f, 0.7f);
            SignPlane("AdditionalBox", button.transform, 0, -0.35f, 0.7f, 0.2f).GetComponent<Renderer>().enabled = false;

            Make.Textures(button, MouseActionType.MouseEntered, MouseActionType.MouseExited, MouseActionType.None, null,
                Make.Material("SignButtonHover", Color.white), off);
            TextureSwitcher picked = Make.Textures(button, MouseActionType.MouseClicked, MouseActionType.None, MouseActionType.None,
                "TrafficSignButtons", Make.Material("SignButtonPicked", Color.white), off);
            picked.speed = 0; // at once: the manager lights the first button as soon as it is made

            button.AddComponent<TrafficSignButton>();
            Make.On(button, MouseActionType.MouseClicked, Make.Msg(null, "ActivateThisButton"));
            return button;
        }

        /// <summary>
        /// The place holder of a placed sign, with its "AdditionalSign" plate and its "Rotate" and "Delete" buttons below
        /// it. A sign stands up from the grid towards the camera: its boxes reach over the streets, where the adder's
        /// ray (from just above the streets) finds them before the street.
        /// </summary>
        static GameObject PlaceHolder()
        {
            GameObject go = Make.Prefab("TrafficSignPlaceHolder");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            SignBox(go, 3);
            go.AddComponent<TrafficSignPlaceHolder>();
            go.AddComponent<DragnDropGameobject>();
            Make.On(go, MouseActionType.MouseEntered, Make.Msg(null, "ShowToolTip"));
            Make.On(go, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));
            SignPlane("AdditionalSign", go.transform, 0, -0.8f, 1, 0.3f).GetComponent<Renderer>().enabled = false;
            foreach (string action in new[] { "Rotate", "Delete" })
            {
                GameObject b = SignPlane(action, go.transform, action == "Rotate" ? -1 : 1, -2, 1, 1);
                SignBox(b, 1);
                Make.On(b, MouseActionType.MouseClicked, Make.Msg(go, action));
                Make.On(b, MouseActionType.MouseEntered, Make.Msg(null, "ShowToolTip"));
                Make.On(b, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));
            }
            return go;
        }

        // a place holder stands at z = 1 (TrafficSignPlaceHolder.Update); its box from z = -3 to -0.6, above the streets
        static void SignBox(GameObject go, float size)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0, -2.8f);
            box.size = new Vector3(size, size, 2.4f);
        }

        static GameObject SignPlane(string name, Transform parent, float x, float y, float w, float h)
        {
            GameObject go = Make.Obj(name, parent, x, y, 0);
            go.transform.localScale = new Vector3(w, h, 1);
            go.layer = parent.gameObject.layer;
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, Color.white);
            return go;
        }
    }
}
