using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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

        static Dictionary<FieldInfo, object> initialStatics;
        static Admintools.Server server;

        public static Session Start(bool playerMode = false)
        {
            // Each run gets its own folder under the temp path, so files written by earlier runs
            // are never read. "N" gives 32 hex digits with no dashes.
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            // Statics are reset before the session starts, because the session's scripts read them
            // as they boot.
            ResetStatics();
            // A server left by an earlier run is stopped, so a run only talks to a server it
            // starts or is given.
            if (server != null) server.Stop();
            server = null;
            session = Session.Start(playerMode, data);
            session.Output = new StringWriter();
            return session;
        }

        /// <summary>A new run of a program starts with the scripts' static fields as they were first.</summary>
        static void ResetStatics()
        {
            // Captured once, on the first run, right after every class constructor is forced to
            // run. These are the values before any run changed them.
            if (initialStatics == null)
            {
                initialStatics = new Dictionary<FieldInfo, object>();
                // Open generic types are skipped: their static fields can't be read or set.
                foreach (Type t in typeof(GridState).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    // Constants have no storage, and readonly fields are left as they are.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = f.GetValue(null);
                }
            }
            foreach (KeyValuePair<FieldInfo, object> kv in initialStatics)
            {
                object v = kv.Value;
                // Each list is replaced by a new empty list of the same type, so one run's
                // additions never reach the next. A list that began with items comes back empty.
                // Arrays and other objects are restored as the same instance.
                if (v is IList && !(v is Array)) v = Activator.CreateInstance(v.GetType());
                kv.Key.SetValue(null, v);
            }
        }

        /// <summary>Starts the back-end stand-in in-process and points this run's proxy.txt at it.</summary>
        public static Admintools.Server StartServer()
        {
            server = new Admintools.Server();
            // Started before UseServer, which reads the server's Port for proxy.txt.
            server.Start(0);
            UseServer(server);
            return server;
        }

        /// <summary>Points this run's proxy.txt at a back end (one may outlive the run, as one server serves the editor and the players).</summary>
        public static void UseServer(Admintools.Server server)
        {
            // Written into this run's data folder, so each run's proxy setting stays apart.
            File.WriteAllText(Path.Combine(Application.dataPath, "proxy.txt"), "ip=127.0.0.1\nport=" + server.Port + "\n");
        }

        /// <summary>Boots the editor and runs frames until level 1 is loaded.</summary>
        public static void StartEditor(bool withServer = false)
        {
            Start();
            if (withServer) StartServer();
            RunUntilLevel(1);
            // Ten more frames run after level 1 loads, before a test acts.
            Engine.Frames(10);
        }

        /// <summary>Clicks an editor mode's button and runs frames until its level is loaded and set up.</summary>
        public static void Open(string modeButton, int level)
        {
            Run("click " + modeButton);
            RunUntilLevel(level);
            Run("frames 5");
        }

        /// <summary>Runs frames until the level is loaded.</summary>
        public static void RunUntilLevel(int level, int maxFrames = 400)
        {
            // Gives up after maxFrames; the assert then fails with the level actually loaded.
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

        /// <summary>The map as the editor or the game holds it.</summary>
        public static GridState State() { return UnityEngine.Object.FindObjectOfType<GridStateRepository>().getCurrentGridState(); }

        /// <summary>Whether the HUD object (a tooltip, a message) shows: all its renderers are on.</summary>
        public static bool Shown(string toolTip) { return Find(toolTip).GetComponentsInChildren<Renderer>().All(r => r.enabled); }

        /// <summary>Whether the last OnGUI pass drew a control of this kind with this text.</summary>
        public static bool Drawn(string kind, string text) { return Gui.Drawn.Any(i => i.Kind == kind && i.Text == text); }

        /// <summary>The names of the tiles, crossings and other parts under "Grid".</summary>
        public static string[] GridChildren(string prefix)
        {
            // Sorted by name, so two lists compare by content whatever order the children have.
            return Find("Grid").transform.Cast<Transform>().Select(t => t.name).Where(n => n.StartsWith(prefix)).OrderBy(n => n).ToArray();
        }

        /// <summary>A cross of two streets on level 1 (a horizontal street, then a vertical one across it).</summary>
        public const string HorizontalStreet = "drag 402 384 622 384", VerticalStreet = "drag 512 250 512 520";

        /// <summary>Adds a light with these states to the cross's map, at the crossing's entrance from the lower eastbound lane
        /// (the start node of that lane's crossing connections, where TrafficLightsBuilder puts a light).</summary>
        public static void AddLightAtTheCrossing(string states)
        {
            State().TrafficLights.Add(new TrafficLightProperties { position = new Vector3(-3, 0.8f, -1), stateString = states });
        }

        /// <summary>On the touch screen: a swipe up (the bike speeds up) and a swipe down (it brakes).</summary>
        public const string SwipeUp = "swipe 512 200 512 400", SwipeDown = "swipe 512 400 512 200";
    }
}
