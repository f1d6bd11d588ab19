using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>The colours of the light editors A to M (TrafficLightEditor.a..m).</summary>
        static readonly Color[] EditorColors =
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, new Color(1f, 0.5f, 0f),
            new Color(0.5f, 0f, 1f), new Color(0f, 0.5f, 0.5f), new Color(0.5f, 0.25f, 0f), new Color(1f, 0.6f, 0.8f),
            new Color(0.5f, 1f, 0.5f), new Color(0.3f, 0.3f, 0.3f),
        };

        const string EditorNames = "ABCDEFGHIJKLM";

        /// <summary>
        /// Level 6, traffic lights: the static lane edges and crossing connections; on "Grid" the TrafficLightsBuilder,
        /// which puts a light button at each crossing entrance and zebra, and the TrafficLightEditorsManager with the
        /// program editors A-M ("EditorA".."EditorM") on the HUD, the board behind them and the time buttons of all.
        /// </summary>
        static void BuildLevel6()
        {
            EditorParts e = EditorScene();
            CrossingEditor(e, true);
            Transform hud = e.HudCamera.transform;

            TrafficLightsBuilder lights = e.Grid.AddComponent<TrafficLightsBuilder>();
            lights.trafficLightPrefab = TrafficLightPrefab();
            lights.zebraOn = Make.Material("ZebraLightOn", Color.green);
            lights.zebraOff = Make.Material("ZebraLightOff", Color.gray);
            lights.enableTLTooltip = Make.ToolTip("EnableLightToolTip", hud, "Click to turn the traffic light on or off").gameObject;
            lights.configureTooltip = Make.ToolTip("ConfigureToolTip", hud, "Edit the light's program").gameObject;

            GameObject bar = HudBar("LightEditorsBar", hud, HUDAnchor.downCenter);
            TrafficLightEditorsManager manager = e.Grid.AddComponent<TrafficLightEditorsManager>();
            manager.step = 0.6f;
            GameObject board = Make.Box("EditorBoard", bar.transform, 0, -4, 1, 12, 8, Color.white);
            PositionSwitcher slide = board.AddComponent<PositionSwitcher>();
            slide.listenToMouseEvents = false;
            slide.speed = 0; // at once: the manager moves it by switching it off and on again in one frame
            manager.editorBoard = board.transform;
            manager.globalTimeController = Make.Obj("AllEditors", bar.transform, 0, 0.3f, 0);
            manager.globalTimeController.SetActive(false);
            Make.Button("AllLess", manager.globalTimeController.transform, 5.4f, 8.4f, "-", Make.Msg(e.Grid, "DecreaseTime"));
            Make.Button("AllMore", manager.globalTimeController.transform, 6.3f, 8.4f, "+", Make.Msg(e.Grid, "IncreaseTime"));
            GameObject marker = MarkerPrefab();
            manager.editors = new TrafficLightEditor[EditorNames.Length];
            for (int i = 0; i < EditorNames.Length; i++)
            {
                manager.editors[i] = LightEditor(bar.transform, i, marker);
            }
        }

        /// <summary>
        /// A light button: clicked, it turns its light on or off (its TextureSwitcher shows which); its first child is
        /// the config button that opens an editor, and its name display (with the editor's letter and colour) shows
        /// while it is edited. The builder points the tool tip messages at the level's tool tips.
        /// </summary>
        static GameObject TrafficLightPrefab()
        {
            GameObject light = Make.Prefab("TrafficLight");
            light.transform.localScale = new Vector3(1.5f, 1.5f, 1);
            light.AddComponent<MeshFilter>();
            Material off = Make.Material("TrafficLightOff", Color.gray);
            light.AddComponent<MeshRenderer>().sharedMaterial = off;
            // its colliders reach in front of the streets' (TrafficLightButton moves it 1 behind them: towards the camera in Unity's view)
            light.AddComponent<BoxCollider>().size = new Vector3(1, 1, 4);
            Make.Textures(light, MouseActionType.None, MouseActionType.None, MouseActionType.MouseClicked, null,
                Make.Material("TrafficLightOn", Color.red), off).speed = 0;
            Make.On(light, MouseActionType.MouseClicked, Make.Msg(null, "CycleTrafficLightState"));
            Make.On(light, MouseActionType.MouseStayed, Make.Msg(null, "ShowToolTip"));
            Make.On(light, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));

            GameObject config = Make.Box("Config", light.transform, 0.6f, -0.6f, -0.1f, 0.5f, 0.5f, Color.white);
            config.GetComponent<BoxCollider>().size = new Vector3(1, 1, 5);
            Make.On(config, MouseActionType.MouseClicked, Make.Msg(light, "SwitchEditMode"));
            Make.On(config, MouseActionType.MouseStayed, Make.Msg(null, "ShowToolTip"));
            Make.On(config, MouseActionType.MouseExited, Make.Msg(null, "HideToolTip"));

            GameObject display = Make.Obj("NameDisplay", light.transform, -0.6f, 0.6f, -0.1f);
            display.AddComponent<MeshFilter>();
            display.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("NameDisplay", Color.white);
            TrafficLightEditor letter = display.AddComponent<TrafficLightEditor>();
            SetColors(letter);
            letter.nameDisplay = Make.Text("Name", display.transform, "");

            TrafficLightButton button = light.AddComponent<TrafficLightButton>();
            button.nameDisplay = display;
            button.configButton = config.transform;
            return light;
        }

        static void SetColors(TrafficLightEditor editor)
        {
            Color[] c = EditorColors;
            editor.a = c[0]; editor.b = c[1]; editor.c = c[2]; editor.d = c[3]; editor.e = c[4]; editor.f = c[5]; editor.g = c[6];
            editor.h = c[7]; editor.i = c[8]; editor.j = c[9]; editor.k = c[10]; editor.l = c[11]; editor.m = c[12];
        }

        /// <summary>
        /// Editor number i, in its row above the bottom of the HUD: its letter in its colour, the program bar
        /// (TransitionEditor, one marker a step of secondsPerMarker seconds) with the time, and close, less and more.
        /// </summary>
        static TrafficLightEditor LightEditor(Transform bar, int i, GameObject marker)
        {
            string letter = EditorNames[i].ToString();
            GameObject go = Make.Obj("Editor" + letter, bar, 0, 0.3f + 0.6f * i, 0);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("Editor" + letter, Color.white);
            TrafficLightEditor editor = go.AddComponent<TrafficLightEditor>();
            editor.name = letter;
            SetColors(editor);
            editor.nameDisplay = Make.Text("Name", go.transform, "", -5.6f, 0);

            GameObject program = Make.Box("Program", go.transform, -0.6f, 0, 0, 8, 0.4f, Color.gray);
            program.layer = Make.HudLayer;
            TransitionEditor transitions = program.AddComponent<TransitionEditor>();
            transitions.trafficLightMarkPrefab = marker;
            MarkerColorSwitcher colors = marker.GetComponent<MarkerColorSwitcher>();
            transitions.red = colors.red;
            transitions.yellow = colors.yellow;
            transitions.green = colors.green;
            transitions.timeDisplay = Make.Text("Time", go.transform, "", 3.8f, 0);

            Make.Button("Less", go.transform, 4.4f, 0, "-", Make.Msg(program, "DecreaseTime"));
            Make.Button("More", go.transform, 5.3f, 0, "+", Make.Msg(program, "IncreaseTime"));
            Make.Button("Close", go.transform, 6.2f, 0, "x", Make.Msg(program, "CloseEditor"));
            return editor;
        }

        /// <summary>A step of a light's program: a click turns it from red to yellow to green and back.</summary>
        static GameObject MarkerPrefab()
        {
            GameObject marker = Make.Prefab("Marker");
            marker.layer = Make.HudLayer;
            marker.transform.localScale = new Vector3(0.18f, 0.35f, 1);
            marker.AddComponent<MeshFilter>();
            MarkerColorSwitcher colors = marker.AddComponent<MarkerColorSwitcher>();
            colors.red = Make.Material("Red", Color.red);
            colors.yellow = Make.Material("Yellow", Color.yellow);
            colors.green = Make.Material("Green", Color.green);
            marker.AddComponent<MeshRenderer>().sharedMaterial = colors.red;
            marker.AddComponent<BoxCollider>();
            Make.On(marker, MouseActionType.MouseClicked, Make.Msg(null, "SwitchColor"));
            return marker;
        }
    }
}
