// Stand-in for the immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIContent, GUIStyle, GUISkin), with the
// members the code calls. Nothing is drawn: the player loop calls OnGUI once a frame, and what it draws
// (window titles, labels, boxes, buttons, toggles) is kept, one line each, until the next OnGUI pass
// (PlayerLoop.DrawnGUI). Controls report no clicks; GUILayout.Window runs its window function as Unity
// does during OnGUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GUIContent
    {
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
        public string text { get; set; }
        public string tooltip { get; set; }
        public override string ToString() { return text; }
    }

    public partial class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed partial class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public sealed partial class GUILayoutOption
    {
        internal readonly string m_Kind;
        internal readonly object m_Value;
        internal GUILayoutOption(string kind, object value) { m_Kind = kind; m_Value = value; }
    }

    public partial class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>What the last OnGUI pass drew, one line each ("Window: Console", "Label: ...").</summary>
        internal static readonly List<string> s_Drawn = new List<string>();
        internal static void Drawn(string kind, string text) { s_Drawn.Add(kind + ": " + (text ?? "").TrimEnd()); }

        static GUISkin s_Skin;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = new GUISkin()); } set { s_Skin = value; } }
        public static Color contentColor { get; set; } = Color.white;

        public static void Box(Rect position, string text) { Drawn("Box", text); }
        public static void DragWindow(Rect position) { }
    }

    public partial class GUILayout
    {
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Drawn("Window", text);
            func?.Invoke(id);
            return screenRect;
        }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Drawn("Label", text); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { GUI.Drawn("Button", content.text); return false; }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { GUI.Drawn("Toggle", (value ? "[x] " : "[ ] ") + content.text); return value; }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
