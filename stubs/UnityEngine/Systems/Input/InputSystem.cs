// Stand-in for UnityEngine.InputSystem (Unity Input System package): devices and controls that read host-set state. Not the real package.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
        NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8,
        Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public override string ToString() => name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public class AxisControl : InputControl<float>
    {
        // Controls whose edge state is tracked frame to frame; previous values roll over at frame end.
        static readonly List<WeakReference<AxisControl>> tracked = new List<WeakReference<AxisControl>>();
        static AxisControl() { EngineHost.FrameEnded += Roll; }
        static void Roll()
        {
            tracked.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in tracked) if (w.TryGetTarget(out var c)) c.previous = c.ReadValue();
        }

        float value, previous;
        public AxisControl() { tracked.Add(new WeakReference<AxisControl>(this)); }
        public override float ReadValue() => value;
        public void HostSet(float v) => value = v;
        internal float PreviousValue => previous;
    }

    namespace Controls
    {
        public class ButtonControl : AxisControl
        {
            public const float PressPoint = 0.5f;
            public virtual bool isPressed => ReadValue() >= PressPoint;
            public virtual bool wasPressedThisFrame => isPressed && PreviousValue < PressPoint;
            public virtual bool wasReleasedThisFrame => !isPressed && PreviousValue >= PressPoint;
            public void HostSet(bool pressed) => HostSet(pressed ? 1f : 0f);
        }

        // A keyboard key or mouse button reading the legacy Input state, so both APIs see the same presses.
        public class KeyControl : ButtonControl
        {
            /// <summary>
            /// In Unity keyCode is the Input System Key; here it holds the legacy KeyCode, and the
            /// Key is in keyCodeInputSystem.
            /// </summary>
            public readonly KeyCode keyCode;
            public Key keyCodeInputSystem { get; }
            internal KeyControl(KeyCode code, Key key = Key.None) { keyCode = code; keyCodeInputSystem = key; }
            public override float ReadValue() => Input.GetKey(keyCode) ? 1f : 0f;
            public override bool isPressed => Input.GetKey(keyCode);
            public override bool wasPressedThisFrame => Input.GetKeyDown(keyCode);
            public override bool wasReleasedThisFrame => Input.GetKeyUp(keyCode);
        }

        public class Vector2Control : InputControl<Vector2>
        {
            readonly Func<Vector2> source;
            Vector2 value;
            public Vector2Control(Func<Vector2> source = null) { this.source = source; }
            public override Vector2 ReadValue() => source != null ? source() : value;
            public virtual void HostSet(Vector2 v) => value = v;
        }

        public class StickControl : Vector2Control
        {
            public ButtonControl up { get; } = new ButtonControl();
            public ButtonControl down { get; } = new ButtonControl();
            public ButtonControl left { get; } = new ButtonControl();
            public ButtonControl right { get; } = new ButtonControl();

            public override void HostSet(Vector2 v)
            {
                base.HostSet(v);
                up.HostSet(Mathf.Max(0f, v.y)); down.HostSet(Mathf.Max(0f, -v.y));
                right.HostSet(Mathf.Max(0f, v.x)); left.HostSet(Mathf.Max(0f, -v.x));
            }
        }

        public class DpadControl : Vector2Control
        {
            public ButtonControl up { get; } = new ButtonControl();
            public ButtonControl down { get; } = new ButtonControl();
            public ButtonControl left { get; } = new ButtonControl();
            public ButtonControl right { get; } = new ButtonControl();
            public DpadControl() : base(null) { }
            public override Vector2 ReadValue() => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
        }
    }

    namespace LowLevel
    {
        public static class InputState
        {
            // Writes a control's value directly, as a device's state event would.
            public static void Change<TValue>(InputControl<TValue> control, TValue state) where TValue : struct
            {
                switch (control)
                {
                    case Controls.Vector2Control v when state is Vector2 v2: v.HostSet(v2); break;
                    // Controls of any other value type are left unchanged here with no error;
                    // Unity writes the state whatever its type.
                    case AxisControl a when state is float f: a.HostSet(f); break;
                }
            }
        }
    }
}
