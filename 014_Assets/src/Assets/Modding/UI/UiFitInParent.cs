using UnityEngine;

// Uniformly scales the rect so it fits inside its parent with a margin — a dialog background that keeps
// images 16:9, grows with the canvas regardless of viewport aspect, and scales down when the viewport gets
// smaller. Scales uniformly by width/height so a 16:9 background stays proper.
[ExecuteAlways]
public class UiFitInParent : MonoBehaviour
{
    [SerializeField]
    float _margin = 24f;

    RectTransform _rt;

    void OnEnable()
    {
        _rt = transform as RectTransform;
        Apply();
    }

    void OnRectTransformDimensionsChange() => Apply();

    void LateUpdate() => Apply();

    void Apply()
    {
        if (_rt == null) return;
        var parent = _rt.parent as RectTransform;
        if (parent == null) return;

        var rect = _rt.rect;
        // A zero-sized rect would divide by zero below.
        if (rect.width <= 0f || rect.height <= 0f) return;

        var fit = (parent.rect.width - _margin) / rect.width;
        var fitH = (parent.rect.height - _margin) / rect.height;
        // Capped at 1, so the rect only ever shrinks. For example, a parent 1000 wide with a
        // margin of 24 and a rect 1280 wide gives 976 / 1280 = 0.7625.
        var s = Mathf.Min(1f, Mathf.Min(fit, fitH));
        if (s <= 0f) return;

        // The tolerance keeps LateUpdate from rewriting localScale every frame once it has
        // settled.
        if (Mathf.Abs(_rt.localScale.x - s) > 0.001f)
            _rt.localScale = new Vector3(s, s, 1f);
    }
}
