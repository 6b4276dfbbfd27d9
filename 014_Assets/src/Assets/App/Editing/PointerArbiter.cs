/*
 * Picks the pointer action: none over UI, a gizmo drag when something is selected and the gizmo
 * takes the ray, otherwise select.
 */
using UnityEngine;

public static class PointerArbiter
{
	public static PointerAction Resolve(bool pointerOverUi, TransformGizmo gizmo, bool hasSelection, Ray ray)
	{
		if (pointerOverUi) return PointerAction.None;
		if (gizmo != null && hasSelection && gizmo.TryBeginDrag(ray))
			return PointerAction.BeginGizmoDrag;
		return PointerAction.Select;
	}
}
