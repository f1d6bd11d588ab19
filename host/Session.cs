/*
 * Runs the game headless and drives it from typed text commands. Start creates the data directory,
 * resets the engine, and sets the player mode and the level builder before loading the boot level.
 * Run then handles one line per call: it turns the line into simulated keys, mouse moves, touches
 * or GUI clicks through Controls and Gui, advances frames, and writes the results of the query
 * commands to Output. The one piece of state kept between calls is boxClicked: Click and Button
 * set it, and Type reads it to choose between the immediate GUI's field and key-by-key input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>A run of the game: the engine reset, level 0 booted, and the typed commands.</summary>
    public sealed class Session
    {
        /// <summary>
        /// Replace this writer to capture what show, tree and the error messages print.
        /// </summary>
        public TextWriter Output = Console.Out;

        // the last object clicked was a 3D text box: typing goes to it, not to the immediate GUI's field
        bool boxClicked;

        public static Session Start(bool playerMode, string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            // PlayerMode and LevelBuilder are assigned after the reset and before LoadLevel, so
            // that loading the boot level can already use them.
            Engine.Reset(dataPath);
            Levels.PlayerMode = playerMode;
            Engine.LevelBuilder = Levels.Build;
            Engine.LoadLevel(Levels.Boot);
            return new Session();
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same under any locale; text that is not a
        /// number throws.
        /// </summary>
        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Runs one command; false on quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            // Only the first word is the command. With "drag 10 20 30 40" the command is drag and
            // there are four arguments; RemoveEmptyEntries ignores repeated spaces.
            int space = line.IndexOf(' ');
            string cmd = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (cmd)
            {
                // Commands that read args[n] throw when they are given too few arguments.
                case "frames": Engine.Frames(int.Parse(args[0])); break;
                case "key": Controls.Press(Key(rest)); Engine.Frames(2); break;
                case "hold": Hold(rest, true); Engine.Frame(); break;
                case "release": Hold(rest, false); Engine.Frame(); break;
                case "mouse": Controls.SetMouse(F(args[0]), F(args[1])); Engine.Frame(); break;
                case "scroll": Controls.Scroll(F(args[0])); Engine.Frame(); break;
                case "drag": Drag(F(args[0]), F(args[1]), F(args[2]), F(args[3]), args.Length > 4 ? int.Parse(args[4]) : 0); break;
                case "click": Click(rest); break;
                case "button": Button(rest); break;
                case "type": Type(rest); break;
                // A touch reuses its point as both start and end with no moves, so it queues only
                // Began and Ended. A swipe queues Began, 5 Moved and Ended, which is 7 touch
                // frames, and then runs 8 frames.
                case "touch": Controls.QueueTouches(Touches(F(args[0]), F(args[1]), F(args[0]), F(args[1]), 0)); Engine.Frames(3); break;
                case "swipe": Controls.QueueTouches(Touches(F(args[0]), F(args[1]), F(args[2]), F(args[3]), 5)); Engine.Frames(8); break;
                case "tilt": Controls.Tilt(F(args[0])); Engine.Frame(); break;
                case "show": Output.Write(Show()); break;
                case "tree": Output.Write(Tree(rest)); break;
                // Quit returns false itself; any other command returns false only once the engine
                // reports that a quit was requested.
                case "quit": Application.Quit(); return false;
                default: Output.WriteLine("unknown command: " + cmd); break;
            }
            return !Engine.QuitRequested;
        }

        static KeyCode Key(string name)
        {
            KeyCode k = Input.KeyFromName(name);
            // An unknown key name stops the command with an ArgumentException instead of pressing
            // nothing.
            if (k == KeyCode.None) throw new ArgumentException("no key " + name);
            return k;
        }

        // a key, a mouse button (Mouse0..Mouse2) or a named virtual button such as Brake
        static void Hold(string name, bool hold)
        {
            // A name that is not a key is treated as a named virtual button.
            KeyCode k = Input.KeyFromName(name);
            if (k == KeyCode.None)
            {
                if (hold) Controls.HoldButton(name); else Controls.ReleaseButton(name);
            }
            else if (hold) Controls.Hold(k);
            else Controls.Release(k);
        }

        static void Drag(float x1, float y1, float x2, float y2, int button)
        {
            // Button 0, 1 or 2 maps to Mouse0, Mouse1 or Mouse2. The frame after moving and the
            // frame after pressing let the game see the position before the button goes down.
            KeyCode b = KeyCode.Mouse0 + button;
            Controls.SetMouse(x1, y1);
            Engine.Frame();
            Controls.Hold(b);
            Engine.Frame();
            const int steps = 10;
            for (int i = 1; i <= steps; i++)
            {
                // The drag takes 10 equal steps with one frame each. From (0,0) to (100,50) the
                // first step is (10,5) and the tenth lands exactly on (100,50).
                Controls.SetMouse(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps);
                Engine.Frame();
            }
            Controls.Release(b);
            Engine.Frame();
            Engine.Frame();
        }

        void Click(string name)
        {
            GameObject go = FindAny(name) ?? FindByText(name);
            if (go == null) { Output.WriteLine("no object " + name); return; }
            // Only a click on an object with a TextBox sends later typing to the keys.
            boxClicked = go.GetComponent<TextBox>() != null;
            Engine.Click(go);
            Engine.Frame();
        }

        void Button(string text)
        {
            // A missing button is reported, but the click is still sent.
            if (!Gui.Drawn.Any(i => i.Kind == "Button" && i.Text == text)) Output.WriteLine("no button " + text);
            boxClicked = false;
            Gui.Click(text);
            Engine.Frame();
        }

        // into the immediate GUI's text field, or else (or when a text box was clicked last) key by key (the 3D text boxes read keys)
        void Type(string text)
        {
            // A GUI field takes the whole text at once, unless the last click went to a 3D text
            // box.
            if (!boxClicked && Gui.Drawn.Any(i => i.Kind == "TextField" || i.Kind == "TextArea"))
            {
                Gui.Type(text);
                Engine.Frame();
                return;
            }
            foreach (char c in text)
            {
                // A space maps to KeyCode.Space; characters with no key are skipped without any
                // message.
                KeyCode k = c == ' ' ? KeyCode.Space : Input.KeyFromName(c.ToString());
                if (k == KeyCode.None) continue;
                Controls.Press(k);
                Engine.Frames(2);
            }
        }

        /// <summary>
        /// Each yielded array is a single touch for one frame, and every touch has a tapCount of 1.
        /// </summary>
        static IEnumerable<Touch[]> Touches(float x1, float y1, float x2, float y2, int moves)
        {
            yield return new[] { new Touch { position = new Vector2(x1, y1), phase = TouchPhase.Began, tapCount = 1 } };
            Vector2 last = new Vector2(x1, y1);
            for (int i = 1; i <= moves; i++)
            {
                // Dividing by moves + 1 keeps the moved points strictly between the ends. From x 0
                // to 60 with 5 moves the points are 10, 20, 30, 40 and 50, and Ended at 60 has a
                // delta of 10.
                Vector2 p = new Vector2(x1 + (x2 - x1) * i / (moves + 1), y1 + (y2 - y1) * i / (moves + 1));
                yield return new[] { new Touch { position = p, deltaPosition = p - last, phase = TouchPhase.Moved, tapCount = 1 } };
                last = p;
            }
            Vector2 end = new Vector2(x2, y2);
            yield return new[] { new Touch { position = end, deltaPosition = end - last, phase = TouchPhase.Ended, tapCount = 1 } };
        }

        /// <summary>A scene object by name or "a/b" path, active or not.</summary>
        public static GameObject FindAny(string path)
        {
            // The first lookup uses GameObject.Find. If it finds nothing, the scene objects are
            // scanned for the first name of the path, and the rest of the path is resolved below
            // each match.
            GameObject go = GameObject.Find(path);
            if (go != null) return go;
            string[] parts = path.Split('/');
            foreach (GameObject g in Engine.SceneObjects())
            {
                if (g.name != parts[0]) continue;
                Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>A clickable object that shows this text (a list entry that a script made), under "parent/" if given.</summary>
        public static GameObject FindByText(string text)
        {
            // A slash after the first character splits off a parent. If that parent cannot be
            // found, the search fails at once rather than searching everywhere.
            int slash = text.IndexOf('/');
            GameObject parent = slash > 0 ? FindAny(text.Substring(0, slash)) : null;
            if (slash > 0 && parent == null) return null;
            foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            {
                // With no slash, Substring(slash + 1) is the whole text. The text of the mesh is
                // trimmed before it is compared.
                if (t.text.Trim() != text.Substring(slash + 1) || (parent != null && !t.transform.IsChildOf(parent.transform))) continue;
                // The walk goes up to the nearest object with a collider, which is the thing that
                // can actually be clicked.
                for (Transform p = t.transform; p != null; p = p.parent)
                    if (p.GetComponent<Collider>() != null) return p.gameObject;
            }
            return null;
        }

        /// <summary>The loaded level, the GUI drawn last frame and the text of the active TextMeshes.</summary>
        public static string Show()
        {
            StringBuilder b = new StringBuilder();
            b.Append("level ").Append(Application.loadedLevel).Append('\n');
            foreach (GuiItem i in Gui.Drawn) b.Append("gui ").Append(i).Append('\n');
            // Empty texts and texts whose renderer is disabled are left out. Newlines are escaped
            // so that each entry stays on one output line.
            foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
                if (!string.IsNullOrEmpty(t.text) && Visible(t.gameObject)) b.Append("text ").Append(Path(t.transform)).Append(": ").Append(t.text.Replace("\n", "\\n")).Append('\n');
            return b.ToString();
        }

        static bool Visible(GameObject go)
        {
            Renderer r = go.GetComponent<Renderer>();
            return r == null || r.enabled;
        }

        /// <summary>
        /// Builds the path from the root down, in the "a/b" form that FindAny accepts.
        /// </summary>
        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        /// <summary>The objects under NAME (all roots without one), with position, active state and components.</summary>
        public static string Tree(string name)
        {
            StringBuilder b = new StringBuilder();
            if (name.Length == 0)
            {
                // The roots are copied into a list before the walk starts.
                foreach (GameObject g in Engine.SceneObjects().Where(g => g.transform.parent == null).ToList()) Tree(b, g.transform, 0);
            }
            else
            {
                GameObject go = FindAny(name);
                if (go == null) b.Append("no object ").Append(name).Append('\n');
                else Tree(b, go.transform, 0);
            }
            return b.ToString();
        }

        static void Tree(StringBuilder b, Transform t, int depth)
        {
            // Each level of depth indents by two spaces; an inactive object is marked "inactive"
            // rather than "hidden".
            b.Append(' ', depth * 2).Append(t.name).Append(' ').Append(t.position.ToString("F2"));
            if (!t.gameObject.activeInHierarchy) b.Append(" inactive");
            else if (!Visible(t.gameObject)) b.Append(" hidden");
            // Transform is left out because every object has one.
            string[] parts = t.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
            if (parts.Length > 0) b.Append(" [").Append(string.Join(", ", parts)).Append(']');
            b.Append('\n');
            foreach (Transform c in t) Tree(b, c, depth + 1);
        }
    }
}
