// Stand-in for the Unity engine: the part of Unity's runtime that the host program drives
// (object registry, life cycle, frame loop, level loading). Not a Unity API: the host and tests use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static GameObject constructingFor;
        // the components being added with the ones they require, so that two that require each other are added once
        static readonly List<KeyValuePair<GameObject, Type>> requiring = new List<KeyValuePair<GameObject, Type>>();
        static int loadingDepth;
        static int pendingLevel = -1;

        /// <summary>Builds the objects of a level, as its scene held them.</summary>
        public static Action<int> LevelBuilder;
        /// <summary>Exceptions thrown by the scripts' callbacks (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested { get; private set; }
        public static readonly List<string> OpenedUrls = new List<string>();
        public static string ResourcesPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        /// <summary>Forgets every object and all state; the data folder holds PlayerPrefs.</summary>
        public static void Reset(string dataPath)
        {
            // what the last run made is gone: references kept in static fields compare == null
            foreach (GameObject g in objects) g.destroyed = true;
            foreach (Component c in components) c.destroyed = true;
            objects.Clear();
            components.Clear();
            deferred.Clear();
            pendingDestroy.Clear();
            Errors.Clear();
            OpenedUrls.Clear();
            Scheduler.Clear();
            loadingDepth = 0;
            pendingLevel = -1;
            QuitRequested = false;
            Application.dataPath = dataPath;
            Application.loadedLevel = -1;
            Time.Reset();
            Input.Reset();
            Gui.Reset();
            Physics.Reset();
            Screen.Reset();
            PlayerPrefs.Load(dataPath);
            // The seed is fixed at zero after every reset, so each run draws the same sequence of
            // numbers; Unity seeds its generator from an arbitrary value when the player starts.
            Random.InitState(0);
            GUI.Reset();
            MouseEvents.Reset();
        }

        public static bool Loading { get { return loadingDepth > 0; } }

        /// <summary>Loads a level now: every scene object goes, then the builder makes the level.</summary>
        public static void LoadLevel(int level)
        {
            pendingLevel = -1;
            foreach (GameObject go in SceneObjects().Where(g => g.transform.parentInternal == null).ToList())
                DestroyNow(go);
            Application.loadedLevel = level;
            BeginLoad();
            try
            {
                if (LevelBuilder != null) LevelBuilder(level);
            }
            finally
            {
                EndLoad();
            }
        }

        /// <summary>Objects made between BeginLoad and EndLoad get Awake and OnEnable at EndLoad, as a scene's objects do.</summary>
        public static void BeginLoad() { loadingDepth++; }

        public static void EndLoad()
        {
            if (--loadingDepth > 0) return;
            List<MonoBehaviour> list = new List<MonoBehaviour>(deferred);
            deferred.Clear();
            foreach (MonoBehaviour mb in list) Awaken(mb);
        }

        internal static void RequestLevel(int level) { pendingLevel = level; }

        internal static void Quit()
        {
            foreach (MonoBehaviour mb in Behaviours()) Messages.CallIfPresent(mb, "OnApplicationQuit");
            QuitRequested = true;
        }

        /// <summary>A prefab: an asset, never found, updated or destroyed by a level load.</summary>
        public static GameObject Prefab(string name) { return new GameObject(name, true); }

        public static bool IsAsset(GameObject go) { return go.isAsset; }

        internal static void MarkAsset(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants()) t.gameObject.isAsset = true;
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        public static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject g = objects[i];
                if (!g.destroyed && !g.isAsset) yield return g;
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return components.OfType<MonoBehaviour>().Where(m => !m.destroyed && !m.gameObject.isAsset).ToList();
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                return SceneObjects().Where(g => g.activeInHierarchy).Cast<Object>().ToList();
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && !c.gameObject.isAsset && c.gameObject.activeInHierarchy).Cast<Object>().ToList();
        }

        internal static GameObject Find(string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject g in SceneObjects())
            {
                if (g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
                Transform t = g.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parentInternal;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!rooted || t.parentInternal == null)) return g;
            }
            return null;
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = constructingFor;
            constructingFor = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                constructingFor = previous;
            }
            c.m_GameObject = go;
            go.components.Add(c);
            components.Add(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            requiring.Add(new KeyValuePair<GameObject, Type>(go, type));
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(rc.m_Type0) != null || requiring.Contains(new KeyValuePair<GameObject, Type>(go, rc.m_Type0))) continue;
                Type add = rc.m_Type0 == typeof(Collider) ? typeof(BoxCollider) : rc.m_Type0 == typeof(Renderer) ? typeof(MeshRenderer) : rc.m_Type0;
                AddComponent(go, add);
            }
            requiring.Remove(new KeyValuePair<GameObject, Type>(go, type));
            Component c = CreateComponent(go, type);
            Serialization.FillDefaults(c, 0);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !go.isAsset)
            {
                if (Loading) deferred.Add(mb);
                else if (go.activeInHierarchy) Awaken(mb);
            }
            return c;
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.awoken || mb.gameObject.isAsset || !mb.gameObject.activeInHierarchy) return;
            if (Loading) { if (!deferred.Contains(mb)) deferred.Add(mb); return; }
            mb.awoken = true;
            Messages.CallIfPresent(mb, "Awake");
            Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.awoken || mb.enableCalled || !mb.enabled || !mb.gameObject.activeInHierarchy) return;
            mb.enableCalled = true;
            Messages.CallIfPresent(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Messages.CallIfPresent(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject == null) return;
            if (mb.enabled) Enable(mb); else Disable(mb);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            List<Transform> tree = go.transform.SelfAndDescendants().ToList();
            HashSet<GameObject> before = new HashSet<GameObject>(tree.Select(t => t.gameObject).Where(g => g.activeInHierarchy));
            go.m_Active = value;
            if (go.isAsset) return;
            foreach (Transform t in tree)
            {
                GameObject g = t.gameObject;
                bool now = g.activeInHierarchy;
                if (now == before.Contains(g)) continue;
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (now)
                    {
                        if (!mb.awoken) Awaken(mb); else Enable(mb);
                    }
                    else Disable(mb);
                }
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (Object.IsNull(obj)) return;
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        public static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if ((go != null && go.isAsset) || (comp != null && comp.gameObject != null && comp.gameObject.isAsset))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
                return;
            }
            if (go != null)
            {
                List<Transform> tree = go.transform.SelfAndDescendants().ToList();
                foreach (Transform t in tree)
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (!mb.destroyed) Disable(mb);
                foreach (Transform t in tree)
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (!mb.destroyed && mb.awoken) Messages.CallIfPresent(mb, "OnDestroy");
                if (go.transform.parentInternal != null) go.transform.parentInternal.children.Remove(go.transform);
                go.transform.parentInternal = null;
                foreach (Transform t in tree)
                {
                    foreach (Component c in t.gameObject.components)
                    {
                        c.destroyed = true;
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null) Scheduler.Forget(mb);
                    }
                    t.gameObject.destroyed = true;
                }
                Compact();
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    Disable(mb);
                    if (mb.awoken) Messages.CallIfPresent(mb, "OnDestroy");
                    Scheduler.Forget(mb);
                }
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
                components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static int destroyedSinceCompact;
        static void Compact()
        {
            if (++destroyedSinceCompact < 50) return;
            destroyedSinceCompact = 0;
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        /// <summary>Runs one frame of Unity's loop.</summary>
        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            int steps = Time.FixedSteps();
            for (int i = 0; i < steps; i++)
            {
                ForEachStarted("FixedUpdate");
                Physics.Step();
            }
            MouseEvents.Process();
            RunStarts();
            ForEachStarted("Update");
            Scheduler.RunInvokes();
            ForEachStarted("LateUpdate");
            Gui.BeginPass();
            // OnGUI is called once per frame here, and it both draws and handles the host's clicks
            // and typing in that single call; Unity calls it several times a frame, once for
            // layout and again for each event, repaint included.
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Messages.CallIfPresent(mb, "OnGUI");
            Gui.EndPass();
            // Objects whose time has come are destroyed after OnGUI, at the end of the frame;
            // Unity destroys them after the current Update loop but before rendering, which is
            // where it calls OnGUI. Example: Destroy(obj, 0) during Update leaves obj drawn by
            // this frame's OnGUI here, and it is gone only afterwards.
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                if (pendingDestroy[i].Value > Time.time) continue;
                Object o = pendingDestroy[i].Key;
                pendingDestroy.RemoveAt(i--);
                DestroyNow(o);
            }
            Input.EndFrame();
            if (pendingLevel >= 0) LoadLevel(pendingLevel);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started || !mb.awoken || !mb.enabled || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                Messages.CallIfPresent(mb, "Start");
            }
        }

        static void ForEachStarted(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Messages.CallIfPresent(mb, method);
        }

        /// <summary>The mouse events Unity sends to an object's collider when it is clicked.</summary>
        public static void Click(GameObject go) { MouseEvents.Click(go); }

        internal static void ReportError(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Errors.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }
    }
}
