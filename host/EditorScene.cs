/*
 * Builds the scene objects that the editor levels share. MapParts makes what a map load needs: the
 * state repository, the street types and the 120 by 80 "Grid". EditorScene adds undo and redo, the
 * main and HUD cameras, the crossing filler's wait screen, the optional cursor, and the HUD bars
 * whose buttons send messages to the EditorModeManager. HudCameraObject has to run before
 * HoverToolTip, which finds the HUD camera by its tag, and before the HudBar calls that hang bars
 * under its transform. The level builders take the returned EditorParts and add their own
 * components to its objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// The grid's size in cells; with cellSize 1 from MapParts, that is 120 by 80 world units,
        /// or 9600 cells.
        /// </summary>
        public const int GridWidth = 120, GridHeight = 80;

        /// <summary>The objects that every editor level's scene held in common.</summary>
        public sealed class EditorParts
        {
            /// <summary>
            /// Filled in two stages: MapParts sets Repository, Streets and Grid, and EditorScene
            /// sets the rest, leaving Cursor null when withCursor is false.
            /// </summary>
            public GameObject Repository, Streets, Grid, MainCamera, HudCamera, Cursor, Manager, ModeBar, EditBar;
        }

        /// <summary>
        /// Each row holds the button's object name, its label and the EditorModeManager message it
        /// sends; the row's index sets the button's place on the mode bar.
        /// </summary>
        static readonly string[][] Modes =
        {
            new[] { "DrawStreets", "Streets", "SetDrawStreetsMode" },
            new[] { "TrafficSigns", "Signs", "SetAddTrafficSignsMode" },
            new[] { "EditPaths", "Paths", "SetEditPathsMode" },
            new[] { "EditCrossings", "Crossings", "SetEditCrossingsMode" },
            new[] { "Play", "Play", "SetPlayMode" },
            new[] { "TrafficLights", "Lights", "SetEditTrafficLights" },
            new[] { "Environment", "Environment", "SetEnvironmentAndObjectives" },
            new[] { "ViewEvents", "Events", "ViewEvents" },
            new[] { "Game", "Game", "PlayGame" },
        };

        /// <summary>
        /// Every editor level: the map's repository and street types, "Grid", the cameras, "Cursor", the
        /// EditorModeManager and the HUD with the mode buttons, undo, redo, new file and exit. On the play level the
        /// main camera looks down on the 3D scene and flies (CameraFly) instead of the 2D editor camera.
        /// </summary>
        static EditorParts EditorScene(bool withCursor = true, bool flyCamera = false)
        {
            EditorParts e = MapParts();
            e.Repository.AddComponent<Undo>();
            e.Repository.AddComponent<Redo>();

            e.MainCamera = new GameObject("Main Camera");
            e.MainCamera.tag = "MainCamera";
            e.MainCamera.transform.position = new Vector3(0, 0, -10);
            Camera main = e.MainCamera.AddComponent<Camera>();
            main.orthographic = true;
            // Half the view's height, so the camera shows 140 units from top to bottom, more than
            // the grid's 80 rows.
            main.orthographicSize = 70;
            // The clip range of -1000 to 1000 around the camera's z = -10 takes in objects on both
            // sides of it along z.
            main.nearClipPlane = -1000;
            main.farClipPlane = 1000;
            if (flyCamera)
            {
                // Turned 90 degrees about x, the camera looks down the y axis onto the 3D scene
                // instead of along z.
                e.MainCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
                e.MainCamera.AddComponent<CameraFly>();
            }
            else
            {
                // zoomed out at most as far as EditorModeManager starts it (70)
                e.MainCamera.AddComponent<Fixed2DCamera>().maxZoomFOV = 70;
            }

            e.HudCamera = HudCameraObject();
            Camera hud = e.HudCamera.GetComponent<Camera>();
            if (!flyCamera) e.MainCamera.AddComponent<NoMouseOnGrid>().cam = hud;

            CrossingFiller filler = e.Grid.AddComponent<CrossingFiller>();
            // The blocker box and the wait text start inactive; the CrossingFiller holds them so
            // it can switch them on.
            filler.guiBlocker = Make.Box("GuiBlocker", e.HudCamera.transform, 0, 0, 50, 14, 10, Color.gray);
            filler.guiBlocker.SetActive(false);
            filler.waitingMessage = Make.Text("WaitingMessage", e.HudCamera.transform, "Please wait...", 0, 0, 40).gameObject;
            filler.waitingMessage.SetActive(false);

            if (withCursor)
            {
                // Levels built with withCursor false, such as the play level, have no Cursor, and
                // their Cursor field stays null.
                e.Cursor = CursorObject(e.Grid.GetComponent<EditorGrid>(), hud);
            }

            e.ModeBar = HudBar("ModeBar", e.HudCamera.transform, HUDAnchor.upLeft);
            e.EditBar = HudBar("EditBar", e.HudCamera.transform, HUDAnchor.upRight);
            // The manager's object is made before the buttons so that their messages can name it;
            // its EditorModeManager is added later, once the undo and redo buttons exist to hand
            // to it.
            e.Manager = new GameObject("EditorModeManager");
            // Each mode button sends SaveTempMap before its mode message, in that order; the
            // buttons step 0.9 to the right from 0.5, so the ninth, Game, sits at 7.7.
            for (int i = 0; i < Modes.Length; i++)
            {
                Make.Button(Modes[i][0], e.ModeBar.transform, 0.5f + 0.9f * i, -0.3f, Modes[i][1],
                    Make.Msg(e.Manager, "SaveTempMap"), Make.Msg(e.Manager, Modes[i][2]));
            }
            // The edit bar is anchored at the upper right, so these x values are negative and step
            // 0.9 to the left, from -0.5 for Exit to -3.2 for Undo.
            GameObject undo = Make.Button("Undo", e.EditBar.transform, -3.2f, -0.3f, "Undo", Make.Msg(e.Manager, "PerformUndo"));
            GameObject redo = Make.Button("Redo", e.EditBar.transform, -2.3f, -0.3f, "Redo", Make.Msg(e.Manager, "PerformRedo"));
            Make.Button("NewFile", e.EditBar.transform, -1.4f, -0.3f, "New", Make.Msg(e.Manager, "NewFile"));
            Make.Button("Exit", e.EditBar.transform, -0.5f, -0.3f, "Exit", Make.Msg(e.Manager, "ExitApplication"));

            EditorModeManager manager = e.Manager.AddComponent<EditorModeManager>();
            SetLevelIndices(manager);
            manager.undoButton = undo;
            manager.redoButton = redo;
            // HoverToolTip finds the HUD camera by its tag, which HudCameraObject set above.
            manager.undoToolTip = HoverToolTip(undo, "Undo the last change");
            manager.redoToolTip = HoverToolTip(redo, "Redo the change");

            FrameRateCalculator fps = new GameObject("FrameRate").AddComponent<FrameRateCalculator>();
            fps.display = Make.Text("FPS", HudBar("FrameRateBar", e.HudCamera.transform, HUDAnchor.downRight).transform, "", -1, 0.3f);
            // At z = 30 in front of the HUD camera, inside its 0.3 to 100 clip range, the 10 by 7
            // help screen covers most of the HUD's 10 unit tall view (orthographicSize 5).
            GameObject help = Make.Obj("F1Help", e.HudCamera.transform, 0, 0, 30);
            help.transform.localScale = new Vector3(10, 7, 1);
            help.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("HelpScreen", Color.white);
            help.AddComponent<F1HelpShower>();
            return e;
        }

        /// <summary>What loading a map needs: the map's repository, the street types and "Grid".</summary>
        static EditorParts MapParts()
        {
            EditorParts e = new EditorParts();
            e.Repository = new GameObject(GridStateRepository.GRID_STATE_REPOSITORY_NAME);
            e.Repository.AddComponent<GridStateRepository>().maxElements = 10;
            e.Streets = StreetRepositoryObject();
            e.Grid = new GameObject("Grid");
            EditorGrid grid = e.Grid.AddComponent<EditorGrid>();
            grid.width = GridWidth;
            grid.height = GridHeight;
            grid.cellSize = 1f;
            grid.material = Make.Material("Grid", Color.gray);
            grid.color = Color.gray;
            e.Grid.AddComponent<StreetManager>();
            return e;
        }

        /// <summary>The camera of the HUD, tagged HUDCamera, away from the map at x = 1000: the HUD objects are its children.</summary>
        static GameObject HudCameraObject()
        {
            GameObject go = new GameObject("HUDCamera");
            go.tag = HUDCamera.TAG;
            go.layer = Make.HudLayer;
            // Placed at x = 1000, away from the map, so that its small orthographic view holds
            // only the HUD objects under it.
            go.transform.position = new Vector3(1000, 0, 0);
            Camera hud = go.AddComponent<Camera>();
            hud.orthographic = true;
            hud.orthographicSize = 5;
            // Depth 1 draws the HUD after the main camera, whose depth is not set here, so the HUD
            // lies on top.
            hud.depth = 1;
            hud.nearClipPlane = 0.3f;
            hud.farClipPlane = 100;
            // The culling mask holds only the HUD layer's bit, so this camera never draws the map.
            hud.cullingMask = 1 << Make.HudLayer;
            go.AddComponent<HUDCamera>();
            return go;
        }

        /// <summary>The level indices and mode of the EditorModeManager, as every scene set them.</summary>
        static void SetLevelIndices(EditorModeManager manager)
        {
            // The scene indices that EditorModeManager loads: 1 to 9 for the editor modes, and 10
            // and 11 for the player's menu and game, which BuildLevel10 and BuildLevel11 build.
            manager.drawStreetsMapIndex = 1;
            manager.addTrafficSignsMapIndex = 2;
            manager.editPathsMapIndex = 3;
            manager.editCrossingsMapIndex = 4;
            manager.playMapIndex = 5;
            manager.editTrafficLightsIndex = 6;
            manager.environmentAndObjectivesIndex = 7;
            manager.gameIndex = 8;
            manager.viewEventsIndex = 9;
            manager.playerMainIndex = 10;
            manager.playerGameIndex = 11;
            manager.playerMode = PlayerMode;
        }

        /// <summary>A group of HUD elements kept at a corner of the HUD camera.</summary>
        static GameObject HudBar(string name, Transform hud, HUDAnchor anchor)
        {
            GameObject bar = Make.Obj(name, hud);
            HUDElementLock elementLock = bar.AddComponent<HUDElementLock>();
            elementLock.anchor = anchor;
            // Every bar gets lock priority 2; bars differ only in their name and anchor corner.
            elementLock.priority = 2;
            return bar;
        }

        /// <summary>A tool tip that shows while the mouse is over the object.</summary>
        static ToolTipBox HoverToolTip(GameObject owner, string text)
        {
            // The tool tip hangs under the HUD camera found by its tag rather than under its
            // owner, so HudCameraObject must have run first.
            ToolTipBox tip = Make.ToolTip(owner.name + "ToolTip", GameObject.FindWithTag(HUDCamera.TAG).transform, text);
            Make.On(owner, MouseActionType.MouseEntered, Make.Msg(tip.gameObject, "ShowToolTip"));
            Make.On(owner, MouseActionType.MouseExited, Make.Msg(tip.gameObject, "HideToolTip"));
            return tip;
        }

        /// <summary>
        /// The grid cursor: a rendered marker with two child LineRenderers, Vertical and
        /// Horizontal, of two points each, and a Cursor component bound to the grid and the HUD
        /// camera, with a distance tool tip on the HUD.
        /// </summary>
        static GameObject CursorObject(EditorGrid grid, Camera hud)
        {
            GameObject go = new GameObject("Cursor");
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("Cursor", Color.white);
            foreach (string line in new[] { "Vertical", "Horizontal" })
            {
                Make.Obj(line, go.transform).AddComponent<LineRenderer>().SetVertexCount(2);
            }
            Cursor cursor = go.AddComponent<Cursor>();
            cursor.grid = grid;
            cursor.GUICam = hud;
            cursor.material = Make.Material("Cursor", Color.white);
            cursor.color = Color.white;
            cursor.distanceShower = Make.ToolTip("DistanceShower", hud.transform, "");
            return go;
        }
    }
}
