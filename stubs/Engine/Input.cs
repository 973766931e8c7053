// Stand-in for the Unity engine, written from the project's calls: Input. No device is read: the
// host presses keys with Input.PressKey (down on the next frame, held for that frame, up on the one after).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        static readonly object gate = new object();
        static readonly List<KeyCode> queued = new List<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        // Stand-in only: presses and releases a key; GetKeyDown/GetKey hold on the next frame, GetKeyUp on the one after.
        public static void PressKey(KeyCode key)
        {
            lock (gate)
            {
                queued.Add(key);
            }
        }

        /// <summary>
        /// Always zero in this stub; Unity gives the mouse position in screen pixels.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;

        public static int touchCount => 0;

        public static bool anyKeyDown => down.Count > 0;

        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        /// <summary>
        /// All three mouse button queries are always false in this stub; Unity reports the button's
        /// real state.
        /// </summary>
        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;

        /// <summary>
        /// Always 0 for any name in this stub; Unity gives the axis value and throws for an axis
        /// that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;

        internal static void BeginFrame()
        {
            up.Clear();
            foreach (KeyCode k in down)
            {
                held.Remove(k);
                up.Add(k);
            }
            down.Clear();
            var typed = new System.Text.StringBuilder();
            lock (gate)
            {
                foreach (KeyCode k in queued)
                {
                    down.Add(k);
                    held.Add(k);
                    up.Remove(k);
                    if (k >= KeyCode.A && k <= KeyCode.Z || k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9 || k == KeyCode.Space)
                    {
                        typed.Append((char)k);
                    }
                    else if (k == KeyCode.Return || k == KeyCode.KeypadEnter)
                    {
                        typed.Append('\n');
                    }
                    else if (k == KeyCode.Backspace)
                    {
                        typed.Append('\b');
                    }
                }
                queued.Clear();
            }
            inputString = typed.ToString();
        }

        internal static void ResetState()
        {
            lock (gate)
            {
                queued.Clear();
            }
            held.Clear();
            down.Clear();
            up.Clear();
            inputString = "";
        }
    }
}
