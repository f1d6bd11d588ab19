using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>One builder a level: it makes the objects that the level's scene held.</summary>
    public static partial class Levels
    {
        public const int Boot = 0;
        public static bool PlayerMode;
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();

        static Levels()
        {
            builders[Boot] = BuildBoot;
        }

        public static void Build(int level)
        {
            Action build;
            if (builders.TryGetValue(level, out build)) build();
        }

        static void BuildBoot()
        {
            EditorLoader loader = new GameObject("EditorLoader").AddComponent<EditorLoader>();
            loader.levelIndexToLoad = 1;
            loader.playerLevelIndexToLoad = 10;
            loader.playerMode = PlayerMode;
        }
    }
}
