using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// The replay of level 9. On the left the players of the map (MapPlayersList on its ScrollPane); picking one fills
        /// the sessions list, which carries the EventsCache: picking a session loads its events, rating and nickname and
        /// places the actors (prefabs by actor name), the lights, the event markers and the player's steps. Below, the
        /// first / play-stop / end buttons, the time, and the rating box (0-10) that posts the session's evaluation.
        /// </summary>
        static void Replay(EditorParts e)
        {
            Transform hud = e.HudCamera.transform;
            GameObject lists = HudBar("ReplayLists", hud, HUDAnchor.left);
            Make.Text("PlayersLabel", lists.transform, "Players", 1.5f, 3.6f);
            ScrollPane players = List("PlayersList", lists.transform, null, null);
            players.transform.localPosition = new Vector3(1.5f, 2.5f, -0.2f);
            Make.Text("SessionsLabel", lists.transform, "Sessions", 1.5f, 0.6f);
            ScrollPane sessions = List("SessionsList", lists.transform, null, null);
            sessions.transform.localPosition = new Vector3(1.5f, -0.5f, -0.2f);
            players.selectionChangeMessages = new[] { Make.Msg(null, "FetchPlayerSessions") };
            players.gameObject.AddComponent<MapPlayersList>().sessionsList = sessions;
            sessions.selectionChangeMessages = new[] { Make.Msg(null, "GetEvents") };

            EventsCache cache = sessions.gameObject.AddComponent<EventsCache>();
            cache.prefabs = new[]
            {
                PlayerActorPrefab(),
                ActorPrefab("C1", new Vector3(1.8f, 1.4f, 4f), Color.blue),
                ActorPrefab("B1", new Vector3(0.6f, 1.6f, 1.8f), Color.cyan),
                ActorPrefab("E1", new Vector3(0.6f, 1.7f, 0.6f), Color.magenta),
                ActorPrefab("T1", new Vector3(2.4f, 3f, 10f), Color.white),
                ActorPrefab(EventReporter.TRAFFIC_LIGHT, new Vector3(0.5f, 3f, 0.5f), Color.green),
            };
            cache.playerStep = PlayerStepPrefab();
            cache.eventMarkerPrefab = EventMarkerPrefab();
            cache.accedent = new Texture2D(1, 1) { name = "AccidentIcon" };
            cache.dangerousEvent = new Texture2D(1, 1) { name = "DangerIcon" };
            cache.infoEvent = new Texture2D(1, 1) { name = "InfoIcon" };
            cache.accedentColor = Color.red;
            cache.dangerousColor = Color.yellow;
            cache.infoColor = Color.green;

            GameObject session = HudBar("SessionBar", hud, HUDAnchor.upCenter);
            cache.nameDisplay = Make.Text("NameDisplay", session.transform, "", 0, -1f);
            cache.completedMessage = Make.Text("MapCompleted", session.transform, "Map completed", 0, -1.4f).gameObject;
            cache.notCompletedMessage = Make.Text("MapNotCompleted", session.transform, "Map not completed", 0, -1.4f).gameObject;

            GameObject bar = HudBar("ReplayBar", hud, HUDAnchor.downCenter);
            Make.Button("First", bar.transform, -1f, 0.4f, "|<", Make.Msg(cache.gameObject, "JumpToFirst"));
            Make.Button("PlayStop", bar.transform, 0f, 0.4f, ">", Make.Msg(cache.gameObject, "CycleState"));
            Make.Button("End", bar.transform, 1f, 0.4f, ">|", Make.Msg(cache.gameObject, "JumpToEnd"));
            cache.timeDisplay = Make.Text("TimeDisplay", bar.transform, "", 2.2f, 0.4f);
            Make.Text("RatingLabel", bar.transform, "Rating (0-10)", -3.6f, 0.4f);
            cache.evaluationDisplay = TextField("RatingBox", bar.transform, -2.3f, 0.4f, Make.Msg(cache.gameObject, "UpdateSessionEvaluation"));

            new GameObject("DataVisualizer").AddComponent<DataVisualizer>().lineMat = Make.Material("DataLine", Color.white);
        }

        /// <summary>An actor of the replay: a coloured body named as the actors it stands for (EventsCache.FindPrefab).</summary>
        static GameObject ActorPrefab(string name, Vector3 size, Color color)
        {
            GameObject actor = Make.Prefab(name);
            actor.transform.localScale = size;
            actor.AddComponent<MeshFilter>();
            actor.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, color);
            return actor;
        }

        /// <summary>The player on the bike: its head ("Look") turns where the player looked (the K events).</summary>
        static GameObject PlayerActorPrefab()
        {
            GameObject player = ActorPrefab(EventReporter.PLAYER, new Vector3(0.6f, 1.6f, 1.8f), Color.red);
            GameObject look = Make.Obj("Look", player.transform, 0, 1f, 0);
            look.AddComponent<MeshFilter>();
            look.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("Look", Color.red);
            return player;
        }

        /// <summary>A step of the player's way: a line between two moves; a click on it sets the replay to its time.</summary>
        static GameObject PlayerStepPrefab()
        {
            GameObject step = Make.Prefab("PlayerStep");
            LineRenderer line = step.AddComponent<LineRenderer>();
            line.SetVertexCount(2);
            line.SetWidth(0.3f, 0.3f);
            line.sharedMaterial = Make.Material("PlayerStep", Color.red);
            step.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.2f, 0.8f);
            step.AddComponent<PlayerStep>();
            return step;
        }

        /// <summary>
        /// An event's marker on the map: its icon, and the tool tip with the event's text on a box of the event's colour,
        /// shown while the mouse is over it; a click sets the replay to the event's time.
        /// </summary>
        static GameObject EventMarkerPrefab()
        {
            GameObject marker = Make.Prefab("EventMarker");
            marker.AddComponent<MeshFilter>();
            marker.AddComponent<MeshRenderer>().sharedMaterial = Make.Material("EventMarker", Color.white);
            marker.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 2f);
            marker.AddComponent<EventMarker>();
            ToolTipBox tip = Make.ToolTip("ToolTip", marker.transform, "");
            tip.GetComponent<Renderer>().sharedMaterial = Make.Material("EventText", Color.white);
            Make.On(marker, MouseActionType.MouseClicked, Make.Msg(null, "MoveToEventTime"));
            Make.On(marker, MouseActionType.MouseEntered, Make.Msg(tip.gameObject, "ShowToolTip"));
            Make.On(marker, MouseActionType.MouseExited, Make.Msg(tip.gameObject, "HideToolTip"));
            return marker;
        }
    }
}
