using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A hold-to-pan arrow for the compact window. While it is pressed, <see cref="CompactPanPad"/>
/// pans the model. Release, leaving the arrow, or hiding it clears the hold.
/// </summary>
public class CompactPanArrow : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>True while this arrow is pressed.</summary>
    public bool Held { get; private set; }

    public void OnPointerDown(PointerEventData eventData) => Held = true;
    public void OnPointerUp(PointerEventData eventData) => Held = false;
    /// <summary>
    /// Sliding off the arrow drops the hold. Sliding back on does not resume it until a new press.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) => Held = false;

    /// <summary>A hidden arrow may never receive its pointer-up, so disabling releases it.</summary>
    private void OnDisable() => Held = false;
}
