// Stand-in for Unity's legacy Input and KeyCode, fed by the host through the StandIn* calls.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, D = 100, E, F, G, H, Q = 113, R, S, T, V = 118, W, Y = 121, Z, Delete = 127,
        Keypad1 = 257, Keypad3 = 259, Keypad5 = 261, Keypad7 = 263, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, End = 279, PageUp, PageDown,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightCommand = 309, RightMeta = 309, LeftCommand = 310, LeftMeta = 310,
        Mouse0 = 323, Mouse1, Mouse2
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new(), s_Down = new(), s_Up = new(), s_QueuedDown = new(), s_ReleaseNext = new(), s_Hold = new();
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// This stub always reports zero touches, so touch handling is never entered; Unity reports
        /// the touches currently on the screen.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// The movement axes jump straight to -1, 0 or 1 from the held keys. Unity's GetAxis ramps
        /// toward the target over time, but here there is no ramp, and GetAxisRaw returns the same
        /// value.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axisName switch
            {
                "Horizontal" => (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0),
                "Vertical" => (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0),
                "Mouse X" => StandInMouseDelta.x,
                "Mouse Y" => StandInMouseDelta.y,
                _ => 0f
            };
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        public static void StandInPressKey(KeyCode key) { s_QueuedDown.Add(key); s_ReleaseNext.Add(key); }
        // The pointer moves; the given keys (mouse buttons) are held from the next frame until a later move without them.
        public static void StandInMouse(Vector2 position, params KeyCode[] held) { s_Mouse = position; s_Hold.Clear(); s_Hold.UnionWith(held); }
        public static Vector2 StandInMouseDelta { get; private set; }

        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            s_QueuedDown.UnionWith(s_Hold); s_ReleaseNext.UnionWith(s_Hold);
            foreach (var k in s_ReleaseNext) if (!s_QueuedDown.Contains(k) && s_Held.Remove(k)) s_Up.Add(k);
            s_ReleaseNext.RemoveWhere(k => !s_QueuedDown.Contains(k) && !s_Held.Contains(k));
            foreach (var k in s_QueuedDown) if (s_Held.Add(k)) s_Down.Add(k);
            s_QueuedDown.Clear();
            StandInMouseDelta = (Vector2)s_Mouse - (Vector2)mousePosition; mousePosition = s_Mouse;
        }
        static Vector3 s_Mouse;
    }
}
