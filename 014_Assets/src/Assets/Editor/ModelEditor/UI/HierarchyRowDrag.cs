/*
 * Relays drag events on a hierarchy row to its SceneHierarchyPanel: begin and drop pass the row's
 * SceneObject, while move and end pass the pointer event. With no Panel set, each event is
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Drag handle of one hierarchy row: forwards drag begin/move/drop/end to the panel.</summary>
public class HierarchyRowDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    public SceneObject Object;
    public SceneHierarchyPanel Panel;

    public void OnBeginDrag(PointerEventData e) { if (Panel != null) Panel.BeginRowDrag(Object); }
    public void OnDrag(PointerEventData e) { if (Panel != null) Panel.UpdateRowDrag(e); }
    public void OnDrop(PointerEventData e) { if (Panel != null) Panel.DropOnRow(Object); }
    public void OnEndDrag(PointerEventData e) { if (Panel != null) Panel.EndRowDrag(e); }
}
