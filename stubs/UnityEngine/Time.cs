// Stand-in for the Unity engine (UnityEngine): Time, Application, Screen, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The length of a frame before timeScale: a fixed step, so runs repeat exactly.</summary>
        public const float FrameLength = 0.02f;
        static float fixedAccumulator;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float fixedTime { get; private set; }
        public static float timeScale { get; set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Reset()
        {
            time = deltaTime = fixedTime = realtimeSinceStartup = fixedAccumulator = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Unity reads the real clock for realtimeSinceStartup. This stub adds one FrameLength
            // per frame instead, so it ignores timeScale as Unity does but never follows wall
            // time.
            realtimeSinceStartup += FrameLength;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
            fixedAccumulator += deltaTime;
        }

        internal static int FixedSteps()
        {
            int n = 0;
            while (fixedDeltaTime > 0f && fixedAccumulator >= fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= fixedDeltaTime;
                fixedTime += fixedDeltaTime;
                n++;
            }
            return n;
        }
    }

    public static class Application
    {
        public static string dataPath { get; internal set; }
        public static int loadedLevel { get; internal set; }
        /// <summary>
        /// Always true here. In Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static void LoadLevel(int index) { Engine.RequestLevel(index); }
        public static void Quit() { Engine.Quit(); }

        /// <summary>
        /// Unity hands the URL to the system to open. This stub only records it in
        /// Engine.OpenedUrls and prints it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Engine.OpenedUrls.Add(url);
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool lockCursor { get; set; }

        internal static void Reset() { width = 1024; height = 768; }

        /// <summary>
        /// The full-screen flag is ignored and the new size applies at once. Unity applies the
        /// change when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        /// <summary>
        /// Both DrawLine overloads have empty bodies, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    /// <summary>Typed preferences, kept in a file in the data folder so that they last from one run to the next.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        internal static void Load(string dataPath)
        {
            values.Clear();
            file = dataPath == null ? null : Path.Combine(dataPath, "PlayerPrefs.txt");
            if (file == null || !File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] p = line.Split(new[] { '\t' }, 3);
                if (p.Length < 3) continue;
                string key = Unescape(p[1]), v = Unescape(p[2]);
                if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else values[key] = v;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        public static void Save()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                b.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(file, b.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// Every Set writes the whole file at once, where Unity keeps changes in memory until Save
        /// or quit.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v; return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
    }
}
