// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, ScrollRect, InputField): values and their events as Unity fires them, no input or drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock { public Color normalColor, highlightedColor, selectedColor; }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f) };
        public Graphic targetGraphic { get; set; }

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>
    /// In this stub onClick fires only when it is invoked directly, while Unity's Button also
    /// raises it on pointer clicks and submit.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool on;
        ToggleGroup grp;
        public bool isOn { get => on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        // In a group, a toggle turned on turns the others off, and the last one on stays on.
        void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (grp != null && grp.isActiveAndEnabled && IsActive() && (on || !grp.AnyOn()))
            {
                on = true;
                grp.NotifyToggleOn(this, notify);
            }
            if (notify) onValueChanged.Invoke(on);
        }
        public ToggleGroup group { get => grp; set => SetGroup(value, true); }
        protected virtual void OnEnable() => SetGroup(grp, false);
        protected virtual void OnDisable() => SetGroup(null, false);
        void SetGroup(ToggleGroup value, bool setMember)
        {
            grp?.toggles.Remove(this);
            if (setMember) grp = value;
            if (value == null || !IsActive()) return;
            if (!value.toggles.Contains(this)) value.toggles.Add(this);
            if (on) value.NotifyToggleOn(this, true);
        }
    }

    /// <summary>
    /// This stub has no allowSwitchOff, so a group always behaves as Unity does when that option is
    /// false.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new();
        internal bool AnyOn() => toggles.Exists(t => t.isOn);
        internal void NotifyToggleOn(Toggle toggle, bool notify)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        protected virtual void Start() => EnsureValidState();
        protected virtual void OnEnable() => EnsureValidState();
        void EnsureValidState()
        {
            if (!AnyOn() && toggles.Count != 0) toggles[0].isOn = true;
            var first = toggles.Find(t => t.isOn);
            foreach (var t in toggles.ToArray()) if (t.isOn && t != first) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float min, max = 1f, val;
        bool whole;
        public float minValue { get => min; set { min = value; Set(val, true); } }
        public float maxValue { get => max; set { max = value; Set(val, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(val, true); } }
        public virtual float value { get => whole ? Mathf.Round(val) : val; set => Set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (val == v) return;
            val = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public RectTransform viewport;
        public bool vertical = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        Vector2 pos = new Vector2(0f, 1f);
        public float verticalNormalizedPosition { get => pos.y; set { if (pos.y == value) return; pos.y = value; onValueChanged.Invoke(pos); } }
        /// <summary>
        /// In this stub, scrolling moves only the stored normalized position, by scrollDelta.y
        /// divided by the overflow height, with no scrollSensitivity and no content movement. Unity
        /// moves the content itself.
        /// </summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || !vertical || content == null) return;
            var view = viewport != null ? viewport : transform as RectTransform;
            float range = content.rect.height - (view != null ? view.rect.height : 0f);
            if (range > 0f) verticalNormalizedPosition = Mathf.Clamp01(pos.y + data.scrollDelta.y / range);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        string txt = "";
        public string text { get => txt; set { value ??= ""; if (txt == value) return; txt = value; onValueChanged.Invoke(txt); } }
    }
}
