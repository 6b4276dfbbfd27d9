// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Toggle, Slider, ScrollRect, InputField): values and their events as Unity fires them, no input or drawing.
using System;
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
        public bool isOn { get => on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (notify) onValueChanged.Invoke(on);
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
