/*
 * Builds level objects in code. Obj makes a named object under a parent and gives it the parent's
 * layer, and Box, Text, Button and ToolTip build on it by adding a mesh, renderer, collider or
 * TextMesh. On wires mouse events to lists of MessageSender on a single ActionListener per object.
 * Switcher and Textures set up HUDBinaryStateSwitcher components. Button combines these into a
 * gray HUD-layer box with an optional label, click messages and a hover scale switcher.
 */
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>Shorthands for building a level's objects, as the scene editor did.</summary>
    public static class Make
    {
        /// <summary>
        /// Button puts its box on this layer, and children made under the box afterwards inherit it
        /// through Obj.
        /// </summary>
        public const int HudLayer = 10;

        public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
        {
            // Under a parent that is an asset (Engine.IsAsset), the child is made with
            // Engine.Prefab, as Prefab's objects are, instead of as a new scene object.
            GameObject go = parent != null && Engine.IsAsset(parent.gameObject) ? Engine.Prefab(name) : new GameObject(name);
            if (parent != null)
            {
                go.transform.parent = parent;
                // Children take the parent's layer, so anything built under a HUD button stays on
                // the HUD layer.
                go.layer = parent.gameObject.layer;
            }
            // This is set after parenting, so x, y and z are relative to the parent.
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        public static GameObject Prefab(string name) { return Engine.Prefab(name); }

        public static Material Material(string name, Color color)
        {
            return new Material { name = name, color = color };
        }

        /// <summary>A visible, clickable box.</summary>
        public static GameObject Box(string name, Transform parent, float x, float y, float z, float w, float h, Color color)
        {
            GameObject go = Obj(name, parent, x, y, z);
            // w and h become the x and y scale. Depth stays 1, and callers resize the collider
            // afterwards where they need it deeper.
            go.transform.localScale = new Vector3(w, h, 1);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Material(name, color);
            go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>
        /// z defaults to -0.1, just in front of the parent.
        /// </summary>
        public static TextMesh Text(string name, Transform parent, string text, float x = 0, float y = 0, float z = -0.1f)
        {
            GameObject go = Obj(name, parent, x, y, z);
            go.AddComponent<MeshRenderer>();
            TextMesh mesh = go.AddComponent<TextMesh>();
            mesh.text = text;
            return mesh;
        }

        public static MessageSender Msg(GameObject target, string message)
        {
            return new MessageSender { target = target, messageName = message };
        }

        /// <summary>The object sends these messages on the mouse event (an ActionListener, as the scene wired it).</summary>
        public static ActionListener On(GameObject go, MouseActionType type, params MessageSender[] messages)
        {
            // Each object gets a single listener, and a later call reuses it.
            ActionListener listener = go.GetComponent<ActionListener>() ?? go.AddComponent<ActionListener>();
            // Entries already wired are kept and the new one is appended, so calls for several
            // events, or for the same event twice, all take effect. A null array counts as empty.
            MouseActionListener[] old = listener.monitoredMouseActions ?? new MouseActionListener[0];
            MouseActionListener[] all = new MouseActionListener[old.Length + 1];
            old.CopyTo(all, 0);
            all[old.Length] = new MouseActionListener { eventType = type, customMessages = messages };
            listener.monitoredMouseActions = all;
            return listener;
        }

        /// <summary>A HUD button: a box on the HUD layer, in front of its parent, that sends its messages when clicked.</summary>
        public static GameObject Button(string name, Transform parent, float x, float y, string label, params MessageSender[] messages)
        {
            GameObject go = Box(name, parent, x, y, -1, 0.8f, 0.4f, Color.gray);
            // This is set after Box so that the label made next inherits the HUD layer from this
            // object.
            go.layer = HudLayer;
            // A null label leaves the box bare, as the building palette's buttons are before their
            // icons go on.
            if (label != null) Text("Label", go.transform, label);
            On(go, MouseActionType.MouseClicked, messages);
            // Hovering grows the button by 10% and leaving restores it. No click or group is
            // involved.
            Switcher<ScaleSwitcher>(go, MouseActionType.MouseEntered, MouseActionType.MouseExited, MouseActionType.None, null)
                .switchOnScaleFactor = new Vector2(1.1f, 1.1f);
            return go;
        }

        /// <summary>A switcher that switches on, off or cycles on these mouse events (None: never), within its group.</summary>
        public static T Switcher<T>(GameObject go, MouseActionType on, MouseActionType off, MouseActionType cycle, string group) where T : HUDBinaryStateSwitcher
        {
            T switcher = go.AddComponent<T>();
            switcher.switchOnWhen = on;
            switcher.switchOffWhen = off;
            switcher.cycleStateWhen = cycle;
            switcher.switchGroup = group;
            return switcher;
        }

        /// <summary>A texture switcher between its lit and unlit materials.</summary>
        public static TextureSwitcher Textures(GameObject go, MouseActionType on, MouseActionType off, MouseActionType cycle, string group, Material lit, Material unlit)
        {
            TextureSwitcher switcher = Switcher<TextureSwitcher>(go, on, off, cycle, group);
            switcher.switchedOnMaterial = lit;
            switcher.switchedOffMaterial = unlit;
            return switcher;
        }

        /// <summary>A tool tip: hidden text boxes that ShowToolTip shows.</summary>
        public static ToolTipBox ToolTip(string name, Transform parent, string text)
        {
            // At z 0.5 it sits on the parent's other side from texts and buttons, which use
            // negative z.
            GameObject go = Obj(name, parent, 0, 0, 0.5f);
            go.AddComponent<MeshRenderer>();
            Text("Text", go.transform, text);
            return go.AddComponent<ToolTipBox>();
        }
    }
}
