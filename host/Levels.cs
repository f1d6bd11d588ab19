using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// One builder a level (a static method BuildLevel&lt;n&gt;): it makes the objects that the level's
    /// scene held, in the scene's order.
    /// </summary>
    public static partial class Levels
    {
        public const int Boot = 0;
        public static bool PlayerMode;

        public static void Build(int level)
        {
            MethodInfo build = typeof(Levels).GetMethod("BuildLevel" + level, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (build != null) build.Invoke(null, null);
        }

        static void BuildLevel0()
        {
            EditorLoader loader = new GameObject("EditorLoader").AddComponent<EditorLoader>();
            loader.levelIndexToLoad = 1;
            loader.playerLevelIndexToLoad = 10;
            loader.playerMode = PlayerMode;
        }
    }
}
