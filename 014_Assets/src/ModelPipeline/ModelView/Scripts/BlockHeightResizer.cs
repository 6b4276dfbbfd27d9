using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drag to resize a block. Attach to a small handle Image and assign the block's
/// LayoutElement as _target. Drag down to grow, up to shrink; the height is
/// written to the LayoutElement's preferredHeight and clamped to [_min, _max].
/// </summary>
public class BlockHeightResizer : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    [SerializeField] private LayoutElement _target;
    [SerializeField] private float _min = 100f;
    [SerializeField] private float _max = 800f;

    private float _startHeight;
    private Vector2 _startPointer;
    private Canvas _canvas;

    private void Awake()
    {
        _canvas = GetComponentInParent<Canvas>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_target == null) return;
        // An unset preferredHeight is not positive, so the first drag starts from the current rect
        // height instead.
        _startHeight = _target.preferredHeight > 0f ? _target.preferredHeight : ((RectTransform)_target.transform).rect.height;
        _startPointer = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_target == null) return;
        var scale = _canvas != null ? _canvas.scaleFactor : 1f;
        // Screen y grows upward, so dragging down gives a positive delta. Dividing by scaleFactor
        // converts pixels to canvas units: 40 px at scale 2 adds 20.
        var deltaScreen = (_startPointer.y - eventData.position.y) / Mathf.Max(0.0001f, scale);
        // Measured from the drag start, not added step by step, so overshooting the clamp and
        // coming back loses nothing.
        _target.preferredHeight = Mathf.Clamp(_startHeight + deltaScreen, _min, _max);
    }
}
