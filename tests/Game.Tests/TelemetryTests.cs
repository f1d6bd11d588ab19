using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The telemetry, the session analysis and the theory questions on levels 8 and 11.</summary>
    public class TelemetryTests : System.IDisposable
    {
        /// <summary>The back end of a test, that outlives a run (as one server serves the editor and the players).</summary>
        static Admintools.Server server;

        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so the static
        /// server is stopped between tests.
        /// </summary>
        public void Dispose()
        {
            if (server != null) server.Stop();
            server = null;
        }

        /// <summary>
        /// The cross of two streets with three objectives on the eastbound lane (the crossing's entrance, its exit and the
        /// lane's end), saved on the server from the editor; with a light, one that stays red at that entrance.
        /// </summary>
        static void SavedCross(bool redLight, bool twoWay = false)
        {
            Game.Start();
            server = new Admintools.Server();
            server.Start(0);
            Game.UseServer(server);
            Game.RunUntilLevel(1);
            Game.Run("frames 10", "click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 5");
            if (twoWay)
            {
                // the second lane of each street switched: westbound and southbound
                Game.Open("EditPaths", 3);
                // Control-clicks add the other three parts' E1 lanes to the first, so one switch
                // turns all four.
                Game.Run("click SP37.37.20.6-E1", "hold left ctrl", "click SP63.37.20.6-E1", "click SP57.13.6.24-E1",
                    "click SP57.43.6.25-E1", "release left ctrl", "click SwitchDirection");
                Game.Open("DrawStreets", 1);
            }
            // Added straight to the map state, in order: the entrance at x -3, the exit at x 3 and
            // the lane's end at x 23.
            Game.State().PlayerObjectives.AddRange(new[] { new Vector3(-3, 0.8f, 1), new Vector3(3, 0.8f, 2), new Vector3(23, 0.8f, 3) });
            // Added before saving, so the light is part of the saved map.
            if (redLight) Game.AddLightAtTheCrossing("R");
            Game.Run("click SaveToServer", "frames 10", "click MapNameBox", "type cross", "click SaveMap", "frames 2");
        }

        /// <summary>
        /// The player program with its menu (in that language): the map's id and key typed in as the editor shows them,
        /// then level 11. A question to ask is set before the map loads, as the menu sets it.
        /// </summary>
        static void PlayOnLevel11(string language, string question = null)
        {
            // Read while the editor's map is current, before the player program starts.
            string id = DataLogic.SceneID.ToString(), key = DataLogic.GetCurrentMapKey().ToString();
            Game.Start(playerMode: true);
            Game.UseServer(server);
            Game.RunUntilLevel(10);
            // Set on level 10, before the map is loaded.
            if (question != null) PlayerPrefs.SetString("QuestionToAsk", question);
            Game.Run("frames 2", "button " + language, "click MapIdBox", "key backspace", "key backspace", "type " + id, "click MapKeyBox");
            // Five backspaces clear the five-digit key box.
            Game.Run(Enumerable.Repeat("key backspace", 5).Concat(new[] { "type " + key, "click LoadMapById" }).ToArray());
            Game.RunUntilLevel(11);
        }

        static string[] Events(IEnumerable<GameEvent> events) { return events.Select(e => e.owner + " " + e.data).ToArray(); }

        /// <summary>The rows the back-end stand-in keeps in one of its tables (it has no page that gives them all back).</summary>
        static object[] Stored(string table)
        {
            // The table is a private instance field of the back end, found by name; if the field
            // is renamed, GetField returns null and the read fails.
            FieldInfo rows = typeof(Admintools.Backend).GetField(table, BindingFlags.NonPublic | BindingFlags.Instance);
            return ((IEnumerable)rows.GetValue(server.Backend)).Cast<object>().ToArray();
        }

        static object Field(object row, string name) { return row.GetType().GetField(name).GetValue(row); }

        [Fact]
        public void ARideOnAMapLoadedByIdAndKeyHasASessionWhoseEventsArePostedOnEscape()
        {
            SavedCross(redLight: true);
            PlayOnLevel11("English");
            Game.Run("frames 20", Game.SwipeUp, "frames 100", "key escape");
            Game.RunUntilLevel(10, 5);

            // the session: of the user the computer was registered as (under GUID), on the map
            List<GameEvent> cached = EventReporter.GetEventCache();
            // Every cached event carries the same session, so the first event gives it.
            int session = cached[0].sessionID;
            Assert.Equal(DataLogic.GetUserIDForComputer(PlayerPrefs.GetString("GUID")), DataLogic.UserID);
            // The player has exactly this one session on the map.
            Assert.Equal(new[] { session.ToString() }, DataLogic.GetPlayerSessions(DataLogic.UserID, DataLogic.SceneID)[0]);
            // the bike's moves and looks, the light, the traffic: all on the back end
            string[] events = Events(cached);
            Assert.Contains("P M", events);
            Assert.Contains("P K", events);
            Assert.Contains("T0 r", events);
            Assert.Contains(events, e => e.StartsWith("E1:") && e.EndsWith(" M"));
            // The back end returns the same events in the same order.
            Assert.Equal(events, Events(DataLogic.GetEvents(session)));
        }

        [Fact]
        public void ARedLightRunThroughScoresTheCrossingsSituationAsFailedWhenTheLevelIsComplete()
        {
            SavedCross(redLight: true);
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            // the bike sets off after 8 s (a situation is scored from the 8th second on), past the red light to the goal
            Game.Run("frames 400", Game.SwipeUp, "frames 325", Game.SwipeDown, "frames 40");
            Assert.Contains("LevelComplete: GESCHAFFT", Host.Session.Show());

            // the situations along the player's path: the lit crossing's entrance (N1) among them
            object map = Assert.Single(Stored("maps"));
            Dictionary<string, int> situations = (Dictionary<string, int>)Field(map, "Situations");
            // N1 is counted once, and A1 is listed with a count of 0.
            Assert.Equal(1, situations["N1"]);
            Assert.Equal(0, situations["A1"]);
            // its score, posted as E1 (success/count): failed
            object session = Assert.Single(Stored("sessions"));
            string[] scores = ((string)Field(session, "Evaluations")).Split(';');
            // The evaluations string has one field per Situations entry, so E1's index selects its
            // score.
            Assert.Equal("0/1", scores[System.Array.IndexOf(Admintools.Backend.Situations, "E1")]);
            // the level was completed after 15 s: the frame rate was posted too
            Assert.InRange((int)Field(session, "Fps"), 1, 100);
            Assert.Contains("S LC", Events(DataLogic.GetEvents((int)Field(session, "Id"))));
        }

        [Fact]
        public void TheQuestionOfTheMapPausesTheGameInTheMenusLanguageAndItsAnswerIsPostedATutorialShowsItsHints()
        {
            SavedCross(redLight: false);
            PlayOnLevel11("Deutsch", "C1");
            // The question appears between 95 and 105 frames (1.9 s to 2.1 s) into level 11.
            Game.Run("frames 95");
            Assert.False(Game.Drawn("Button", "Keine Ahnung"));
            Game.Run("frames 10");
            // A time scale of 0 holds the game while the question is open.
            Assert.Equal(0, Time.timeScale);
            Assert.True(Game.Drawn("Label", "Du willst links abbiegen. Ein Auto kommt dir entgegen. Was tust du?"));
            foreach (string answer in new[] { "Vor ihm abbiegen", "Auf der linken Spur anhalten", "Auf den Gehweg fahren",
                "Das entgegenkommende Auto vorbeilassen und dann abbiegen", "Keine Ahnung" })
                Assert.True(Game.Drawn("Button", answer), answer);

            Game.Run("button Das entgegenkommende Auto vorbeilassen und dann abbiegen", "frames 1");
            // Answering sets the time scale back to 1 and closes the question.
            Assert.Equal(1, Time.timeScale);
            Assert.False(Game.Drawn("Button", "Keine Ahnung"));
            object answered = Assert.Single(Stored("answers"));
            Assert.Equal("C1", Field(answered, "Situation"));
            Assert.Equal(1, Field(answered, "Value"));
            // The answer is posted under the ride's session.
            Assert.Equal(EventReporter.GetEventCache()[0].sessionID, Field(answered, "SessionId"));

            // the first tutorial map: the hint to ride off, no question and no traffic
            Game.Run("key escape");
            Game.RunUntilLevel(10, 5);
            // The id and key are still in their boxes, so only the question changes for the next
            // load.
            PlayerPrefs.SetString("QuestionToAsk", "T1");
            Game.Run("frames 2", "click LoadMapById");
            Game.RunUntilLevel(11);
            Game.Run("frames 105");
            Assert.Contains("DriveHint: FAHREN", Host.Session.Show());
            Assert.Equal(1, Time.timeScale);
            // No traffic: the generator may create no vehicles other than pedestrians.
            Assert.Equal(0, Object.FindObjectOfType<TrafficGenerator>().maxNonPedestrians);
        }

        [Fact]
        public void TheQuestionsFileSavedWithQuotedFieldsAndWindowsLineEndsAsksTheSameQuestion()
        {
            // the questions as a spreadsheet program saves them: each field in quotes, lines ended by CR LF
            string resources = Engine.ResourcesPath;
            // A new folder for each run, so copies never collide.
            string copy = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                // Relative paths are kept, so the copy has the same layout as the resources.
                Directory.CreateDirectory(Path.GetDirectoryName(copy + file.Substring(resources.Length)));
                File.Copy(file, copy + file.Substring(resources.Length));
            }
            // Read from the unchanged resources; only the quotes and line ends differ in the copy.
            string[] lines = File.ReadAllText(Path.Combine(resources, "QuestionsCSV.csv")).Split('\n');
            File.WriteAllText(Path.Combine(copy, "QuestionsCSV.csv"),
                string.Join("\r\n", lines.Select(l => string.Join(";", l.Split(';').Select(f => "\"" + f + "\"")))));
            try
            {
                Engine.ResourcesPath = copy;
                SavedCross(redLight: false);
                PlayOnLevel11("English", "C1");
                Game.Run("frames 105");
                Assert.True(Game.Drawn("Label", "You want to turn left. A car comes towards you. What do you do?"));
                Assert.True(Game.Drawn("Button", "Let the oncoming car pass, then turn"));
            }
            finally
            {
                // Restored in finally so that other tests read the unchanged resources.
                Engine.ResourcesPath = resources;
            }
        }

        [Fact]
        public void AVehiclesActorNameIsItsTypesLetterItsModelsNumberAndTheOrderOfItsGeneration()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 5", "click Play");
            Game.RunUntilLevel(5);
            Game.Run("frames 20");
            // the generator names its vehicles after their model and the count of vehicles it generated ("Car1 4")
            TrafficVehicle[] vehicles = Object.FindObjectsOfType<TrafficVehicle>().Where(v => v.name.Contains(" ")).ToArray();
            TrafficVehicle car = vehicles.First(v => v.typeOfVehicle == VehicleType.Car);
            TrafficVehicle walker = vehicles.First(v => v.typeOfVehicle == VehicleType.Pedestrians);
            // The number after the colon is the order in which each actor was first named: the car
            // is 0 and the walker 1.
            Assert.Equal("C1:0", EventReporter.GetVehicleActorName(car));
            Assert.Equal("E1:1", EventReporter.GetVehicleActorName(walker));
            // Asked again, the same car keeps its name.
            Assert.Equal("C1:0", EventReporter.GetVehicleActorName(car));
            // generated again, under a new count: a new actor
            car.name = "Car1 99";
            // A new name counts as a new vehicle and gets the next number.
            Assert.Equal("C1:2", EventReporter.GetVehicleActorName(car));
        }

        [Fact]
        public void ASpecialEventOfThePlayerRepeatedWithin2SecondsIsDroppedUnlessItDiffersFromTheLastTwo()
        {
            SavedCross(redLight: false);
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 5");
            // Within 2 s, the second D repeats the last event and is dropped, AC differs and is
            // kept, and the third D is among the last two (D, AC) and is dropped; both M are kept.
            foreach (string data in new[] { "D", "D", "AC", "D", "M", "M" }) EventReporter.ReportEvent("P", 0, 0, 0, data);
            // 105 frames are 2.1 s, so the D after them is past the 2 s and is kept.
            Game.Run("frames 105");
            EventReporter.ReportEvent("P", 0, 0, 0, "D");
            Assert.Equal(new[] { "D", "AC", "M", "M", "D" },
                EventReporter.GetEventCache().Where(e => e.posX == 0 && e.posZ == 0).Select(e => e.data).ToArray());
        }

        [Fact]
        public void OnKeyLTheLitEntranceIsARedLightSituationAndTheOthersWithoutLightAreTurningSituations()
        {
            Game.StartEditor();
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "frames 5");
            Game.AddLightAtTheCrossing("R");
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 2", "key l");
            CompiledGraph graph = Object.FindObjectOfType<CompiledGraph>();
            List<SituationData> found = Object.FindObjectOfType<SituationsExtractor>().allSituations;
            // the crossing's node at the light: N1 (a light at the crossing) there, K1 (a turn without a light) only elsewhere
            int lit = Assert.Single(graph.GetGroupNodes("TLG0"));
            // Only the lit node has N1.
            Assert.Equal(new[] { lit }, found.Where(s => s.situationName == "N1").Select(s => s.playersPaths[0].nodeID).ToArray());
            int[] turns = found.Where(s => s.situationName == "K1").Select(s => s.playersPaths[0].nodeID).ToArray();
            // The crossing's three other entrances.
            Assert.Equal(3, turns.Length);
            Assert.DoesNotContain(lit, turns);
        }

        /// <summary>The events "seconds actor x z [data]" (moves without data) of a session, as the game's event cache holds them.</summary>
        static List<GameEvent> Moves(int session, params string[] moves)
        {
            return moves.Select(m => m.Split(' ')).Select(m => new GameEvent
            {
                sessionID = session, time = int.Parse(m[0]), owner = m[1], data = m.Length > 4 ? m[4] : "M",
                posX = float.Parse(m[2], CultureInfo.InvariantCulture), posZ = float.Parse(m[3], CultureInfo.InvariantCulture)
            }).ToList();
        }

        [Fact]
        public void EachPassOfTheLeftTurnBeforeACrossingCarIsScoredOnItsOwn()
        {
            SavedCross(redLight: false);
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 2", "key l");
            // The ride's own session, so the analysis posts under it.
            int session = Object.FindObjectOfType<SessionManager>().GetSessionID();
            // the player turns left from the southbound lane into the eastbound one twice: at 10 s before the eastbound car
            // C1:0 has crossed (failed), at 33 s after C1:1 has (passed)
            List<GameEvent> events = Moves(session,
                "7 P -0.7 10", "8 P -0.7 5", "9 P -0.7 3", "10 P -0.15 0.65", "11 P 8 -1.8",
                "7 C1:0 -15 -1.8", "8 C1:0 -5 -1.8", "9 C1:0 -4 -1.8", "12 C1:0 0 -1.8", "14 C1:0 8 -1.8",
                "27 P -0.7 10", "28 P -0.7 5", "29 P -0.7 3", "33 P -0.15 0.65", "34 P 8 -1.8",
                "27 C1:1 -15 -1.8", "28 C1:1 -5 -1.8", "29 C1:1 0 -1.8", "30 C1:1 8 -1.8");
            // Sorted by time, because the moves are listed actor by actor.
            Object.FindObjectOfType<SituationsExtractor>().AnalyzeEventsRealtime(events.OrderBy(e => e.time).ToList(), session, DataLogic.SceneID);

            string[] scores = ((string)Field(Assert.Single(Stored("sessions")), "Evaluations")).Split(';');
            // Two passes, each scored: one failed and one passed.
            Assert.Equal("1/2", scores[System.Array.IndexOf(Admintools.Backend.Situations, "C1")]);
        }

        [Fact]
        public void ALeftTurnBeforeOncomingLeftTurnersIsScoredOnceAgainstAllOfThem()
        {
            SavedCross(redLight: false, twoWay: true);
            Game.Run("click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 2", "key l");
            int session = Object.FindObjectOfType<SessionManager>().GetSessionID();
            // the player turns left from the eastbound lane at 11 s, while the westbound C1:0 (till 12 s) and C1:1 (till 18 s)
            // turn left too; the monitor's "MM" at 16 s, while C1:1 turns: failed
            List<GameEvent> events = Moves(session,
                "9 P -10 -1.8", "10 P -5 -1.8", "11 P -1.7 -1.25", "13 P 0.7 10",
                "9 C1:0 10 -0.2", "10 C1:0 5 -0.2", "11 C1:0 1.7 -0.75", "12 C1:0 -0.7 -10",
                "11 C1:1 10 -0.2", "12 C1:1 5 -0.2", "16 C1:1 1.7 -0.75", "18 C1:1 -0.7 -10",
                "16 S 0.7 15 MM");
            Object.FindObjectOfType<SituationsExtractor>().AnalyzeEventsRealtime(events.OrderBy(e => e.time).ToList(), session, DataLogic.SceneID);

            string[] scores = ((string)Field(Assert.Single(Stored("sessions")), "Evaluations")).Split(';');
            // Scored once, and failed because C1:1 is still turning at 16 s.
            Assert.Equal("0/1", scores[System.Array.IndexOf(Admintools.Backend.Situations, "A2")]);
        }

        [Fact]
        public void SituationsExtractedFromAStartEdgePastACrossingsEdgesStillCoverThatCrossing()
        {
            Game.StartEditor();
            // One horizontal street crossed by two vertical ones, which makes two crossings.
            Game.Run("click Street", "drag 300 384 720 384", "drag 400 250 400 520", "drag 620 250 620 520", "frames 5", "click Game");
            Game.RunUntilLevel(8);
            Game.Run("frames 2", "key l");
            CompiledGraph graph = Object.FindObjectOfType<CompiledGraph>();
            SituationsExtractor extractor = Object.FindObjectOfType<SituationsExtractor>();
            string[] all = extractor.allSituations.Select(s => s.situationName + " " + s.playersPaths[0].nodeID).ToArray();
            // the two crossings' edges one after the other: start at the second crossing's first edge
            string[] groups = Enumerable.Range(0, graph.GetEdgeCount()).Select(e => graph.GetIntersectionGroup(e)).ToArray();
            string[] crossings = groups.Where(g => !string.IsNullOrEmpty(g)).Distinct().ToArray();
            Assert.Equal(2, crossings.Length);
            // Starting from the second crossing's first edge, the extraction must still cover the
            // first crossing.
            extractor.ExtractSituations(System.Array.IndexOf(groups, crossings[1]), null);
            // The same situations, in the same order, as the extraction over the whole map.
            Assert.Equal(all, extractor.allSituations.Select(s => s.situationName + " " + s.playersPaths[0].nodeID).ToArray());
        }
    }
}
