/*
 * Draws a camera-relative axis gizmo and sends clicks to the view-preset controller. Each frame,
 * Update moves the widget left of the dock panel while that panel is visible. It then projects the
 * six world axes into the main camera's local space to place and shade the dots, stretches each
 * line between its axis pair, and highlights the projection button that matches the camera.
 * OnEnable wires the dot and projection buttons, and OnDisable unwires them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Orientation ball: six axis dots (+X / -X / +Y / -Y / +Z / -Z) projected from the main camera's
/// view, three connecting lines, and a perspective/orthographic toggle pair. Clicking a dot snaps
/// the view to look along that axis. While the dock panel is visible the widget shifts left of it.
/// </summary>
public class OrientationBallWidget : MonoBehaviour
{
    [SerializeField] private ViewPresetController _presets;
    [TooltipAttribute("+X, -X, +Y, -Y, +Z, -Z")]
    [SerializeField] private RectTransform[] _dots = new RectTransform[6];
    [SerializeField] private RectTransform[] _lines = new RectTransform[3];
    [SerializeField] private Button _perspButton;
    [SerializeField] private Button _orthoButton;
    [SerializeField] private Image _perspBg;
    [SerializeField] private Image _orthoBg;
    [SerializeField] private TMPro.TMP_Text _perspLabel;
    [SerializeField] private TMPro.TMP_Text _orthoLabel;
    [SerializeField] private float _radius = 48f;
    [SerializeField] private float _edgeMargin = 40f;
    [Tooltip("The inspector panel: while it is visible the whole assembly shifts left of it (mock behaviour, same as the old NavCube dock).")]
    [SerializeField] private RectTransform _dockAvoid;

    /// <summary>
    /// The order matches the _dots tooltip and keeps each axis beside its opposite, so line l joins
    /// dots 2l and 2l+1, and Snap can index this array by dot.
    /// </summary>
    private static readonly Vector3[] Axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

    private void OnEnable()
    {
        if (_presets == null) _presets = EditorServices.Get<ViewPresetController>();

        for (var i = 0; i < _dots.Length; i++)
        {
            // A for loop shares one i across all iterations. Without this copy, every lambda would
            // see the final value (6) and index past Axes.
            int captured = i;
            var b = _dots[i] != null ? _dots[i].GetComponent<Button>() : null;
            if (b == null) continue;
            b.onClick.AddListener(() => Snap(captured));
        }
        if (_perspButton != null) _perspButton.onClick.AddListener(OnPersp);
        if (_orthoButton != null) _orthoButton.onClick.AddListener(OnOrtho);
    }

    private void OnDisable()
    {
        for (var i = 0; i < _dots.Length; i++)
        {
            var b = _dots[i] != null ? _dots[i].GetComponent<Button>() : null;
            // The index lambdas were never stored, so they are cleared all at once rather than
            // removed one by one.
            if (b != null) b.onClick.RemoveAllListeners();
        }
        if (_perspButton != null) _perspButton.onClick.RemoveListener(OnPersp);
        if (_orthoButton != null) _orthoButton.onClick.RemoveListener(OnOrtho);
    }

    // Dock panel visibility: active in hierarchy and not collapsed via its CanvasGroup.
    private bool _dockGroupChecked;
    private CanvasGroup _dockGroup;

    private void Update()
    {
        // Panel collapse is signalled by the CanvasGroup alpha dropping to 0.
        if (_dockAvoid != null)
        {
            if (!_dockGroupChecked)
            {
                _dockGroup = _dockAvoid.GetComponent<CanvasGroup>();
                _dockGroupChecked = true;
            }
            var panel = _dockAvoid.gameObject.activeInHierarchy
                        && (_dockGroup == null || _dockGroup.alpha > 0.5f);
            var rt = (RectTransform)transform;
            // With _edgeMargin 40 and a visible panel 300 wide, x becomes -340. A hidden or
            // collapsed panel gives -40.
            var target = panel ? -(_edgeMargin + _dockAvoid.sizeDelta.x) : -_edgeMargin;
            if (!Mathf.Approximately(rt.anchoredPosition.x, target))
                rt.anchoredPosition = new Vector2(target, rt.anchoredPosition.y);
        }

        var cam = Camera.main;
        if (cam == null) return;

        for (var i = 0; i < _dots.Length && i < Axes.Length; i++)
        {
            var dotRT = _dots[i];
            if (dotRT == null) continue;

            // Local-space offset: camera-relative so the ball rotates with the view
            var localDir = cam.transform.InverseTransformDirection(Axes[i]);
            // Camera-space x/y becomes the dot offset. With an unrotated camera, +X lands at (48,
            // 0), and +Z lands at (0, 0) with z = 1.
            dotRT.anchoredPosition = new Vector2(localDir.x, localDir.y) * _radius;

            // Depth: brighter toward viewer, dimmer behind
            var isFront = localDir.z > 0.1f;
            // Dots whose axis points along the camera's forward (camera-space z above 0.1) get
            // alpha 0.45 and 0.8 scale. All other dots get full alpha and scale.
            var img = dotRT.GetComponent<Image>();
            if (img != null)
            {
                var c = img.color;
                c.a = isFront ? 0.45f : 1f;
                img.color = c;
            }
            dotRT.localScale = Vector3.one * (isFront ? 0.8f : 1f);
        }

        // Three lines: axis pairs +X/-X, +Y/-Y, +Z/-Z connect through the center
        for (var l = 0; l < _lines.Length; l++)
        {
            var lineRT = _lines[l];
            if (lineRT == null) continue;
            var d0 = _dots[l * 2];
            var d1 = _dots[l * 2 + 1];
            if (d0 == null || d1 == null) continue;

            var p0 = d0.anchoredPosition;
            var p1 = d1.anchoredPosition;
            lineRT.anchoredPosition = (p0 + p1) * 0.5f;
            // Opposite dots mirror about the center, so the midpoint is the origin. The rect spans
            // the full distance between them, is 2 units high, and is rotated to the pair's angle.
            var d = p0 - p1;
            lineRT.sizeDelta = new Vector2(d.magnitude, 2f);
            lineRT.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        }

        // The button matching the camera's current projection gets the active background and a
        // white label.
        var isOrtho = cam.orthographic;
        if (_perspBg != null) _perspBg.color = isOrtho ? EditorUiPalette.ButtonBg : EditorUiPalette.SegmentActiveBg;
        if (_orthoBg != null) _orthoBg.color = isOrtho ? EditorUiPalette.SegmentActiveBg : EditorUiPalette.ButtonBg;
        if (_perspLabel != null) _perspLabel.color = isOrtho ? EditorUiPalette.TextSecondary : Color.white;
        if (_orthoLabel != null) _orthoLabel.color = isOrtho ? Color.white : EditorUiPalette.TextSecondary;
    }

    private void Snap(int i)
    {
        // The controller is looked up again here if OnEnable found none. If it is still missing,
        // the click does nothing.
        if (_presets == null) _presets = EditorServices.Get<ViewPresetController>();
        if (_presets != null)
            _presets.SnapLook(-Axes[i]); // viewDir = look direction
    }

    private void OnPersp()
    {
        var mainCam = Camera.main;
        // The toggle is called only from orthographic, so clicking Perspective while already in
        // perspective leaves the camera unchanged.
        if (mainCam != null && mainCam.orthographic && _presets != null)
            _presets.OnOrthoToggle();
    }

    private void OnOrtho()
    {
        var mainCam = Camera.main;
        if (mainCam != null && !mainCam.orthographic && _presets != null)
            _presets.OnOrthoToggle();
    }
}
