using UnityEngine;

/// <summary>
/// Pans the model while one of its four arrows is held (<see cref="CompactPanArrow"/>).
/// Holding two opposite arrows cancel out, which reads as "stop".
/// </summary>
public class CompactPanPad : MonoBehaviour
{
    [SerializeField] private ModelCameraController _cameraController;
    [SerializeField] private CompactPanArrow _up;
    [SerializeField] private CompactPanArrow _down;
    [SerializeField] private CompactPanArrow _left;
    [SerializeField] private CompactPanArrow _right;

    [Tooltip("Panning speed in canvas pixels per second while an arrow is held.")]
    [SerializeField, Min(1f)] private float _pixelsPerSecond = 420f;

    private void OnEnable()
    {
        // Without an inspector reference, the service is looked up on each enable. If none is
        // found, Update does nothing.
        if (_cameraController == null) _cameraController = EditorServices.Get<ModelCameraController>();
    }

    private void Update()
    {
        if (_cameraController == null) return;

        Vector2 held = Vector2.zero;
        if (_up != null && _up.Held) held += Vector2.up;
        if (_down != null && _down.Held) held += Vector2.down;
        if (_left != null && _left.Held) held += Vector2.left;
        if (_right != null && _right.Held) held += Vector2.right;
        // Opposite arrows sum to zero and stop here, which also keeps normalized away from a zero
        // vector. Normalizing makes a diagonal move as fast as one arrow. Unscaled time keeps
        // panning with timeScale at 0. At 420 px/s and 60 fps, that is about 7 px per frame.
        if (held.sqrMagnitude < 0.0001f) return;

        // Pan by the opposite of the held direction, scaled to pixels per second.
        _cameraController.PanByScreenDelta(-held.normalized * (_pixelsPerSecond * Time.unscaledDeltaTime));
    }
}
