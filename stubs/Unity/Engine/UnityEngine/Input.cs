// Stand-in for Unity's legacy Input and KeyCode, fed by the host through the StandIn* calls.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, RightMeta = 309, LeftCommand = 310, LeftMeta = 310,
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
        static readonly HashSet<KeyCode> s_Held = new(), s_Down = new(), s_Up = new(), s_QueuedDown = new(), s_QueuedUp = new(), s_ReleaseNext = new();
        static readonly List<Touch> s_Touches = new();
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName)
        {
            return axisName switch
            {
                "Horizontal" => (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0),
                "Vertical" => (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0),
                "Mouse ScrollWheel" => s_ScrollNow.y,
                "Mouse X" => StandInMouseDelta.x,
                "Mouse Y" => StandInMouseDelta.y,
                _ => 0f
            };
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        public static void StandInKeyDown(KeyCode key) => s_QueuedDown.Add(key);
        public static void StandInKeyUp(KeyCode key) => s_QueuedUp.Add(key);
        public static void StandInPressKey(KeyCode key) { s_QueuedDown.Add(key); s_ReleaseNext.Add(key); }
        public static void StandInMouse(Vector2 position) => s_Mouse = position;
        public static Vector2 StandInMouseDelta { get; private set; }
        public static void StandInScroll(Vector2 delta) => s_Scroll += delta;
        public static void StandInTouches(params Touch[] touches) { s_Touches.Clear(); s_Touches.AddRange(touches); }

        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            foreach (var k in s_ReleaseNext) if (!s_QueuedDown.Contains(k) && s_Held.Remove(k)) s_Up.Add(k);
            s_ReleaseNext.RemoveWhere(k => !s_QueuedDown.Contains(k) && !s_Held.Contains(k));
            foreach (var k in s_QueuedUp) if (s_Held.Remove(k)) s_Up.Add(k);
            foreach (var k in s_QueuedDown) if (s_Held.Add(k)) s_Down.Add(k);
            s_QueuedDown.Clear(); s_QueuedUp.Clear();
            s_ScrollNow = s_Scroll; s_Scroll = default;
            StandInMouseDelta = (Vector2)s_Mouse - (Vector2)mousePosition; mousePosition = s_Mouse;
        }
        static Vector2 s_Scroll, s_ScrollNow; static Vector3 s_Mouse;
    }
}
