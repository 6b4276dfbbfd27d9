using UnityEngine;

// Places the screen-space label above its owner's top and keeps it there at any camera distance and orbit
// angle by projecting a world anchor to screen each frame.
public class UseLabelBillboard : MonoBehaviour
{
    public UseLabel Owner;

    const float ScreenGap = 12f;                    // screen pixels the panel's bottom edge sits above the object's top anchor

    RectTransform _rt;
    CanvasGroup _group;

    Transform _ownerTf;
    Matrix4x4 _lastOwner;
    bool _placed;
    Vector3 _anchor;              // world-space anchor — top centre of the owner's bounds

    void Awake()
    {
        _rt = (RectTransform)transform;
        // An existing CanvasGroup is reused rather than a second one being added.
        _group = gameObject.GetComponent<CanvasGroup>();

        if (_group == null) _group = gameObject.AddComponent<CanvasGroup>();
    }

    void LateUpdate()
    {
        // Unity's null check also catches a destroyed owner, so the label removes itself with it.
        if (Owner == null) { Destroy(gameObject); return; }
        if (_ownerTf == null) _ownerTf = Owner.transform;

        // The anchor is recomputed only after an owner-side transform change — an unchanged owner keeps its
        // anchor and simply tracks the camera's screen positions.
        if (!_placed || _ownerTf.localToWorldMatrix != _lastOwner)
        {
            _lastOwner = _ownerTf.localToWorldMatrix;
            _placed = true;

            // Anchor on the top face centre of the owner's bounds.
            if (ArrangeTools.TryGetBounds(Owner.gameObject, out var b))
                _anchor = new Vector3(b.center.x, b.max.y, b.center.z);
        }

        var camera = Camera.main;

        if (camera == null) return;

        var screen = camera.WorldToScreenPoint(_anchor);

        // Behind the camera the label is hidden through alpha, not SetActive, so
        // UseLabel.SetVisible keeps sole control of the active state.
        if (screen.z <= 0f)
        {
            _group.alpha = 0f;
            return;
        }

        _group.alpha = 1f;

        // ScreenSpace-Overlay anchoredPosition is in the canvas's scaled reference space, so the screen
        // position is mapped through its scaleFactor.
        var canvas = _rt.parent != null ? _rt.parent.GetComponent<Canvas>() : null;
        // Example: with scaleFactor 2, screen x 800 maps to anchored x 400.
        var scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;

        // ScreenGap is added after the division, so it is in canvas units.
        _rt.anchoredPosition = new Vector2(screen.x / scale, screen.y / scale + ScreenGap);
    }
}
