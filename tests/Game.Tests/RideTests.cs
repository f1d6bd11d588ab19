using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The ride on level 8, its objectives and the player monitor.</summary>
    public class RideTests
    {
        /// <summary>
        /// The cross of two streets with three objectives on the eastbound lane (the crossing's entrance, its exit and the
        /// lane's end), switched to Game: the bike stands halfway up to the start. With a server, the map is saved there
        /// first, so that the ride has a session and its events are kept.
        /// </summary>
        internal static TrafficVehicle Ride(bool server = false, System.Action beforeGame = null)
        {
            Game.StartEditor(server);
            // A drag that starts and ends at the same point places one objective there; the three
            // x positions are the entrance, the exit and the lane's end.
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 30", "click Environment", "frames 20",
                "click Objectives", "drag 495.5 388.4 495.5 388.4", "drag 528.5 388.4 528.5 388.4", "drag 638.2 388.4 638.2 388.4");
            if (server)
            {
                // With a server, the streets are drawn and the map is saved as "ride" before the
                // switch, so the ride gets a session.
                Game.Run("click DrawStreets", "frames 20", "click SaveToServer", "frames 10", "click MapNameBox", "type ride", "click SaveMap", "frames 2");
            }
            // Runs after the map is built and before the switch to Game, so any prefs it sets are
            // in place when level 8 starts.
            if (beforeGame != null) beforeGame();
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 20");
            return GlobalSceneManager.GetPlayerVehicle();
        }

        static string Shown() { return Host.Session.Show(); }

        /// <summary>The events of the ride but the moves and looks that the telemetry reports every half second.</summary>
        static string[] Events() { return EventReporter.GetEventCache().Where(e => e.data != "M" && e.data != "K").Select(e => e.owner + e.data).ToArray(); }

        [Fact]
        public void TheBikeSpeedsUpUnderASwipeOrUpSteersUnderTiltBrakesAndSignals()
        {
            TrafficVehicle bike = Ride();
            Assert.Equal(new Vector3(-13, 0, -1.8f), bike.transform.position);
            Assert.Equal(90, bike.transform.eulerAngles.y, 1);

            Game.Run("hold w", "frames 10", "release w");
            // 10 frames (0.2 s) of w bring the speed to between 5 and 20.
            Assert.InRange(bike.currentSpeed, 5, 20);
            Game.Run("hold Brake", "frames 30", "release Brake");
            Assert.Equal(0, bike.currentSpeed);

            Game.Run(Game.SwipeUp, "frames 40");
            // 40 frames (0.8 s) after a swipe up, the bike is at 20.
            Assert.Equal(20, bike.currentSpeed);
            // the bike's sound goes on while it rides
            Assert.True(bike.GetComponent<BikingController>().bikeSound.time > 0.5f);
            Vector3 riding = bike.transform.position;
            Game.Run("tilt 0.3", "frames 25", "tilt 0");
            // Tilting right for 25 frames turns the heading from 90 to between 95 and 110, so the
            // bike keeps moving east and moves toward negative z.
            Assert.InRange(bike.transform.eulerAngles.y, 95, 110);
            Assert.True(bike.transform.position.x > riding.x + 2 && bike.transform.position.z < riding.z);
            Game.Run(Game.SwipeDown, "frames 40");
            Assert.Equal(0, bike.currentSpeed);

            // a tap on the right hand-signal icon, in front of the bike's camera
            Vector3 icon = Camera.main.WorldToScreenPoint(Game.Find("Player/BikeCamera/RightSignalIcon").transform.position);
            Game.Run("touch " + icon.x + " " + icon.y);
            Assert.Equal(DirectionLabel.Right, bike.intendedTurn);
            Assert.True(Game.Find<Animator>("Player/BikeCamera/Arms").GetBool("RightSignal"));
            // 360 frames are 7.2 s; by then the signal is back to Forward.
            Game.Run("frames 360");
            Assert.Equal(DirectionLabel.Forward, bike.intendedTurn);
        }

        [Fact]
        public void AnObjectiveReachedMovesTheMarkerToTheNextUntilTheScenarioIsFinished()
        {
            TrafficVehicle bike = Ride();
            CompiledGraph graph = Object.FindObjectOfType<CompiledGraph>();
            PlayerScenario scenario = Object.FindObjectOfType<PlayerScenario>();
            ArrowScript arrow = Object.FindObjectOfType<ArrowScript>();
            Assert.Equal(new Vector3(3, 0, -1.8f), Game.Find("ObjectiveMarker(Clone)").transform.position);
            Assert.Equal(new Vector3(3, 0, -1.8f), graph.GetNodePosition(arrow.currentObjectiveNode));

            Game.Run(Game.SwipeUp, "frames 160");
            // 160 frames (3.2 s) of riding reach the second objective, so the marker moves on to
            // the third, at x 23.
            Assert.Equal(new Vector3(23, 0, -1.8f), Game.Find("ObjectiveMarker(Clone)").transform.position);
            Assert.Equal(new Vector3(23, 0, -1.8f), graph.GetNodePosition(arrow.currentObjectiveNode));
            Assert.Contains("ObjectiveCompleted: ZIELPUNKT", Shown());
            Assert.False(scenario.Finished());

            // 190 more frames reach the lane's end; with the last objective done, the marker is
            // removed.
            Game.Run("frames 190");
            Assert.True(scenario.Finished());
            Assert.Null(GameObject.Find("ObjectiveMarker(Clone)"));
        }

        [Fact]
        public void StandingStillWarnsAndReportsMMAndTheGoalCompletesTheLevel()
        {
            Ride(server: true);
            // 500 frames are 10 s without moving.
            Game.Run("frames 500");
            Assert.Contains("MustMoveWarning: WEITERFAHREN", Shown());
            Assert.Equal(new[] { "SMM", "PU" }, Events());

            Game.Run(Game.SwipeUp, "frames 325", Game.SwipeDown, "frames 40");
            Assert.Contains("LevelComplete: GESCHAFFT", Shown());
            // The crossing events "PC" are left out of this comparison.
            Assert.Equal(new[] { "SMM", "PU", "PO", "PO", "SLC" }, Events().Where(e => e != "PC").ToArray());
            // These are the values the player menu test sets to start from a completed map.
            Assert.Equal(1, PlayerPrefs.GetInt("AutoLoadNextMap"));
            Assert.Equal(1, PlayerPrefs.GetInt("LastCompletedMapIndex"));
            // the summary: the player menu shows the map just played
            Game.RunUntilLevel(10, 200);
            Game.Run("frames 2");
            Assert.Equal(DataLogic.SceneID.ToString(), Object.FindObjectOfType<PlayerMapLoader>().mapID.GetText());
        }
    
        [Fact]
        public void AgainstTheLaneOffTheRoadAndOutOfTimeEachWarnAndReport()
        {
            // The time limit is set before the switch to Game, so the ride starts with 32 s.
            TrafficVehicle bike = Ride(true, () => PlayerPrefs.SetFloat("TimeLimit", 32));
            // turned round where it stands: against its lane
            Game.Run("tilt 0.5", "frames 300", "tilt 0");
            Assert.Contains("OppositeDirWarning: FALSCHE RICHTUNG", Shown());
            Assert.Contains("Timer: 25", Shown());
            Assert.Equal(new[] { "PT", "SOD" }, Events().Distinct().ToArray());

            // a quarter further round and off the road
            Game.Run("tilt 0.5", "frames 100", "tilt 0", Game.SwipeUp, "frames 250");
            // -1: the bike is on no edge of the graph.
            Assert.Equal(-1, bike.currentEdge);
            Assert.Contains("OutOfAreaWarning: AUF STRAßE [2", Shown());
            Assert.Contains("SOA", Events());

            // the time limit
            Game.RunUntilLevel(10, 1200);
            Assert.Equal("STO", Events().Last());
            // Running out of time leaves -1, where completing the level leaves 1.
            Assert.Equal(-1, PlayerPrefs.GetInt("AutoLoadNextMap"));
        }

        [Fact]
        public void InTestModeNoWarningShowsAndEscapeGoesToTheSummary()
        {
            // With ShowHints at 0 (test mode), no warnings are shown.
            Ride(beforeGame: () => PlayerPrefs.SetInt("ShowHints", 0));
            Game.Run("frames 520");
            Assert.False(Game.Find("HUDCamera/RideBar/MustMoveWarning").activeSelf);
            Game.Run("key escape");
            Game.RunUntilLevel(10, 5);
            // Leaving with escape also leaves -1.
            Assert.Equal(-1, PlayerPrefs.GetInt("AutoLoadNextMap"));
        }
    
        [Fact]
        public void OnTheSidewalkTheRideReportsWAndAPedestrianRunIntoAP()
        {
            TrafficVehicle bike = Ride(server: true);
            // a little to the right, onto the sidewalk, and along it where a pedestrian walks
            Game.Run(Game.SwipeUp, "frames 100", "tilt 0.5", "frames 25", "tilt 0", "frames 20", "tilt -0.5", "frames 25", "tilt 0", "frames 100");
            Assert.True(Object.FindObjectOfType<CompiledGraph>().OnlyPedestrians(bike.currentEdge));
            Assert.Contains("PW", Events());
            Assert.Contains("PAP", Events());
        }
    
        [Fact]
        public void RunningARedLightWarnsStopAndReportsSSAndD()
        {
            // a light that stays red at the entrance of the crossing ahead
            Ride(true, () => Game.AddLightAtTheCrossing("R"));
            // 85 frames (1.7 s) of riding reach the red light.
            Game.Run(Game.SwipeUp, "frames 85");
            Assert.Contains("StopWarning: STOPP", Shown());
            Assert.Contains("SSS", Events());
            Game.Run("frames 30");
            // PD follows 30 frames (0.6 s) later.
            Assert.Contains("PD", Events());
        }
    }
}
