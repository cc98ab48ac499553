// Stands in for the Unity engine (UnityEngine.Input, fed by EngineHost.Fingers and EngineHost.PressKey).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    /// <summary>The first finger is the mouse (button 0); state is taken at the start of each frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static bool s_Touch, s_PrevTouch;
        static int s_Count;
        static Vector3 s_Mouse;

        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => s_Count;
        public static Vector3 mousePosition => s_Mouse;

        /// <summary>
        /// Only button 0 can report a press in this stub, because it is fed only by the first
        /// finger; in Unity, buttons 1 and 2 report the right and middle mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_Touch;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Touch && !s_PrevTouch;
        public static bool GetMouseButtonUp(int button) => button == 0 && !s_Touch && s_PrevTouch;
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        internal static void NewFrame()
        {
            var f = EngineHost.Fingers;
            s_PrevTouch = s_Touch;
            s_Count = multiTouchEnabled ? f.Count : System.Math.Min(f.Count, 1);
            s_Touch = f.Count > 0;
            if (s_Touch) s_Mouse = f[0];
            s_Down = new HashSet<KeyCode>(s_Pending);
            s_Pending.Clear();
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Down.Clear();
            s_Touch = s_PrevTouch = false;
            s_Count = 0;
            s_Mouse = Vector3.zero;
            multiTouchEnabled = true;
        }
    }
}
