/*
 * Provides camera view presets for the editor: the front, side and top buttons, or numpad 1, 3 and
 * 7, frame every visible document object from a fixed direction, and numpad 5 or the ortho button
 * switches the projection. SetView joins the bounds of every visible object and passes them with
 * the direction to ModelCameraController.FrameBoundsFromDirection, then reports the view in the
 * status bar. Button listeners are added in OnEnable and removed in OnDisable, so re-enabling does
 * not add duplicate listeners. SnapLook lets other code frame the scene along any direction.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Edit-time camera view presets: Front / Side / Top (frame the whole scene
/// from the preset direction) plus a projection toggle. Numpad 1/3/7/5
/// keyboard shortcuts mirror the buttons and are gated on EditorCaps.ViewNav
/// + not typing.
/// </summary>
public class ViewPresetController : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private ModelCameraController _camController;
    [SerializeField] private Button _frontButton;
    [SerializeField] private Button _topButton;
    [SerializeField] private Button _sideButton;
    [SerializeField] private Button _orthoButton;
    [SerializeField] private TMP_Text _orthoLabel;

    /// <summary>
    /// On each toggle this is read again from the camera controller, so it follows the camera's
    /// real projection rather than only this script's own clicks.
    /// </summary>
    private bool _ortho;

    private void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_camController == null) _camController = EditorServices.Get<ModelCameraController>();
        if (_frontButton != null) _frontButton.onClick.AddListener(OnFront);
        if (_topButton != null) _topButton.onClick.AddListener(OnTop);
        if (_sideButton != null) _sideButton.onClick.AddListener(OnSide);
        if (_orthoButton != null) _orthoButton.onClick.AddListener(OnOrthoToggle);
        SetOrthoLabel();
    }

    private void OnDisable()
    {
        if (_frontButton != null) _frontButton.onClick.RemoveListener(OnFront);
        if (_topButton != null) _topButton.onClick.RemoveListener(OnTop);
        if (_sideButton != null) _sideButton.onClick.RemoveListener(OnSide);
        if (_orthoButton != null) _orthoButton.onClick.RemoveListener(OnOrthoToggle);
    }

    private void Update()
    {
        // Preset keys are ignored while typing and need EditorCaps.ViewNav.
        if (PointerRouter.TypingInField()) return;
        if (!EditorMode.Has(EditorCaps.ViewNav)) return;

        // The else-if chain runs at most one preset per frame, even if several keys go down
        // together.
        if (Input.GetKeyDown(KeyCode.Keypad1)) OnFront();
        else if (Input.GetKeyDown(KeyCode.Keypad3)) OnSide();
        else if (Input.GetKeyDown(KeyCode.Keypad7)) OnTop();
        else if (Input.GetKeyDown(KeyCode.Keypad5)) OnOrthoToggle();
    }

    public void OnFront()
    {
        SetView(Vector3.forward, Vector3.up, ModelViewLocalization.Get("model_editor.camera.view_front", "Front"));
    }

    public void OnSide()
    {
        SetView(Vector3.left, Vector3.up, ModelViewLocalization.Get("model_editor.camera.view_side", "Side"));
    }

    public void OnTop()
    {
        SetView(Vector3.down, Vector3.forward, ModelViewLocalization.Get("model_editor.camera.view_top", "Top"));
    }

    public void OnOrthoToggle()
    {
        if (_camController == null) return;
        _ortho = !_camController.IsOrthographic();
        _camController.SetOrthographic(_ortho);
        SetOrthoLabel();
        if (_editor != null)
            _editor.SetStatusMessage(
                _ortho ? ModelViewLocalization.Get("model_editor.camera.projection_ortho", "Orthographic view.") : ModelViewLocalization.Get("model_editor.camera.projection_persp", "Perspective view."));
    }

    /// <summary>Frame the scene looking along lookDir. Up falls back to
    /// forward when looking near-vertically.</summary>
    public void SnapLook(Vector3 lookDir)
    {
        // A zero-length direction is rejected before Normalize, so there is never an undefined
        // view direction.
        if (lookDir.sqrMagnitude < 1e-6f) return;
        lookDir.Normalize();
        Vector3 up = Mathf.Abs(lookDir.y) > 0.99f ? Vector3.forward : Vector3.up;
        SetView(lookDir, up, ModelViewLocalization.Get("model_editor.camera.view_generic", "View"));
    }

    private void SetView(Vector3 viewDir, Vector3 up, string label)
    {
        // Nothing happens when either service is missing; SceneBounds needs the editor's document.
        if (_camController == null || _editor == null) return;
        var bounds = SceneBounds();
        _camController.FrameBoundsFromDirection(bounds, viewDir.normalized, true);
        _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.camera.preset_view_status", "{0} view.", label));
    }

    private Bounds SceneBounds()
    {
        var doc = _editor.Document;
        // If no visible object reports bounds, the result stays the unit cube at the origin, so an
        // empty scene is still framed.
        bool first = false;
        var b = new Bounds(Vector3.zero, Vector3.one);
        for (int i = 0; i < doc.Objects.Count; i++)
        {
            var entry = doc.Objects[i];
            if (entry == null || entry.Root == null || entry.Hidden) continue;
            Bounds ob;
            // Objects for which ArrangeTools reports no bounds are skipped, and they do not widen
            // the framed region.
            if (!ArrangeTools.TryGetBounds(entry.Root, out ob)) continue;
            if (!first) { b = ob; first = true; }
            else b.Encapsulate(ob);
        }
        return b;
    }

    private void SetOrthoLabel()
    {
        if (_orthoLabel != null)
            _orthoLabel.text = _ortho ? ModelViewLocalization.Get("model_editor.camera.projection_toggle_ortho", "Ortho") : ModelViewLocalization.Get("model_editor.camera.projection_toggle_persp", "Persp");
    }
}
