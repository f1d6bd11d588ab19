using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The player main menu on level 10: language, name, Play, the map by id and key, the next map.</summary>
    public class PlayerMenuTests
    {
        [Fact]
        public void LanguageNameAndPlayPickTheFirstMapWhoseKeyTheServerRefuses()
        {
            Game.Start(playerMode: true);
            Game.StartServer();
            Game.RunUntilLevel(10);
            Game.Run("frames 2");
            Assert.True(Game.Drawn("Button", "English"));
            Game.Run("button Deutsch", "frames 1", "type Anna", "button Spielen", "frames 1");
            Assert.Equal("DE", PlayerPrefs.GetString("Language"));
            Assert.Equal("Anna", PlayerPrefs.GetString("Nickname"));
            // the first of the fixed order: T1, map 20 with its key, 1.5 times its time
            Assert.Equal("20", PlayerPrefs.GetString("LastMapID"));
            Assert.Equal("68707", PlayerPrefs.GetString("LastMapKey"));
            // The map's time here is 25 s: 1.5 × 25 = 37.5.
            Assert.Equal(37.5f, PlayerPrefs.GetFloat("TimeLimit"));
            Assert.Equal("T1", PlayerPrefs.GetString("QuestionToAsk"));
            // the stand-in has no such map with that key: the error for 3 s, then the menu again
            Assert.True(Game.Drawn("Label", "Verbindungsproblem !!!"));
            // At 50 frames a second, 145 frames are 2.9 s, still inside the error's 3 s; the 10
            // more reach 3.1 s.
            Game.Run("frames 145");
            Assert.True(Game.Drawn("Label", "Verbindungsproblem !!!"));
            Game.Run("frames 10");
            Assert.True(Game.Drawn("Button", "Spielen"));
            Assert.Equal(10, Application.loadedLevel);

            // the next run (a German build) keeps the language and fills the name in again
            Session.Start(true, Application.dataPath);
            // Set before level 10 loads, so the menu's labels come up in German.
            UnityEngine.Object.FindObjectOfType<EditorLoader>().translateToGerman = true;
            Game.RunUntilLevel(10);
            Game.Run("frames 30");
            Assert.True(Game.Drawn("TextField", "Anna"));
            Assert.Equal("Anna", Game.Find<TextBox>("NameBox").GetText());
            Assert.Equal("Karten-ID", Game.Find<TextMesh>("MapIdLabel").text);
        }

        [Fact]
        public void AMapByTheIdAndKeyTheEditorShowedIsPlayedOnLevel11()
        {
            Admintools.Server server = new Admintools.Server();
            server.Start(0);
            try
            {
                Game.Start();
                Game.UseServer(server);
                Game.RunUntilLevel(1);
                Game.Run("frames 10", "click Street", Game.HorizontalStreet, Game.VerticalStreet, "click SaveToServer", "frames 10",
                    "click MapNameBox", "type town", "click SaveMap", "frames 2", "click EditPaths", "frames 5", "click DrawStreets", "frames 5");
                string id = Game.Find<TextBox>("MapIdDisplay").GetText(), key = Game.Find<TextBox>("MapKeyDisplay").GetText();

                Game.Start(playerMode: true);
                Game.UseServer(server);
                Game.RunUntilLevel(10);
                // Five backspaces clear the five-digit key box.
                string[] clearKey = Enumerable.Repeat("key backspace", 5).ToArray();
                Game.Run("button English", "click MapIdBox", "key backspace", "key backspace", "type " + id);
                // A key one above the right one, kept to five digits: 12345 becomes 12346 and
                // 99999 becomes 0, so it never matches.
                Game.Run(new[] { "click MapKeyBox" }.Concat(clearKey).Concat(new[] { "type " + (int.Parse(key) + 1) % 100000, "click LoadMapById" }).ToArray());
                Assert.True(Game.Shown("MapLoadError"));
                Assert.Equal(10, Application.loadedLevel);

                Game.Run(new[] { "click MapKeyBox" }.Concat(clearKey).Concat(new[] { "type " + key, "click LoadMapById" }).ToArray());
                Game.RunUntilLevel(11);
                Game.Run("frames 5");
                // The crossing and the four street parts it splits the two streets into.
                Assert.Equal(5, Game.State().RouteElements.Count);
                Assert.Single(Game.GridChildren("CR"));
                Assert.Equal(id, PlayerPrefs.GetString("LastMapID"));
            }
            finally
            {
                // Stopped in finally so that a failing assertion does not leave the server
                // running.
                server.Stop();
            }
        }

        /// <summary>An evaluations string (success/count by situation, in the back end's order) with these situations set.</summary>
        static string Evaluations(params string[] situationScores)
        {
            // One field per back-end situation, in its order; situations not given stay empty.
            string[] fields = new string[Admintools.Backend.Situations.Length];
            for (int i = 0; i < fields.Length; i++) fields[i] = "";
            foreach (string s in situationScores)
                fields[Array.IndexOf(Admintools.Backend.Situations, s.Substring(0, 2))] = s.Substring(3);
            return string.Join(";", fields);
        }

        [Fact]
        public void AfterFiveMapsNextPicksAnUnplayedMapWhoseDifficultyIsNearestThePlayersScore()
        {
            Game.Start(playerMode: true);
            Game.StartServer();
            Game.RunUntilLevel(10);
            Game.Run("button English", "frames 1");
            // the stand-in's maps up to the highest id of the player maps
            for (int i = 1; i <= 141; i++) DataLogic.AddMap(DataLogic.UserID, "map" + i, "m" + i);
            // the player has played every situation map but C2 (131), D1 (133) and L1 (138); A1 scored 4 of 5
            foreach (int map in new[] { 126, 127, 128, 129, 130, 124, 132, 134, 135, 136, 137, 139, 140, 141 })
            {
                // A session marks the map as played; only A1's map gets a score.
                int session = DataLogic.StartSession(DataLogic.UserID, map, 1, 0);
                if (map == 126) DataLogic.UpdateSessionEvaluation(session, Evaluations("A1=4/5"));
            }
            // another player's session makes C1 (played) 0.75 hard, D1 0.6, L1 0.25; C2 was never checked (0.5)
            DataLogic.RegisterPlayer("Rival", "1234");
            // The player's id is the second item of the login result.
            int rival = (int)DataLogic.LoginPlayer("Rival", "1234")[1];
            DataLogic.UpdateSessionEvaluation(DataLogic.StartSession(rival, 1, 1, 0), Evaluations("C1=1/4", "D1=2/5", "L1=3/4"));

            // back from the fifth completed map, as PlayerMonitor leaves it
            PlayerPrefs.SetInt("LastCompletedMapIndex", 5);
            PlayerPrefs.SetInt("AutoLoadNextMap", 1);
            Application.LoadLevel(10);
            Game.Run("frames 2", "button Next >>", "frames 2");
            // score 0.8: of the least played maps, D1 (0.6) is the nearest (all maps: C1; no difficulties or score 0.5: C2)
            Assert.Equal("133", PlayerPrefs.GetString("LastMapID"));
            Assert.Equal("14188", PlayerPrefs.GetString("LastMapKey"));
            // The map's time here is 68 s: 1.5 × 68 = 102.
            Assert.Equal(68 * 1.5f, PlayerPrefs.GetFloat("TimeLimit"));
            Assert.Equal("D1", PlayerPrefs.GetString("QuestionToAsk"));
            // The flag is cleared once the next map has been chosen.
            Assert.Equal(0, PlayerPrefs.GetInt("AutoLoadNextMap"));
            // the fixed key is refused: the error, then the menu again
            Assert.True(Game.Drawn("Label", "Connection problem !!!"));
            // At 50 frames a second, 160 frames are 3.2 s, past the error's 3 s.
            Game.Run("frames 160");
            Assert.True(Game.Drawn("Button", "Play"));
        }
    }
}
