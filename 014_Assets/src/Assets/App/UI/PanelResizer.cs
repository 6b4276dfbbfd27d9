using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag handle that resizes its panel horizontally by setting the rect's static width (via
/// <see cref="RectTransform.SetSizeWithCurrentAnchors"/>). The panel's anchors/pivot decide which
/// way the handle grows the panel (handle on a panel's right edge grows for left-anchored panels).
/// Place an instance over the divider between two panels.
/// </summary>
public class PanelResizer : MonoBehaviour, IDragHandler
{
	public enum Edge
	{
		/// <summary>The panel lives on the left of the split: its right edge is the divider, so the width is derived from the pointer's X (relative to the parent's left edge).</summary>
		LeftPanelRightEdge,
		/// <summary>The panel lives on the right of the split: derived from the pointer's X relative to the parent's right edge.</summary>
		RightPanelLeftEdge,
	}

	[SerializeField]
	private RectTransform _panel;

	[SerializeField]
	private Edge _edge;

	[SerializeField]
	[Range(0.05f, 0.9f)]
	private float _minFrac = 0.15f;

	[SerializeField]
	[Range(0.05f, 0.9f)]
	private float _maxFrac = 0.5f;

	public void OnDrag(PointerEventData e)
	{
		if (_panel == null) return;
		RectTransform parentRect = _panel.parent as RectTransform;
		if (parentRect == null) return;
		// No resize when the pointer can't be mapped into the parent's rect plane.
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, e.position, e.pressEventCamera, out Vector2 local))
			return;
		float width = parentRect.rect.width;
		// The local point is relative to the parent's pivot; adding half the width gives the
		// left-edge distance for a centred pivot. Example: width 1000, local.x -200 gives 300,
		// inside the 150–500 default range.
		float px = _edge == Edge.LeftPanelRightEdge
			? local.x + width * 0.5f                  // distance from parent's left edge
			: width * 0.5f - local.x;                 // distance from parent's right edge
		// Min/Max so swapped fractions still produce a valid clamp range.
		float min = Mathf.Min(_minFrac, _maxFrac) * width;
		float max = Mathf.Max(_minFrac, _maxFrac) * width;
		px = Mathf.Clamp(px, min, max);
		_panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, px);
	}
}
