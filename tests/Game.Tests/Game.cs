using System;
using System.IO;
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
        public static Session Start(bool playerMode = false)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            return Session.Start(playerMode, data);
        }

        /// <summary>Runs frames until the level is loaded.</summary>
        public static void RunUntilLevel(int level, int maxFrames = 400)
        {
            for (int i = 0; i < maxFrames && Application.loadedLevel != level; i++) Engine.Frame();
            Assert.Equal(level, Application.loadedLevel);
        }
    }
}
