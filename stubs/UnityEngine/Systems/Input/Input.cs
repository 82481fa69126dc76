// Stand-in for UnityEngine (Unity engine): the legacy Input class, reading key/mouse/axis state set by the host. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> taps = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string typed = "";

        static Input() { EngineHost.FrameEnded += EndFrame; EngineHost.Resetting += HostClear; }

        static void EndFrame()
        {
            down.Clear();
            up.Clear();
            typed = "";
            foreach (var k in taps) { held.Remove(k); up.Add(k); }
            taps.Clear();
            // Mouse movement and scroll are deltas: a value set by the host lasts one frame.
            axes.Remove("Mouse X"); axes.Remove("Mouse Y"); axes.Remove("Mouse ScrollWheel");
        }

        // Host API: the key goes down this frame and is released on the next frame unless HostSetKey holds it.
        public static void HostPress(KeyCode key)
        {
            if (held.Add(key)) { down.Add(key); taps.Add(key); }
        }

        public static void HostSetKey(KeyCode key, bool isHeld)
        {
            taps.Remove(key);
            if (isHeld) { if (held.Add(key)) down.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }

        public static void HostSetAxis(string axisName, float value) => axes[axisName] = value;
        public static void HostSetMousePosition(Vector3 position) => mousePosition = position;
        public static void HostType(string text) => typed += text;

        public static void HostClear()
        {
            held.Clear(); down.Clear(); up.Clear(); taps.Clear(); axes.Clear(); typed = "";
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis the host never set reads 0 here, while Unity throws an ArgumentException for an
        /// axis name not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        /// <summary>
        /// Same value as GetAxis; in Unity only GetAxisRaw skips the smoothing that GetAxis applies
        /// to keyboard and joystick axes.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta => new Vector2(0f, GetAxis("Mouse ScrollWheel"));
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString => typed;
        /// <summary>
        /// Always 0 in this stub; Unity reports the current touches.
        /// </summary>
        public static int touchCount => 0;

        // "a", "space", "left shift", "[1]", "mouse 0" style names as Unity's string overloads accept.
        static KeyCode KeyFromName(string name)
        {
            var n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            if (n.StartsWith("mouse ")) n = "mouse" + n.Substring(6);
            if (n == "enter") n = "return";
            if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
            n = n.Replace(" ", "");
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (k.ToString().ToLowerInvariant() == n) return k;
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }
    }
}
