// Stand-in for Unity (UnityEngine, UnityEngine.InputSystem): only the members the mods and the host
// call. The renderer's part: during a Repaint, GUI.Box and GUI.Label print each item with its
// screen rectangle and text.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => $"{x:0.#},{y:0.#},{width:0.#},{height:0.#}";
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0, 1);
    }

    public static class Time
    {
        private static readonly long Started = Environment.TickCount64;
        public static float realtimeSinceStartup => (Environment.TickCount64 - Started) / 1000f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    /// <summary>Kept in PlayerPrefs.txt in the working folder, one "key=value" a line.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// A plain text file in the working folder, unlike Unity, which keeps PlayerPrefs in
        /// platform storage such as the registry on Windows.
        /// </summary>
        private const string File = "PlayerPrefs.txt";
        private static Dictionary<string, int> _values;

        private static Dictionary<string, int> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, int>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int split = line.LastIndexOf('=');
                        _values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
                    }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "=" + pair.Value);
            System.IO.File.WriteAllLines(File, lines);
        }
    }

    public enum SystemLanguage { English, French }

    public static class Application
    {
        /// <summary>Follows the process's UI culture, so LANG=fr_FR.UTF-8 gives French.</summary>
        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English;
    }

    public class GameObject
    {
        public string name;
        public readonly Transform transform = new Transform();
        public GameObject(string name = "") { this.name = name; }
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component
    {
        /// <summary>
        /// A settable field here, whereas in Unity gameObject is a read-only property, so only this
        /// stub lets code assign one.
        /// </summary>
        public GameObject gameObject = new GameObject();
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }
        /// <summary>
        /// The pointer is ignored, unlike Il2CppInterop, where it wraps the native object.
        /// </summary>
        public MonoBehaviour(IntPtr ptr) { }
    }

    public class Rigidbody2D
    {
        public Vector2 position, linearVelocity;
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public TextAnchor alignment;
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }

    public enum KeyCode { None, Backspace, Return, KeypadEnter, Escape }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type;
        public int button;
        public KeyCode keyCode;
        public char character;
        public Vector2 delta;
        private Vector2 _screenPosition;

        /// <summary>Local to the innermost GUI group, as in Unity.</summary>
        public Vector2 mousePosition
        {
            get => new Vector2(_screenPosition.x - GUI.Origin.x, _screenPosition.y - GUI.Origin.y);
            set => _screenPosition = new Vector2(value.x + GUI.Origin.x, value.y + GUI.Origin.y);
        }

        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        public static bool enabled = true;
        private static readonly Stack<Rect> Groups = new Stack<Rect>();

        internal static Vector2 Origin => Groups.Count > 0 ? new Vector2(Groups.Peek().x, Groups.Peek().y) : Vector2.zero;

        public static void BeginGroup(Rect r) => Groups.Push(new Rect(r.x + Origin.x, r.y + Origin.y, r.width, r.height));
        public static void EndGroup() => Groups.Pop();

        public static void Box(Rect r, string text, GUIStyle style = null) => Draw("Box", r, text, style);
        public static void Label(Rect r, string text, GUIStyle style) => Draw("Label", r, text, style);

        private static void Draw(string kind, Rect r, string text, GUIStyle style)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint)
                return;
            var s = new Rect(r.x + Origin.x, r.y + Origin.y, r.width, r.height);
            // Items wholly outside the group are not drawn.
            if (Groups.Count > 0)
            {
                Rect g = Groups.Peek();
                if (s.x >= g.x + g.width || s.x + s.width <= g.x || s.y >= g.y + g.height || s.y + s.height <= g.y)
                    return;
            }
            // Items that are only partly inside the group print their whole rectangle, where Unity
            // would clip them to the group.
            Console.WriteLine($"{kind} {s}{(string.IsNullOrEmpty(style?.name) ? "" : " " + style.name)} \"{text}\"");
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Space, Enter, Escape }

    public class KeyControl
    {
        public bool wasPressedThisFrame;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        /// <summary>Set by the host for one frame.</summary>
        internal Key Pressed;
        public KeyControl this[Key key] => new KeyControl { wasPressedThisFrame = key != Key.None && key == Pressed };
    }
}
