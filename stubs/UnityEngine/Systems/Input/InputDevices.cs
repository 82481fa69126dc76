// Stand-in for UnityEngine.InputSystem (Unity Input System package): Keyboard, Mouse, Gamepad, PlayerInput and the device list. Not the real package.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        public bool added { get; internal set; }
        /// <summary>
        /// Does nothing except on Gamepad and its subclasses; in Unity it makes the device the
        /// current one of its type.
        /// </summary>
        public virtual void MakeCurrent() { }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard instance;
        static readonly Dictionary<Key, KeyCode> map = BuildMap();
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Created on first access, so this is never null; Unity gives null when no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current => instance ??= new Keyboard { name = "Keyboard", added = true };

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out var c))
                    keys[key] = c = new KeyControl(map.TryGetValue(key, out var code) ? code : KeyCode.None, key) { name = key.ToString(), device = this };
                return c;
            }
        }

        public ButtonControl anyKey => anyKeyControl ??= new AnyKeyControl();
        ButtonControl anyKeyControl;
        class AnyKeyControl : ButtonControl
        {
            public override float ReadValue() => Input.anyKey ? 1f : 0f;
            public override bool isPressed => Input.anyKey;
            public override bool wasPressedThisFrame => Input.anyKeyDown;
        }

        public KeyControl enterKey => this[Key.Enter];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl tabKey => this[Key.Tab];

        static Dictionary<Key, KeyCode> BuildMap()
        {
            var m = new Dictionary<Key, KeyCode>
            {
                [Key.Space] = KeyCode.Space, [Key.Enter] = KeyCode.Return, [Key.Tab] = KeyCode.Tab,
                [Key.Backquote] = KeyCode.BackQuote, [Key.Quote] = KeyCode.Quote, [Key.Semicolon] = KeyCode.Semicolon,
                [Key.Comma] = KeyCode.Comma, [Key.Period] = KeyCode.Period, [Key.Slash] = KeyCode.Slash,
                [Key.Backslash] = KeyCode.Backslash, [Key.LeftBracket] = KeyCode.LeftBracket,
                [Key.RightBracket] = KeyCode.RightBracket, [Key.Minus] = KeyCode.Minus, [Key.Equals] = KeyCode.Equals,
                [Key.LeftShift] = KeyCode.LeftShift, [Key.RightShift] = KeyCode.RightShift, [Key.LeftAlt] = KeyCode.LeftAlt,
                [Key.RightAlt] = KeyCode.RightAlt, [Key.LeftCtrl] = KeyCode.LeftControl, [Key.RightCtrl] = KeyCode.RightControl,
                [Key.LeftMeta] = KeyCode.LeftWindows, [Key.RightMeta] = KeyCode.RightWindows, [Key.ContextMenu] = KeyCode.Menu,
                [Key.Escape] = KeyCode.Escape, [Key.LeftArrow] = KeyCode.LeftArrow, [Key.RightArrow] = KeyCode.RightArrow,
                [Key.UpArrow] = KeyCode.UpArrow, [Key.DownArrow] = KeyCode.DownArrow, [Key.Backspace] = KeyCode.Backspace,
                [Key.PageDown] = KeyCode.PageDown, [Key.PageUp] = KeyCode.PageUp, [Key.Home] = KeyCode.Home,
                [Key.End] = KeyCode.End, [Key.Insert] = KeyCode.Insert, [Key.Delete] = KeyCode.Delete,
                [Key.CapsLock] = KeyCode.CapsLock, [Key.NumLock] = KeyCode.Numlock, [Key.PrintScreen] = KeyCode.Print,
                [Key.ScrollLock] = KeyCode.ScrollLock, [Key.Pause] = KeyCode.Pause, [Key.NumpadEnter] = KeyCode.KeypadEnter,
                [Key.NumpadDivide] = KeyCode.KeypadDivide, [Key.NumpadMultiply] = KeyCode.KeypadMultiply,
                [Key.NumpadPlus] = KeyCode.KeypadPlus, [Key.NumpadMinus] = KeyCode.KeypadMinus,
                [Key.NumpadPeriod] = KeyCode.KeypadPeriod, [Key.NumpadEquals] = KeyCode.KeypadEquals,
                [Key.Digit0] = KeyCode.Alpha0,
            };
            for (int i = 0; i < 26; i++) m[Key.A + i] = KeyCode.A + i;
            for (int i = 0; i < 9; i++) m[Key.Digit1 + i] = KeyCode.Alpha1 + i;
            for (int i = 0; i < 10; i++) m[Key.Numpad0 + i] = KeyCode.Keypad0 + i;
            for (int i = 0; i < 12; i++) m[Key.F1 + i] = KeyCode.F1 + i;
            return m;
        }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; protected set; } = new Vector2Control();
        public Vector2Control delta { get; protected set; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        static Mouse instance;

        // The system mouse reads the legacy Input state; other mice (e.g. a virtual mouse) hold their own values.
        public static Mouse current
        {
            get
            {
                // As with the keyboard, the system mouse is made on first access, where Unity
                // returns null without a mouse device; it is also not added to InputSystem's
                // device list.
                if (instance == null)
                {
                    instance = new Mouse { name = "Mouse", added = true };
                    instance.position = new Vector2Control(() => (Vector2)Input.mousePosition);
                    instance.delta = new Vector2Control(() => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
                    instance.scroll = new Vector2Control(() => Input.mouseScrollDelta);
                    instance.leftButton = new KeyControl(KeyCode.Mouse0);
                    instance.rightButton = new KeyControl(KeyCode.Mouse1);
                    instance.middleButton = new KeyControl(KeyCode.Mouse2);
                }
                return instance;
            }
        }

        public Vector2Control scroll { get; private set; } = new Vector2Control();
        public ButtonControl leftButton { get; private set; } = new ButtonControl();
        public ButtonControl rightButton { get; private set; } = new ButtonControl();
        public ButtonControl middleButton { get; private set; } = new ButtonControl();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public override void MakeCurrent() => current = this;

        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl aButton => buttonSouth;
        public ButtonControl bButton => buttonEast;
        public ButtonControl xButton => buttonWest;
        public ButtonControl yButton => buttonNorth;
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public ButtonControl leftStickButton { get; } = new ButtonControl();
        public ButtonControl rightStickButton { get; } = new ButtonControl();
        public StickControl leftStick { get; } = new StickControl();
        public StickControl rightStick { get; } = new StickControl();
        public DpadControl dpad { get; } = new DpadControl();

        internal static void Forget(InputDevice d) { if (current == d) current = null; }
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();

        static InputSystem()
        {
            EngineHost.Resetting += () => { foreach (var d in devices.ToArray()) RemoveDevice(d); };
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var d = new TDevice { name = name ?? typeof(TDevice).Name, added = true };
            devices.Add(d);
            d.MakeCurrent();
            return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            devices.Remove(device);
            device.added = false;
            Gamepad.Forget(device);
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public string defaultControlScheme = "Keyboard&Mouse";
        string scheme;
        public string currentControlScheme => scheme ?? defaultControlScheme;
        public event Action<PlayerInput> onControlsChanged;

        /// <summary>
        /// The devices are ignored and the result is always true; Unity pairs the given devices and
        /// returns false when the switch fails.
        /// </summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (scheme == controlScheme) return true;
            scheme = controlScheme;
            onControlsChanged?.Invoke(this);
            return true;
        }
    }

    namespace DualShock
    {
        public class DualShockGamepad : Gamepad { }
        public class DualShock4GamepadHID : DualShockGamepad { }
    }

    namespace XInput
    {
        public class XInputController : Gamepad { }
    }

    namespace UI
    {
        public class VirtualMouseInput : MonoBehaviour
        {
            public Mouse virtualMouse { get; private set; }
            public RectTransform cursorTransform;
            public float cursorSpeed = 400f;
            /// <summary>
            /// The virtual mouse is not added to InputSystem here and nothing moves it; Unity
            /// registers it as a device and drives it from the component's actions using
            /// cursorSpeed.
            /// </summary>
            void OnEnable() { virtualMouse ??= new Mouse { name = "VirtualMouse", added = true }; }
        }
    }
}
