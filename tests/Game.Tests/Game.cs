using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh run of the game in a new data folder, booted through the host's level builders.</summary>
    public static class Game
    {
        static Session session;

        public static Session Start(bool playerMode = false)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            session = Session.Start(playerMode, data);
            session.Output = new StringWriter();
            return session;
        }

        /// <summary>Boots the editor and runs frames until level 1 is loaded.</summary>
        public static void StartEditor()
        {
            Start();
            RunUntilLevel(1);
            Engine.Frames(10);
        }

        /// <summary>Runs frames until the level is loaded.</summary>
        public static void RunUntilLevel(int level, int maxFrames = 400)
        {
            for (int i = 0; i < maxFrames && Application.loadedLevel != level; i++) Engine.Frame();
            Assert.Equal(level, Application.loadedLevel);
        }

        /// <summary>Types host commands, as a user would.</summary>
        public static void Run(params string[] lines)
        {
            foreach (string line in lines) session.Run(line);
        }

        public static GameObject Find(string path) { return Session.FindAny(path); }

        public static T Find<T>(string path) where T : Component { return Find(path).GetComponent<T>(); }

        /// <summary>The names of the tiles, crossings and other parts under "Grid".</summary>
        public static string[] GridChildren(string prefix)
        {
            return Find("Grid").transform.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith(prefix)).OrderBy(n => n).ToArray();
        }

        /// <summary>A cross of two streets on level 1 (a horizontal street, then a vertical one across it).</summary>
        public const string HorizontalStreet = "drag 402 384 622 384", VerticalStreet = "drag 512 250 512 520";
    }
}
