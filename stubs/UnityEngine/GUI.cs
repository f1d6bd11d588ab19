// Stand-in for the Unity engine (UnityEngine): the immediate GUI. Each OnGUI pass records what it draws
// (kind, rect, text); a button the host clicked returns true once, a text field returns what the host typed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public Font font;
        public bool wordWrap;

        public GUIStyle() { }

        public float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.25f; } }

        /// <summary>
        /// The size is estimated from the character count alone: ten characters at the default size
        /// 12 give 10 * 12 * 0.6 + 8 = 80 wide and 12 * 1.25 + 6 = 21 high. Unity measures the
        /// glyphs of the style's font and adds the style's padding.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 12;
            return new Vector2((content.text ?? "").Length * size * 0.6f + 8f, lineHeight + 6f);
        }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea" };
        public GUIStyle window = new GUIStyle { name = "window" };

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = new[] { box, button, label, textField, textArea, window }
                .FirstOrDefault(x => string.Equals(x.name, styleName, StringComparison.OrdinalIgnoreCase));
            return s ?? new GUIStyle { name = styleName };
        }
    }

    public sealed class GUILayoutOption
    {
        internal float width = -1f;
    }

    public static class GUI
    {
        static GUISkin m_Skin;
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get { return m_Skin ?? (m_Skin = new GUISkin()); } set { m_Skin = value; } }
        /// <summary>
        /// Until Reset runs, this auto-property is false, so no button reports a click. Unity
        /// starts with GUI.enabled true.
        /// </summary>
        public static bool enabled { get; set; }

        internal static void Reset()
        {
            m_Skin = null;
            enabled = true;
        }

        public static void Label(Rect r, string text) { Gui.Record("Label", r, text); }
        public static void Box(Rect r, string text) { Gui.Record("Box", r, text); }
        public static void DrawTexture(Rect r, Texture t) { Gui.Record("Texture", r, t == null ? "" : t.name); }

        public static bool Button(Rect r, string text) { return Gui.Button(r, text); }

        public static string TextField(Rect r, string text, int maxLength) { return Gui.Field("TextField", r, text, maxLength); }

        public static Rect Window(int id, Rect r, WindowFunction func, string title)
        {
            Gui.Record("Window", r, title);
            Gui.PushArea(r);
            try { func(id); }
            finally { Gui.PopArea(); }
            return r;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) { return new GUILayoutOption { width = w }; }

        public static void BeginArea(Rect r) { Gui.PushArea(Gui.Absolute(r)); }
        public static void EndArea() { Gui.PopArea(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Gui.BeginGroup(true); }
        public static void EndHorizontal() { Gui.EndGroup(); }
        public static Vector2 BeginScrollView(Vector2 scroll, params GUILayoutOption[] options) { Gui.BeginGroup(false); return scroll; }
        public static void EndScrollView() { Gui.EndGroup(); }

        /// <summary>
        /// Each layout element is 20 high. In a vertical group it takes the full width of the area,
        /// and in a horizontal one it takes 100, unless a Width option is given. Unity sizes each
        /// element from its style and content.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options) { Gui.Record("Label", Gui.Next(options, 20), text, false); }
        public static bool Button(string text, params GUILayoutOption[] options) { return Gui.Button(Gui.Next(options, 20), text, false); }
        /// <summary>
        /// The style is ignored here, and the button is recorded like a plain layout button; Unity
        /// draws and measures the button with the given style.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(text, options); }
        public static string TextArea(string text, params GUILayoutOption[] options) { return Gui.Field("TextArea", Gui.Next(options, 20), text, -1, false); }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>One thing an OnGUI pass drew.</summary>
    public sealed class GuiItem
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public override string ToString() { return Kind + " \"" + Text + "\" " + Rect; }
    }

    public static class Gui
    {
        class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor;
        }

        static List<GuiItem> drawing = new List<GuiItem>();
        static readonly Stack<Group> groups = new Stack<Group>();
        static string pendingClick;
        static string pendingText;
        static bool fieldTaken;

        /// <summary>What the last OnGUI pass drew.</summary>
        public static IList<GuiItem> Drawn { get; private set; }

        internal static void Reset()
        {
            drawing = new List<GuiItem>();
            Drawn = new List<GuiItem>();
            groups.Clear();
            pendingClick = pendingText = null;
        }

        /// <summary>The button with this text returns true in the next pass.</summary>
        public static void Click(string text) { pendingClick = text; }

        /// <summary>The first text field of the next pass returns this text.</summary>
        public static void Type(string text) { pendingText = text; }

        internal static void BeginPass()
        {
            drawing = new List<GuiItem>();
            groups.Clear();
            groups.Push(new Group { rect = new Rect(0, 0, Screen.width, Screen.height) });
            fieldTaken = false;
        }

        internal static void EndPass()
        {
            Drawn = drawing;
            pendingClick = null;
            if (fieldTaken) pendingText = null;
        }

        internal static void PushArea(Rect absolute) { groups.Push(new Group { rect = absolute }); }
        internal static void PopArea() { if (groups.Count > 1) groups.Pop(); }

        // a rect given in the coordinates of the current area, made absolute
        internal static Rect Absolute(Rect r)
        {
            Rect a = groups.Count > 0 ? groups.Peek().rect : new Rect();
            return new Rect(a.x + r.x, a.y + r.y, r.width, r.height);
        }

        internal static void BeginGroup(bool horizontal)
        {
            Rect r = Next(new GUILayoutOption[0], 0);
            Group parent = groups.Peek();
            groups.Push(new Group { rect = new Rect(r.x, r.y, parent.rect.width, parent.rect.height), horizontal = horizontal });
        }

        internal static void EndGroup()
        {
            if (groups.Count <= 1) return;
            Group g = groups.Pop();
            Group parent = groups.Peek();
            float used = g.horizontal ? 20f : g.cursor;
            if (parent.horizontal) parent.cursor += g.horizontal ? g.cursor : parent.rect.width; else parent.cursor += used;
        }

        // the next layout rect, absolute
        internal static Rect Next(GUILayoutOption[] options, float height)
        {
            Group g = groups.Count > 0 ? groups.Peek() : new Group();
            float w = options.Select(o => o.width).Where(x => x >= 0).DefaultIfEmpty(g.horizontal ? 100f : g.rect.width).First();
            Rect r = g.horizontal ? new Rect(g.rect.x + g.cursor, g.rect.y, w, height) : new Rect(g.rect.x, g.rect.y + g.cursor, w, height);
            g.cursor += g.horizontal ? w : height;
            return r;
        }

        internal static void Record(string kind, Rect r, string text) { Record(kind, r, text, true); }
        internal static void Record(string kind, Rect r, string text, bool relative)
        {
            drawing.Add(new GuiItem { Kind = kind, Rect = relative ? Absolute(r) : r, Text = text ?? "" });
        }

        internal static bool Button(Rect r, string text) { return Button(r, text, true); }
        internal static bool Button(Rect r, string text, bool relative)
        {
            Record("Button", r, text, relative);
            if (pendingClick == null || pendingClick != (text ?? "") || !GUI.enabled) return false;
            pendingClick = null;
            return true;
        }

        internal static string Field(string kind, Rect r, string text, int maxLength) { return Field(kind, r, text, maxLength, true); }
        internal static string Field(string kind, Rect r, string text, int maxLength, bool relative)
        {
            if (pendingText != null && !fieldTaken)
            {
                fieldTaken = true;
                text = pendingText;
                if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            }
            Record(kind, r, text, relative);
            return text ?? "";
        }
    }
}
