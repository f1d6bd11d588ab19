using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>The layer of the hand-signal icons: TouchHandSignal's raycast hits only it.</summary>
        public const int SignalLayer = 14;

        /// <summary>
        /// The ride on levels 8 and 11 beside the player's bike: the scenario that leads from objective to objective, the
        /// arrow to the next one, the hand-signal icons in front of the bike's camera, the HUD that PlayerMonitor shows, and
        /// what the monitor calls when the ride ends (the event sender, the session, the situations' analysis). It comes
        /// before the traffic: the SimulationBuilder starts the game with the scenario, which must have started first.
        /// </summary>
        static void Ride(EditorParts e, GameObject bike)
        {
            // The bike's camera must be a direct child named "BikeCamera".
            Transform camera = bike.transform.Find("BikeCamera");
            // GameBuildings comes first, so the BuildingAdder exists before the traffic is built.
            GameBuildings();
            GameObject bar = HudBar("RideBar", e.HudCamera.transform, HUDAnchor.upCenter);

            // the scenario: the objectives of the map ("PS" + order) in order, a marker at the next one
            GameObject scenario = new GameObject("PlayerScenario");
            PlayerScenario objectives = scenario.AddComponent<PlayerScenario>();
            // The scenario moves the player to the start.
            objectives.movePlayerToStart = true;
            objectives.markerPrefab = ObjectiveMarkerPrefab();
            scenario.GetComponent<ObjectiveListBuilder>().noObjectiveWarning =
                Make.Text("NoObjectiveWarning", bar.transform, "KEINE ZIELE", 0, -2.5f).gameObject;
            scenario.AddComponent<DebugTextDrawer>().text = "";
            scenario.AddComponent<PlayerScenariodrawer>();

            // the arrow above the handlebar that turns to the next objective
            GameObject arrow = Make.Obj("Arrow", bike.transform, 0, 2.2f, 3);
            arrow.AddComponent<MeshFilter>();
            arrow.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("Arrow", Color.yellow);
            arrow.AddComponent<ArrowScript>();

            // the hand signals: a tap on an icon signals right (2 s) or left (-2 s)
            SignalIcon("RightSignalIcon", camera, 0.2f, 2f);
            SignalIcon("LeftSignalIcon", camera, -0.2f, -2f);

            // The bike must carry a PlayerMonitor; the HUD texts are filled into it here.
            Monitor(bike.GetComponent<PlayerMonitor>(), bar.transform);
            Density(e.HudCamera.transform);
            // the hint of the first tutorial map (T1, map 20 of the player menu's list)
            GameObject panel = Make.Obj("TutorialMessage", e.HudCamera.transform, 0, 0, 20);
            panel.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("TutorialMessage", Color.white);
            TutorialMessage tutorial = panel.AddComponent<TutorialMessage>();
            tutorial.tutorialID = 20;
            tutorial.title = "TUTORIAL";
            tutorial.text = "Wische nach oben, um loszufahren";
            Make.Text("Title", tutorial.transform, "", 0, 0.3f);
            Make.Text("Text", tutorial.transform, "", 0, -0.1f);

            GameObject data = new GameObject("DataAccess");
            data.AddComponent<DataAccess>();
            data.AddComponent<SessionManager>();
            new GameObject("SituationsExtractor").AddComponent<SituationsExtractor>();
        }

        /// <summary>
        /// The map's buildings, placed by the BuildingAdder in static mode: blank bodies that stand up from the ground when
        /// the grid turns, without the editor's buttons. They hide the traffic's entrances from the player, and the
        /// generator of the game makes vehicles only out of the player's sight.
        /// </summary>
        static void GameBuildings()
        {
            BuildingAdder adder = new GameObject("BuildingAdder").AddComponent<BuildingAdder>();
            // In static mode the adder builds from these plain prefabs, which have no Rotate or
            // Delete buttons.
            adder.staticMode = true;
            adder.prefabs = new GameObject[Buildings.Length];
            for (int i = 0; i < Buildings.Length; i++)
            {
                GameObject building = Make.Prefab((string)Buildings[i][0]);
                building.AddComponent<MeshFilter>();
                building.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(building.name, Color.white);
                // There is no axis swap here and no car rotation, so width and height lie on x and
                // y. The shop's collider, for example, is (6, 4, 8).
                building.AddComponent<BoxCollider>().size = new Vector3((int)Buildings[i][1], (int)Buildings[i][2], 8);
                // Only the tree flag is set; these prefabs never mark a car.
                building.AddComponent<Building>().isTree = (string)Buildings[i][3] == "tree";
                adder.prefabs[i] = building;
            }
        }

        /// <summary>The marker of the next objective: a trigger that the bike rides into (PlayerObjective).</summary>
        static GameObject ObjectiveMarkerPrefab()
        {
            GameObject marker = Make.Prefab("ObjectiveMarker");
            marker.AddComponent<MeshFilter>();
            marker.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("ObjectiveMarker", Color.green);
            BoxCollider box = marker.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // A centre of 1 with a height of 2 makes the trigger span y 0 to 2 above the marker's
            // origin, 3 x 3 across.
            box.center = new Vector3(0, 1, 0);
            box.size = new Vector3(3, 2, 3);
            marker.AddComponent<PlayerObjective>();
            return marker;
        }

        /// <summary>A hand-signal icon 0.5 in front of the camera, its collider inside the bike's body box: it meets nothing before the bike.</summary>
        static void SignalIcon(string name, Transform camera, float x, float signalTime)
        {
            GameObject icon = Make.Box(name, camera, x, -0.125f, 0.5f, 0.075f, 0.075f, Color.white);
            // This overrides the box's z scale of 1 with 0.25, giving the icon its depth.
            icon.transform.localScale = new Vector3(0.075f, 0.075f, 0.25f);
            // The icon moves onto the signal layer after Make.Box, so it leaves the layer copied
            // from the camera.
            icon.layer = SignalLayer;
            TouchHandSignal signal = icon.AddComponent<TouchHandSignal>();
            signal.fpsCam = camera.GetComponent<Camera>();
            signal.targetSignalTime = signalTime;
        }

        /// <summary>The warnings, notifications, timer and marks that PlayerMonitor shows, each with its text.</summary>
        static void Monitor(PlayerMonitor monitor, Transform bar)
        {
            // 44100 samples at 44100 Hz, one channel: each clip lasts one second.
            monitor.errorSound = AudioClip.Create("Error", 44100, 1, 44100, false);
            monitor.correctSound = AudioClip.Create("Correct", 44100, 1, 44100, false);
            monitor.leveCompleteSound = AudioClip.Create("LevelComplete", 44100, 1, 44100, false);
            // The warnings stack down from -1 in steps of 0.4, so no two overlap.
            monitor.stopWarning = Make.Text("StopWarning", bar, "STOPP", 0, -1).gameObject;
            // As a child of the stop warning, the light is hidden whenever the warning is
            // inactive.
            Light light = Make.Obj("WarningLight", monitor.stopWarning.transform, 0, 0.4f, 0).AddComponent<Light>();
            light.color = Color.red;
            light.gameObject.AddComponent<WarningLightBlinker>();
            monitor.oppositeDirWarning = Make.Text("OppositeDirWarning", bar, "FALSCHE RICHTUNG", 0, -1.4f).gameObject;
            monitor.outOfAreaWarning = Make.Text("OutOfAreaWarning", bar, "AUF STRAßE", 0, -1.8f).gameObject;
            monitor.mustMoveWarning = Make.Text("MustMoveWarning", bar, "WEITERFAHREN", 0, -2.2f).gameObject;
            monitor.wrongHandSignal = Make.Text("WrongHandSignal", bar, "FALSCHES HANDZEICHEN", 0, -2.6f).gameObject;
            monitor.goodJobNitification = Make.Text("GoodJobNotification", bar, "GUT GEMACHT", 0, -3f).gameObject;
            monitor.objectiveCompletedNotification = Make.Text("ObjectiveCompleted", bar, "ZIELPUNKT", 0, -3.4f).gameObject;
            monitor.levelCompleteMessage = Make.Text("LevelComplete", bar, "GESCHAFFT", 0, -4f).gameObject;
            // The signal marks sit one unit to either side of the bar's centre, and the timer sits
            // at x 3.
            monitor.rightSignal = Make.Text("RightSignalMark", bar, ">", 1, -0.5f).gameObject;
            monitor.leftSignal = Make.Text("LeftSignalMark", bar, "<", -1, -0.5f).gameObject;
            monitor.timerDisplay = Make.Text("Timer", bar, "", 3, -0.5f).gameObject;
        }

        /// <summary>The traffic density of the next ride: HUD buttons that TrafficDensityDialog answers, and its counts.</summary>
        static void Density(Transform hud)
        {
            GameObject bar = HudBar("RideDensityBar", hud, HUDAnchor.downLeft);
            TrafficDensityDialog dialog = bar.AddComponent<TrafficDensityDialog>();
            dialog.pedsCountDisplay = Make.Text("RidePedestrians", bar.transform, "", 1.4f, 0.9f);
            dialog.vecsCountDisplay = Make.Text("RideVehicles", bar.transform, "", 1.4f, 0.5f);
            DensityButton("RidePedestriansDown", bar, 0.5f, 0.9f, "-", "DecreasePedestriansDensity");
            DensityButton("RidePedestriansUp", bar, 2.3f, 0.9f, "+", "IncreasePedestriansDensity");
            DensityButton("RideVehiclesDown", bar, 0.5f, 0.5f, "-", "DecreaseVehiclesDensity");
            DensityButton("RideVehiclesUp", bar, 2.3f, 0.5f, "+", "IncreaseVehiclesDensity");
        }

        /// <summary>
        /// The button's text starts empty; HUDButton gets the label and sends its message to the
        /// dialog object.
        /// </summary>
        static void DensityButton(string name, GameObject dialog, float x, float y, string label, string message)
        {
            // Every density button is 0.4 x 0.3 at z 1 on the dialog's bar.
            GameObject button = Make.Box(name, dialog.transform, x, y, 1, 0.4f, 0.3f, Color.gray);
            Make.Text("Label", button.transform, "");
            HUDButton hud = button.AddComponent<HUDButton>();
            hud.messageReceiver = dialog;
            hud.message = message;
            hud.label = label;
        }
    }
}
