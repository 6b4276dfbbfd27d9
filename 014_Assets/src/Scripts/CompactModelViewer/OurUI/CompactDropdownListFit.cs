using UnityEngine;

// The model picker's option list: grows the list's rect until it covers the rows that reach below
// the viewport, so a row does not stick off the bottom edge, and caps the height; past the cap it scrolls.
public class CompactDropdownListFit : MonoBehaviour
{
    [SerializeField] RectTransform _viewport;
    [SerializeField] RectTransform _content;
    [SerializeField] float _maxHeight = 460f;
    [SerializeField] float _margin = 4f;                // extra room below the lowest row

    readonly Vector3[] _corners = new Vector3[4];

    const int FitFrames = 3;
    int _frames;

    /// <summary>
    /// Reset on every enable, so each reopening of the list is fitted again.
    /// </summary>
    void OnEnable() => _frames = 0;

    void LateUpdate()
    {
        // Runs a few frames, not one: the content and its items are still being laid out when this
        // object first appears, so a single early pass measures rows that are not in their final place.
        if (_frames >= FitFrames || _viewport == null || _content == null) return;
        _frames++;

        // The lowest point among the active rows, in the viewport's space. Measured at the corners
        // so a rotated row is measured where it is drawn.
        float lowest = float.MaxValue;
        foreach (Transform child in _content)
        {
            if (!child.gameObject.activeSelf) continue;
            RectTransform rt = (RectTransform)child;
            rt.GetWorldCorners(_corners);
            for (int i = 0; i < 4; i++)
                lowest = Mathf.Min(lowest, _viewport.InverseTransformPoint(_corners[i]).y);
        }
        // No active rows means nothing was measured; the size is left alone.
        if (lowest == float.MaxValue) return;

        // Example: viewport bottom at -200, lowest row corner at -230, margin 4. The deficit is
        // 34, so the list grows by 34, capped at _maxHeight.
        float deficit = _viewport.rect.yMin - lowest + _margin;
        // The half-unit tolerance keeps rounding from growing the rect on each fitting frame.
        if (deficit <= 0.5f) return;

        var rect = (RectTransform)transform;
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Min(rect.rect.height + deficit, _maxHeight));
    }
}
