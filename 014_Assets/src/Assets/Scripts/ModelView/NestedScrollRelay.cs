using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Forwards scroll-wheel events from an inner <see cref="ScrollRect"/> to the nearest ancestor
/// <see cref="ScrollRect"/> when the inner list has nothing to scroll or is already at the end
/// in the scroll direction.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class NestedScrollRelay : MonoBehaviour, IScrollHandler
{
	private ScrollRect _inner;
	private ScrollRect _parent;

	/// <summary>
	/// The parent is found once; a later reparent does not update it.
	/// </summary>
	private void Awake()
	{
		_inner = GetComponent<ScrollRect>();
		// The parent ScrollRect is found by walking up the hierarchy, not serialized.
		for (var t = transform.parent; t != null && _parent == null; t = t.parent)
			_parent = t.GetComponent<ScrollRect>();
	}

	public void OnScroll(PointerEventData eventData)
	{
		// With no ancestor ScrollRect, nothing is ever relayed.
		if (_inner == null || _parent == null) return;

		// Content missing or fitting inside the viewport → nothing to scroll here.
		var noMotion = _inner.content == null || _inner.viewport == null ||
					   _inner.content.rect.height <= _inner.viewport.rect.height + 1f;

		// Forward only when the inner list is already at the end in the scroll direction.
		float innerScrollValue = _inner.verticalNormalizedPosition;
		// Tolerances absorb float drift, so a list resting near an end still counts as at the end.
		var atTop = innerScrollValue >= 0.999f;
		var atBottom = innerScrollValue <= 0.001f;
		// A zero delta counts as scrolling down.
		var scrollingUp = eventData.scrollDelta.y > 0f;
		// A list that cannot scroll always forwards, whatever the direction.
		if (noMotion || (scrollingUp && atTop) || (!scrollingUp && atBottom))
			_parent.OnScroll(eventData);
	}
}
