/*
 * Pointer-driven 2D picker: a press or drag inside the pad maps the horizontal position to yaw and
 * the vertical position to a vertical angle, both linear between serialized limits. SetValue
 * clamps both angles, moves the handle to match, rewrites the readout and raises ValueChanged
 * unless SetValueWithoutNotify is running.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// 2D direction picker for the selected light: drag inside the pad → vertical = pitch,
// horizontal = yaw. Same contract as SliderWheel (float / SetValueWithoutNotify), but the
// pad publishes BOTH axes through a dedicated event (no shared OnValueChanged to collide).
public class LightDirectionPad : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    [SerializeField] private RectTransform _padRect;
    [SerializeField] private RectTransform _handle;
    [SerializeField] private TextMeshProUGUI _valueText;

    [SerializeField] private float _minYaw = -180f;
    [SerializeField] private float _maxYaw = 180f;
    [SerializeField] private float _minVertical = -90f;
    [SerializeField] private float _maxVertical = 90f;

    private float _yaw;
    private float _vertical;
    /// <summary>
    /// True only during SetValueWithoutNotify, so values pushed from the model raise no
    /// ValueChanged.
    /// </summary>
    private bool _suppressNotify;

    public event Action<float, float> ValueChanged;

    private void Reset()
    {
        // Reset runs when the component is added or reset in the Unity editor, and points the pad
        // at this object's own rect.
        _padRect = transform as RectTransform;
    }

    // Model binding: no event, no undo record.
    public void SetValueWithoutNotify(float yaw, float vertical)
    {
        _suppressNotify = true;
        SetValue(yaw, vertical);
        _suppressNotify = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Pick(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Pick(eventData);
    }

    private void Pick(PointerEventData eventData)
    {
        if (_padRect == null)
        {
            _padRect = transform as RectTransform;
        }
        if (_padRect == null)
        {
            return;
        }
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_padRect, eventData.position, eventData.pressEventCamera, out Vector2 local);
        Rect rect = _padRect.rect;
        // Normalises the pointer to 0..1 across the rect; the Max guards against a zero-size rect.
        // Example: rect xMin -100, width 200 and local.x 50 give nx 0.75, so yaw is Lerp(-180,
        // 180, 0.75) = 90 with the default limits.
        float nx = Mathf.Clamp01((local.x - rect.xMin) / Mathf.Max(0.0001f, rect.width));
        float ny = Mathf.Clamp01((local.y - rect.yMin) / Mathf.Max(0.0001f, rect.height));
        float yaw = Mathf.Lerp(_minYaw, _maxYaw, nx);
        float vertical = Mathf.Lerp(_minVertical, _maxVertical, ny);
        SetValue(yaw, vertical);
    }

    private void SetValue(float yaw, float vertical)
    {
        _yaw = Mathf.Clamp(yaw, _minYaw, _maxYaw);
        _vertical = Mathf.Clamp(vertical, _minVertical, _maxVertical);
        UpdateHandle();
        UpdateText();
        if (!_suppressNotify)
        {
            ValueChanged?.Invoke(_yaw, _vertical);
        }
    }

    private void UpdateHandle()
    {
        if (_padRect == null || _handle == null)
        {
            return;
        }
        Rect rect = _padRect.rect;
        float nx = Mathf.InverseLerp(_minYaw, _maxYaw, _yaw);
        float ny = Mathf.InverseLerp(_minVertical, _maxVertical, _vertical);
        // Inverse of Pick: the clamped angles are mapped back to a point in the pad rect's local
        // space.
        _handle.anchoredPosition = new Vector2(Mathf.Lerp(rect.xMin, rect.xMax, nx), Mathf.Lerp(rect.yMin, rect.yMax, ny));
    }

    private void UpdateText()
    {
        if (_valueText != null)
        {
            // Y shows the vertical angle and X the yaw, both rounded to whole numbers.
            _valueText.text = string.Format("Y: {0:0}\nX: {1:0}", _vertical, _yaw);
        }
    }
}
