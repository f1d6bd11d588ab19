/*
 * Builds level 1's street-drawing editor from code, on top of the parts that EditorScene returns:
 * the street palette, local Save and Load with a shared dialog blocker, a draggable compass, the
 * server save dialog, the map-key display and the main menu. Dialogs and the menu are
 * PositionSwitchers that start 20 HUD units up and slide down by (0, -20) when sent
 * SwitchPositionOn. Their buttons drive them by message, not by mouse events. Lists are
 * ScrollPanes whose selection is passed by message to a receiver such as a text box or a loader.
 * TextField is also used by level 10's builder.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>Level 1, draw streets: the street palette, the file dialogs and the editor main menu.</summary>
        static void BuildLevel1()
        {
            // Everything below hangs on the editor scene's HUD camera, cursor, edit bar and grid.
            EditorParts e = EditorScene();
            Transform hud = e.HudCamera.transform;

            GameObject palette = HudBar("Palette", hud, HUDAnchor.left);
            // One tile per entry of DrawableStreets, 0.5 HUD units apart going down from y = 3;
            // the third tile (i = 2) sits at y = 2. Its name is the first element of that street's
            // StreetTypes entry.
            for (int i = 0; i < DrawableStreets.Length; i++)
            {
                GameObject tile = Make.Button((string)StreetTypes[DrawableStreets[i]][0], palette.transform, 0.5f, 3f - 0.5f * i, null,
                    Make.Msg(null, "ChangeCurrentStreet"));
                tile.AddComponent<DrawStreetTileChanger>();
                // All tiles share the "StreetPalette" switch group, so a click lights only the
                // clicked tile with PaletteSelected and turns the others back to their own
                // material.
                Make.Textures(tile, MouseActionType.MouseClicked, MouseActionType.None, MouseActionType.None, "StreetPalette",
                    Make.Material("PaletteSelected", Color.white), tile.GetComponent<Renderer>().sharedMaterial);
            }
            // Delete sits one step below the last tile: with 6 tiles it lands at y = 3 - 0.5 * 6 =
            // 0. It talks to the cursor, not to the tiles.
            Make.Button("DeleteMode", palette.transform, 0.5f, 3f - 0.5f * DrawableStreets.Length, "Delete", Make.Msg(e.Cursor, "SetDeleteMode"));
            // the board behind the tiles: a drag that starts between two of them does not reach the grid
            Make.Box("PaletteBoard", palette.transform, 0.5f, 1f, 0, 1, 4.5f, Color.white);

            // Save and Load get this one gray HUD box; it starts inactive, so it covers nothing
            // until one of them turns it on.
            GameObject blocker = Make.Box("DialogBlocker", hud, 0, 0, 60, 14, 10, Color.gray);
            blocker.layer = Make.HudLayer;
            blocker.SetActive(false);
            GameObject files = Make.Obj("Files");
            Save save = files.AddComponent<Save>();
            save.blocker = blocker;
            // Only Save gets an error tip here; Load is given just the blocker.
            save.errorMessage = Make.ToolTip("SaveError", hud, "The map could not be saved");
            files.AddComponent<Load>().blocker = blocker;
            Make.Button("SaveFile", e.EditBar.transform, -4.1f, -0.3f, "Save", Make.Msg(files, "PerformSave"));
            Make.Button("LoadFile", e.EditBar.transform, -5.0f, -0.3f, "Load", Make.Msg(files, "PerformLoad"));

            // No parent, so the compass is a world object off to the side of the grid, not a HUD
            // element, and it can be dragged.
            GameObject compass = Make.Box("Compass", null, -50, 30, -2, 3, 3, Color.white);
            compass.AddComponent<DragnDropGameobject>();

            MainMenu(hud);
            ServerSaveDialog(hud, e.EditBar.transform);
            MapKey(hud);
        }

        /// <summary>A dialog that slides in when its HUD button is clicked and out with its X.</summary>
        static GameObject Dialog(string name, Transform hud, string opener, Transform bar, float x)
        {
            // The panel starts at y = 20 and z = 4; switching on moves it by (0, -20) to y = 0,
            // and switching off moves it back up.
            GameObject dialog = Panel(name, hud, 20, 4);
            PositionSwitcher slide = dialog.AddComponent<PositionSwitcher>();
            slide.switchOnTranslationDelta = new Vector2(0, -20);
            // With mouse events off, only the X button's SwitchPositionOff and the opener's
            // SwitchPositionOn move the dialog.
            slide.listenToMouseEvents = false;
            dialog.AddComponent<RemotePositionSwitcherControl>();
            // (3.6, 3.15) lies just inside the top-right corner of the 8 x 7 board, whose edges
            // are at x = ±4 and y = ±3.5.
            Make.Button(name + "Close", dialog.transform, 3.6f, 3.15f, "X", Make.Msg(dialog, "SwitchPositionOff"));
            Make.Button(opener, bar, x, -0.8f, opener, Make.Msg(dialog, "SwitchPositionOn"));
            return dialog;
        }

        /// <summary>A text box: a click activates it for typed keys; it sends its text to its receivers.</summary>
        static TextBox TextField(string name, Transform parent, float x, float y, params MessageSender[] textChanged)
        {
            // A 2 x 0.3 white box, 0.2 in front of its parent.
            GameObject go = Make.Box(name, parent, x, y, -0.2f, 2, 0.3f, Color.white);
            Make.Text("Text", go.transform, "");
            TextBox box = go.AddComponent<TextBox>();
            box.activeColor = Color.yellow;
            box.inactiveColor = Color.white;
            // textChanged may be empty: the map-key boxes pass no receivers, and level 10 sets the
            // receivers of its name box afterwards.
            box.textChangedMessages = textChanged;
            Make.On(go, MouseActionType.MouseClicked, Make.Msg(null, "Activate"));
            return box;
        }

        /// <summary>Saving the map on the server: the user's maps, the name box and Save (SaveScene).</summary>
        static void ServerSaveDialog(Transform hud, Transform bar)
        {
            GameObject dialog = Dialog("ServerSaveDialog", hud, "SaveToServer", bar, -0.5f);
            SaveScene save = dialog.AddComponent<SaveScene>();
            save.successMessage = Make.ToolTip("SaveSuccess", hud, "The map was saved");
            save.errorMessage = Make.ToolTip("SaveServerError", hud, "The map could not be saved on the server");
            // A pick in the server list copies its text into the name box through SetText, and the
            // box forwards any text change to SaveScene's SetSceneName. A picked name therefore
            // becomes the name saved under.
            TextBox name = TextField("MapNameBox", dialog.transform, 0, -2.1f, Make.Msg(dialog, "SetSceneName"));
            // The list starts with no data or values, so this builder adds none of its entries.
            ScrollPane maps = List("ServerMapList", dialog.transform, null, null);
            maps.selectionChangeMessages = new[] { Make.Msg(name.gameObject, "SetText") };
            Make.Button("SaveMap", dialog.transform, 2.4f, -2.8f, "Save", Make.Msg(dialog, "PerformSave"));
        }

        /// <summary>The map's id and key on the server (SceneKey), in two read-only boxes.</summary>
        static void MapKey(Transform hud)
        {
            GameObject bar = HudBar("MapKeyBar", hud, HUDAnchor.downCenter);
            SceneKey key = Make.Obj("SceneKey", bar.transform).AddComponent<SceneKey>();
            key.sceneIDDisplay = TextField("MapIdDisplay", key.transform, -1, 0.3f);
            key.sceneKeyDisplay = TextField("MapKeyDisplay", key.transform, 1, 0.3f);
            // Both boxes are read-only and only display the id (left, x = -1) and the key (right,
            // x = 1).
            key.sceneIDDisplay.readOnly = key.sceneKeyDisplay.readOnly = true;
            key.errorMessage = Make.ToolTip("MapKeyError", hud, "The map is not on the server");
        }

        /// <summary>
        /// The editor main menu: its panels (main menu, help, help 2, tutorials, load dialog) slide in with the
        /// "Menu" button and out with their "Close" buttons; the main menu's list sends the manager's methods.
        /// </summary>
        static void MainMenu(Transform hud)
        {
            // The root starts 20 units up, so all five panels are off screen until Menu slides the
            // root down.
            GameObject root = Make.Obj("MainMenuRoot", hud, 0, 20, 3);
            PositionSwitcher slide = root.AddComponent<PositionSwitcher>();
            slide.switchOnTranslationDelta = new Vector2(0, -20);
            slide.listenToMouseEvents = false;
            // Any nonzero SHOW_SUMMARY pref makes the menu start switched on; when the pref is
            // missing, the default 0 keeps it hidden.
            slide.isOn = PlayerPrefs.GetInt(EditorModeManager.SHOW_SUMMARY, 0) != 0;
            root.AddComponent<RemotePositionSwitcherControl>();

            GameObject managerObject = Make.Obj("MainMenuManager", root.transform);
            MainMenuManager manager = managerObject.AddComponent<MainMenuManager>();
            manager.mainMenu = Panel("MainMenu", root.transform);
            manager.helpScreen = Panel("HelpScreen", root.transform);
            manager.helpScreen2 = Panel("HelpScreen2", root.transform);
            manager.tutorialList = Panel("TutorialList", root.transform);
            manager.loadDialog = Panel("LoadDialog", root.transform);

            // Labels and message names pair up by index; for example, "Load a map" maps to
            // ShowLoadDialog. A selection sends SendSelectedMessage to the list's own object,
            // where MainMenuCommands is given the manager.
            ScrollPane list = List("MainMenuList", manager.mainMenu.transform,
                new List<string> { "Help", "Tutorials", "Load a map", "Test a map", "Exit" },
                new List<string> { "ShowHelp", "ShowTutorials", "ShowLoadDialog", "ShowLoadDialogTest", "ExitGame" });
            list.selectionChangeMessages = new[] { Make.Msg(null, "SendSelectedMessage") };
            // Only three of the five entries show at once; the others are reached with the list's
            // Up and Down buttons.
            list.visibleElements = 3;
            list.gameObject.AddComponent<MainMenuCommands>().manager = manager;

            Make.Text("Text", manager.helpScreen.transform, "Draw streets on the grid, then switch modes with the buttons above.");
            Make.Button("HelpNext", manager.helpScreen.transform, 2, -3, "Next", Make.Msg(managerObject, "ShowHelp2"));
            Make.Button("HelpBack", manager.helpScreen.transform, -2, -3, "Back", Make.Msg(managerObject, "ShowMainMenu"));
            Make.Text("Text", manager.helpScreen2.transform, "Undo and redo take back changes; save your map to the server.");

            // GetTutorials and a player-mode LoadScene share the list's object, so Play's
            // LoadSelectedTutorial reaches both.
            GetTutorials tutorials = List("TutorialMapList", manager.tutorialList.transform, null, null).gameObject.AddComponent<GetTutorials>();
            LoadScene tutorialLoad = tutorials.gameObject.AddComponent<LoadScene>();
            tutorialLoad.playerMode = true;
            tutorialLoad.errorMessage = Make.ToolTip("TutorialLoadError", hud, "The tutorial could not be loaded");
            Make.Button("PlayTutorial", manager.tutorialList.transform, 0, -3, "Play", Make.Msg(tutorials.gameObject, "LoadSelectedTutorial"));

            // A pick in the load list hands its text to this LoadScene's SetSceneName; Load then
            // sends PerformLoad to the same dialog.
            LoadScene load = manager.loadDialog.AddComponent<LoadScene>();
            load.successMessage = Make.ToolTip("LoadSuccess", hud, "The map was loaded");
            load.errorMessage = Make.ToolTip("LoadServerError", hud, "The map could not be loaded from the server");
            List("ServerLoadList", manager.loadDialog.transform, null, null).selectionChangeMessages = new[] { Make.Msg(manager.loadDialog, "SetSceneName") };
            Make.Button("LoadMap", manager.loadDialog.transform, 0, -3, "Load", Make.Msg(manager.loadDialog, "PerformLoad"));
            Make.Button("Help2Back", manager.helpScreen2.transform, -2, -3, "Back", Make.Msg(managerObject, "ShowHelp"));

            // Every panel's X slides the whole root away, not just that panel, and all five panels
            // start inactive.
            foreach (GameObject panel in new[] { manager.mainMenu, manager.helpScreen, manager.helpScreen2, manager.tutorialList, manager.loadDialog })
            {
                Make.Button(panel.name + "Close", panel.transform, 3, 3, "X", Make.Msg(root, "SwitchPositionOff"));
                panel.SetActive(false);
            }
            GameObject menuBar = HudBar("MenuBar", hud, HUDAnchor.downLeft);
            // The order matters: the manager is told to show the main menu first, then the root
            // slides in.
            Make.Button("Menu", menuBar.transform, 0.5f, 0.3f, "Menu",
                Make.Msg(managerObject, "ShowMainMenu"), Make.Msg(root, "SwitchPositionOn"));
        }

        /// <summary>A panel: its controls stand in HUD units on its 8 x 7 board, which takes the clicks between them.</summary>
        static GameObject Panel(string name, Transform parent, float y = 0, float z = 0)
        {
            GameObject panel = Make.Obj(name, parent, 0, y, z);
            // The board is centred on the panel and spans x ±4 and y ±3.5, the range where its
            // controls are placed.
            Make.Box("Board", panel.transform, 0, 0, 0, 8, 7, Color.white);
            return panel;
        }

        /// <summary>A scroll list: its elements are TextLabels that report their selection upwards.</summary>
        static ScrollPane List(string name, Transform parent, List<string> data, List<string> values)
        {
            // At z = -0.2 the list stands in front of the board it is placed on.
            GameObject go = Make.Obj(name, parent, 0, 0, -0.2f);
            Make.Obj("data", go.transform);
            ScrollPane pane = go.AddComponent<ScrollPane>();
            // Up and Down, at x = 2 and y = ±1, send their scroll messages to the list's own
            // object.
            pane.upButton = Make.Button(name + "Up", go.transform, 2, 1, "Up", Make.Msg(go, "ScrollUp")).transform;
            pane.downButton = Make.Button(name + "Down", go.transform, 2, -1, "Down", Make.Msg(go, "ScrollDown")).transform;
            pane.elementPrefab = ListElement();
            // data and values may be null; three of the four callers pass null for both.
            pane.data = data;
            pane.values = values;
            return pane;
        }

        static GameObject ListElement()
        {
            GameObject element = Make.Prefab("ListElement");
            element.layer = Make.HudLayer;
            // Each element is a 3 x 0.3 HUD-layer bar with a collider, so a click on its text area
            // can reach it.
            element.transform.localScale = new Vector3(3, 0.3f, 1);
            element.AddComponent<MeshFilter>();
            element.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("ListElement", Color.white);
            element.AddComponent<BoxCollider>();
            Make.Text("Text", element.transform, "");
            // The tool tip sits 0.5 in front of its element, so it draws over the neighbouring
            // rows.
            GameObject tip = Make.Obj("ToolTip", element.transform, 0, 0, -0.5f);
            tip.AddComponent<MeshRenderer>();
            Make.Text("Text", tip.transform, "");
            tip.AddComponent<ToolTipBox>();
            element.AddComponent<TextLabel>();
            // A click sends Select, which is how the element reports its selection to the list.
            Make.On(element, MouseActionType.MouseClicked, Make.Msg(null, "Select"));
            return element;
        }
    }
}
