using UnityEngine;

namespace SCTCommon
{
    /// <summary>
    /// Drawing shared by the SCT mods: plain GUI.Box and GUI.Label with styles made once.
    /// </summary>
    internal static class SctGui
    {
        public const float Row = 24;
        private const float LineHeight = 16;

        /// <summary>
        /// The SCT look: sections and fields get their own styles instead of plain boxes.
        /// </summary>
        public static bool Themed = true;

        public static readonly GUIStyle Label = new GUIStyle { name = "label", fontSize = 13 };
        public static readonly GUIStyle ScrollThumb = new GUIStyle { name = "thumb" };
        private static readonly GUIStyle Button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        private static readonly GUIStyle ButtonOn = new GUIStyle { name = "button-on", alignment = TextAnchor.MiddleCenter };
        private static readonly GUIStyle Field = new GUIStyle { name = "field" };
        private static readonly GUIStyle FieldFocused = new GUIStyle { name = "field-focused" };
        private static readonly GUIStyle Section = new GUIStyle { name = "section" };

        /// <summary>
        /// The owner and point of the last click a control took.
        /// </summary>
        public static int ClickOwner = -1;
        public static Vector2 ClickPoint;

        public static float TextHeight(string text) => 8 + LineHeight * text.Split('\n').Length;

        public static bool Contains(Rect r, Vector2 p) => p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;

        public static void NoteClick(int owner, Vector2 point)
        {
            ClickOwner = owner;
            ClickPoint = point;
        }

        public static void Use(Event e) => e.Use();

        public static void DrawButton(Rect r, string text, bool on) => GUI.Box(r, text, on ? ButtonOn : Button);

        public static void DrawCheck(Rect r, string text, bool on) => GUI.Label(r, (on ? "[x] " : "[ ] ") + text, Label);

        public static void DrawField(Rect r, bool focused) => GUI.Box(r, "", focused ? FieldFocused : Field);

        public static void DrawSection(Rect r) => GUI.Box(r, "", Section);

        public static GUIStyle BoxStyle(int fontSize, TextAnchor alignment) => new GUIStyle { fontSize = fontSize, alignment = alignment };
    }
}
