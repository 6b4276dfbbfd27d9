using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Fires <see cref="DoubleClicked"/> when the row is double-left-clicked, and <see cref="RightClicked"/> on a right-click.
/// </summary>
public class RowDoubleClick : MonoBehaviour, IPointerClickHandler
{
    public System.Action DoubleClicked;
    public System.Action RightClicked;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right) { RightClicked?.Invoke(); return; }
        // Right-clicks return before this check, so a right double-click raises only RightClicked.
        if (eventData.clickCount >= 2) DoubleClicked?.Invoke();
    }
}
