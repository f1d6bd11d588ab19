using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The replay of a recorded session on level 9.</summary>
    public class ReplayTests
    {
        /// <summary>
        /// A ride of player P (moves "M" and looks "K" every half second, from -18 to 15 along the horizontal street), car C1
        /// (moves from its second to its eighth report), light T0 (red at the start, green at 3 s), the monitor's "SS" with
        /// the player's "D" at 2.5 s, a crossing "C" at 3.5 s and the level completed at 6 s: play seconds, owner, x, z,
        /// rotation, data.
        /// </summary>
        static string[] Ride()
        {
            // Step i (1 to 12) is at i × 0.5 s, with the player at x = -21 + 3i: -18 at step 1, -6
            // at step 5 and 15 at step 12. The car reports only in steps 2 to 8, at z = -30 + 5i,
            // which is -5 at step 5.
            return Enumerable.Range(1, 12).SelectMany(i => new[]
                {
                    i * 0.5f + " P " + (-21 + 3 * i) + " -1.5 90 M",
                    i * 0.5f + " P " + (-21 + 3 * i) + " -1.5 " + (i < 6 ? 90 : 45) + " K",
                }.Concat(i >= 2 && i <= 8 ? new[] { i * 0.5f + " C1:0 1.5 " + (-30 + 5 * i) + " 0 M" } : new string[0]))
                .Concat(new[] { "0 T0 -3 -1 0 r", "3 T0 -3 -1 0 g", "2.5 S -6 -1.5 90 SS", "2.5 P -6 -1.5 90 D", "3.5 P 0 -1.5 90 C", "6 S 15 -1.5 90 LC" })
                .ToArray();
        }

        /// <summary>Records a session of the map saved last, as the game does: starts it, registers its events, posts them.</summary>
        static int Record(params string[] events)
        {
            DataAccess access = new GameObject("DataAccess").AddComponent<DataAccess>();
            int session = DataLogic.StartSession(DataLogic.UserID, DataLogic.SceneID, DataLogic.MapHash, DataLogic.GetServerTime());
            foreach (string[] e in events.Select(e => e.Split(' ')))
                DataLogic.ReportEvent(session, e[1], F(e[2]), F(e[3]), F(e[4]), F(e[0]), e[5]);
            access.SendEventData();
            return session;
        }

        /// <summary>
        /// Invariant culture, so "-1.5" parses the same way under de-DE, where the comma is the
        /// decimal separator.
        /// </summary>
        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>The cross saved on the server, its sessions recorded, and View events opened on it.</summary>
        static int[] ViewEvents(params string[][] sessions)
        {
            Game.StartEditor(withServer: true);
            Game.Run("click Street", Game.HorizontalStreet, Game.VerticalStreet, "click SaveToServer", "frames 10",
                "click MapNameBox", "type town", "click SaveMap", "frames 2");
            // Sessions are recorded in the order given, so ids[i] belongs to the i-th argument.
            int[] ids = sessions.Select(Record).ToArray();
            Game.Run("click ViewEvents");
            Game.RunUntilLevel(9);
            Game.Run("frames 2");
            return ids;
        }

        /// <summary>Picks the session in the sessions list (its entry starts with its id).</summary>
        static void Pick(int session)
        {
            // First throws if no entry in the list starts with "[id]".
            string entry = Object.FindObjectsOfType<TextLabel>().Select(l => l.displayText).First(t => t.StartsWith("[" + session + "]"));
            Game.Run("click SessionsList/" + entry, "frames 2");
        }

        static Vector3 At(string actor) { return Game.Find(actor).transform.position; }

        static string Time() { return Game.Find<TextMesh>("TimeDisplay").text; }

        [Fact]
        public void ARecordedSessionReplaysItsActorsLightsAndMarkersAndTakesARating()
        {
            // The full ride, an empty session, and the ride without its looks.
            int[] ids = ViewEvents(Ride(), new string[0], Ride().Where(e => !e.EndsWith(" K")).ToArray());
            Game.Run("click PlayersList/1:noname[Ihre Sitzungen]", "frames 2");
            Pick(ids[0]);
            Assert.Equal("1/12", Time());
            Assert.Equal(new Vector3(-18, 0.25f, -1.5f), At("P"));
            Assert.True(At("C1:0").y < 0); // not on the map before its first move
            Assert.Equal(Color.red, Game.Find<Renderer>("T0").material.color);
            Assert.Equal(2, Object.FindObjectsOfType<EventMarker>().Length);

            // Step 5 is at 2.5 s: the player is at -21 + 15 = -6 and the car at z = -30 + 25 = -5.
            Game.Run("click [5]: Spieler musste stoppen, ist trotzdem nicht gestoppt");
            Assert.Equal("5/12", Time());
            Assert.Equal(new Vector3(-6, 0.25f, -1.5f), At("P"));
            Assert.Equal(new Vector3(1.5f, 0.25f, -5), At("C1:0"));

            Game.Run("click RatingBox", "type 7");
            Assert.Equal("7", DataLogic.GetSessionEvaluation(ids[0]));

            Pick(ids[1]);
            // A session without events still counts as one step.
            Assert.Equal("1/1", Time());
            Assert.Null(Game.Find("P"));
            Assert.Empty(Object.FindObjectsOfType<EventMarker>());

            // a session with the player's moves but no looks: the player still moves
            Pick(ids[2]);
            Assert.Equal(new Vector3(-18, 0.25f, -1.5f), At("P"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ASessionRecordedAndReplayedWhereACommaIsTheDecimalSeparatorKeepsItsPositions()
        {
            // Built before the switch to de-DE, so only the recording and the replay run under
            // that culture.
            string[] ride = Ride();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                int[] ids = ViewEvents(ride);
                Game.Run("click PlayersList/1:noname[Ihre Sitzungen]", "frames 2");
                Pick(ids[0]);
                Assert.Equal(new Vector3(-18, 0.25f, -1.5f), At("P"));
                Game.Run("click [5]: Spieler musste stoppen, ist trotzdem nicht gestoppt");
                Assert.Equal(new Vector3(1.5f, 0.25f, -5), At("C1:0"));
            }
            finally
            {
                // Restored in finally so that the thread's culture does not carry into other
                // tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StepsKeepWithinTheSessionPlayStepsEachHalfSecondAndClicksJump()
        {
            int[] ids = ViewEvents(Ride());
            Game.Run("click PlayersList/1:noname[Ihre Sitzungen]", "frames 2");
            Pick(ids[0]);
            EventsCache cache = Object.FindObjectOfType<EventsCache>();
            // Left on the first step stays on it.
            Game.Run("key left");
            Assert.Equal(1f, cache.time);
            Game.Run("key right", "key right");
            Assert.Equal(1.5f, cache.time);
            // Right on the last step stays on it.
            Game.Run("click End", "key right");
            Assert.Equal(12f, cache.time);
            Game.Run("click First");
            Assert.Equal(1f, cache.time);

            Game.Run("key space", "frames 88"); // 1.8 s: a step at once and one each half second
            Assert.Equal(2f, cache.time);
            // The second space pauses: 50 frames later the time has not moved.
            Game.Run("key space", "frames 50");
            Assert.Equal(2f, cache.time);

            // the player's step from 0 to 3 (times 7 to 8), clicked on the map
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(1.5f, 0.17f, -1.5f));
            Game.Run("drag " + screen.x + " " + screen.y + " " + screen.x + " " + screen.y);
            Assert.Equal(7f, cache.time);
        }
    }
}
