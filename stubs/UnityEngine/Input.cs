// Stand-in for the Unity engine (UnityEngine.dll): input, fed by the host between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        RightApple = 309, LeftApple = 310, AltGr = 313,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        static readonly HashSet<string> _heldNames = new HashSet<string>();
        static readonly HashSet<string> _downNames = new HashSet<string>();
        static readonly HashSet<string> _upNames = new HashSet<string>();
        static readonly List<KeyValuePair<object, bool>> _pending = new List<KeyValuePair<object, bool>>();
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static Vector3 _mousePosition, _pendingMouse;
        static Vector2 _pendingScroll;

        public static Vector3 mousePosition => _mousePosition;
        public static Vector2 mouseScrollDelta { get; private set; }
        public static string[] joystickNames = new string[0];

        internal static void Reset()
        {
            _held.Clear(); _down.Clear(); _up.Clear();
            _heldNames.Clear(); _downNames.Clear(); _upNames.Clear();
            _pending.Clear(); _axes.Clear();
            _mousePosition = _pendingMouse = Vector3.zero;
            _pendingScroll = Vector2.zero;
            mouseScrollDelta = Vector2.zero;
            joystickNames = new string[0];
        }

        /// Host: a key (or a "joystick N button M" name) goes down or up at the next frame.
        internal static void Feed(object key, bool down) => _pending.Add(new KeyValuePair<object, bool>(key, down));
        internal static void FeedMouse(Vector2 position) => _pendingMouse = position;
        internal static void FeedScroll(float delta) => _pendingScroll = new Vector2(0, delta);
        internal static void FeedAxis(string name, float value) => _axes[name] = value;

        internal static void BeginFrame()
        {
            _down.Clear(); _up.Clear(); _downNames.Clear(); _upNames.Clear();
            foreach (var p in _pending)
            {
                if (p.Key is KeyCode k)
                {
                    if (p.Value) { if (_held.Add(k)) _down.Add(k); }
                    else if (_held.Remove(k)) _up.Add(k);
                }
                else
                {
                    var n = (string)p.Key;
                    if (p.Value) { if (_heldNames.Add(n)) _downNames.Add(n); }
                    else if (_heldNames.Remove(n)) _upNames.Add(n);
                }
            }
            _pending.Clear();
            _mousePosition = _pendingMouse;
            mouseScrollDelta = _pendingScroll;
            _pendingScroll = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        /// <summary>
        /// Names are kept apart from KeyCodes, so a fed KeyCode never shows up here, and an unknown
        /// name gives false, unlike Unity, which maps names to keys and throws ArgumentException
        /// for unknown ones.
        /// </summary>
        public static bool GetKey(string name) => _heldNames.Contains(name);
        public static bool GetKeyDown(string name) => _downNames.Contains(name);
        public static bool GetKeyUp(string name) => _upNames.Contains(name);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => _down.Count > 0 || _downNames.Count > 0;

        /// <summary>
        /// An axis that was never fed reads 0 here, unlike Unity, which throws ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string name)
        {
            return _axes.TryGetValue(name, out var v) ? v : 0f;
        }


        public static string[] GetJoystickNames() => (string[])joystickNames.Clone();

        /// <summary>
        /// Only held keys are cleared and fed axis values stay, unlike Unity, where every axis also
        /// reads 0 after this.
        /// </summary>
        public static void ResetInputAxes()
        {
            _held.Clear();
            _heldNames.Clear();
        }
    }
}
