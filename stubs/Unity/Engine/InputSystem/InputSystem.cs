// Stand-in for Unity's Input System package (UnityEngine.InputSystem): devices read the same stand-in feed as the legacy Input.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
namespace UnityEngine.InputSystem
{
    public enum TouchPhase { Began = 1, Moved, Ended, Canceled, Stationary }

    public sealed class Keyboard
    {
        static readonly Keyboard s_Current = new();
        public static Keyboard current => s_Current;
        public KeyControl enterKey { get; } = new(KeyCode.Return);
        public KeyControl numpadEnterKey { get; } = new(KeyCode.KeypadEnter);
    }

    public sealed class Touchscreen
    {
        /// <summary>
        /// Always null in this stub, unlike the Input System, where this is the current touchscreen
        /// and is null only when none is connected.
        /// </summary>
        public static Touchscreen current => null;
        public ReadOnlyArray<TouchControl> touches { get; } = new(new TouchControl[0]);
    }

    // A bound action: bindings are control paths ("<Keyboard>/space", "<Mouse>/leftButton", "<Mouse>/delta", "<Mouse>/scroll") or 2DVector composites.
    public sealed class InputAction
    {
        readonly List<(string part, string path)> m_Bindings = new();
        bool m_Enabled;
        public InputAction(string name = null, string binding = null) { if (binding != null) m_Bindings.Add((null, binding)); }
        /// <summary>
        /// The composite name is ignored in this stub; its parts are read only as Up, Down, Left or
        /// Right vector parts or else as a button, unlike the package, which supports other
        /// composite types.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new(this);
        public void Enable() => m_Enabled = true;
        public void Disable() => m_Enabled = false;
        public bool WasPressedThisFrame() => m_Enabled && Any(Input.GetKeyDown);
        public bool WasReleasedThisFrame() => m_Enabled && Any(Input.GetKeyUp);
        public bool WasCompletedThisFrame() => WasReleasedThisFrame();
        /// <summary>
        /// Parts add up without normalizing in this stub, so Up plus Right gives (1, 1), while the
        /// package's 2DVector composite normalizes that by default to about (0.71, 0.71).
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!m_Enabled) return default;
            Vector2 v = default; float f = 0;
            foreach (var (part, path) in m_Bindings)
            {
                if (path == "<Mouse>/delta") v += Input.StandInMouseDelta;
                else if (path == "<Mouse>/scroll") v += new Vector2(0, Input.GetAxis("Mouse ScrollWheel"));
                else if (Key(path) is var k && k != KeyCode.None && Input.GetKey(k))
                    switch (part) { case "Up": v.y += 1; break; case "Down": v.y -= 1; break; case "Left": v.x -= 1; break; case "Right": v.x += 1; break; default: f = 1; break; }
            }
            return typeof(TValue) == typeof(Vector2) ? (TValue)(object)v : typeof(TValue) == typeof(float) ? (TValue)(object)f : default;
        }
        bool Any(System.Func<KeyCode, bool> test) { foreach (var (_, p) in m_Bindings) { var k = Key(p); if (k != KeyCode.None && test(k)) return true; } return false; }
        static KeyCode Key(string path)
        {
            var n = path[(path.IndexOf('/') + 1)..];
            return n switch
            {
                "leftButton" => KeyCode.Mouse0, "rightButton" => KeyCode.Mouse1, "middleButton" => KeyCode.Mouse2, "enter" => KeyCode.Return, "numpadEnter" => KeyCode.KeypadEnter,
                "upArrow" => KeyCode.UpArrow, "downArrow" => KeyCode.DownArrow, "leftArrow" => KeyCode.LeftArrow, "rightArrow" => KeyCode.RightArrow,
                _ => System.Enum.TryParse<KeyCode>(n, true, out var k) ? k : KeyCode.None
            };
        }
        public readonly struct CompositeSyntax
        {
            readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }
            public CompositeSyntax With(string part, string binding) { m_Action.m_Bindings.Add((part, binding)); return this; }
        }
    }

    public readonly struct ReadOnlyArray<T> : IEnumerable<T>
    {
        readonly T[] m_Array;
        public ReadOnlyArray(T[] array) { m_Array = array; }
        public int Count => m_Array.Length;
        public T this[int index] => m_Array[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_Array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_Array.GetEnumerator();
    }
}
namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public TValue value { get; set; }
        public TValue ReadValue() => value;
    }
    public class ButtonControl : InputControl<float>
    {
        internal KeyCode m_Key;
        public bool isPressed => m_Key != KeyCode.None ? Input.GetKey(m_Key) : value > 0.5f;
        public bool wasPressedThisFrame => m_Key != KeyCode.None && Input.GetKeyDown(m_Key);
    }
    public sealed class KeyControl : ButtonControl { public KeyControl(KeyCode key) { m_Key = key; } }
    public sealed class IntegerControl : InputControl<int> { }
    public sealed class Vector2Control : InputControl<Vector2> { }
    public sealed class TouchPhaseControl : InputControl<TouchPhase> { }
    public sealed class TouchControl
    {
        public TouchPhaseControl phase { get; } = new();
        public IntegerControl touchId { get; } = new();
        public Vector2Control position { get; } = new();
        public ButtonControl press { get; } = new();
    }
}
namespace UnityEngine.InputSystem.EnhancedTouch
{
    public readonly struct Touch { }
}
namespace UnityEngine.InputSystem.XR { internal static class Namespace { } }
