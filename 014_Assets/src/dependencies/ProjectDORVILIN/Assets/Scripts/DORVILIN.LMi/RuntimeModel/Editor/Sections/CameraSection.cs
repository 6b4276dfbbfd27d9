/*
 * Stores the active camera's pose and field of view as the scene's default view, and moves the
 * camera back to it on request. Capture writes the pose into the shared SceneSettings, records an
 * undo command built from the settings before and after the change, and renders a preview
 * thumbnail. GoTo reads the same settings back. Awake fills missing services from EditorServices
 * and wires the two buttons once.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Default camera + Home(Frame). Home jumps to the captured DEFAULT view (position, rotation and field of view);
/// the capture button snapshots the current view.</summary>
public class CameraSection : InspectorSection
{
    [SerializeField]
    private RuntimeModelIo _editor;

    [SerializeField]
    private Camera _camera;

    [SerializeField]
    private ModelCameraController _cameraController;

    [SerializeField]
    private SceneSettings _settings;

    [SerializeField]
    private Button _captureButton;

    [SerializeField]
    private Button _gotoButton;

    [SerializeField]
    private TMP_Text _status;

    [SerializeField]
    private RawImage _thumbnail;

    /// <summary>
    /// Created on the first thumbnail, reused by later captures and released in OnDestroy.
    /// </summary>
    private RenderTexture _thumbRt;

    /// <summary>
    /// Keeps the button listeners from being added twice if Awake runs again on this instance.
    /// </summary>
    private bool _hooked;

    private Camera Cam
    {
        get
        {
            // Falls back to Camera.main when no camera is assigned, so every action acts on
            // whichever camera this returns at the moment it is called.
            return _camera != null ? _camera : Camera.main;
        }
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        return ctx.IsScene;
    }

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null)
        {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }

        if (_cameraController == null)
        {
            _cameraController = EditorServices.Get<ModelCameraController>();
        }

        if (_hooked)
        {
            return;
        }
        _hooked = true;
        if (_captureButton != null)
        {
            _captureButton.onClick.AddListener(Capture);
        }

        if (_gotoButton != null)
        {
            _gotoButton.onClick.AddListener(GoTo);
        }
    }

    private void Capture()
    {
        Camera c = Cam;
        if (c == null || _settings == null)
        {
            return;
        }

        // The before snapshot must be taken ahead of the writes below, so undo can restore the
        // previous default, including HasCamera being false if nothing had been captured yet.
        CameraState before = CameraState.Capture(_settings);
        _settings.HasCamera = true;
        _settings.CamPos = c.transform.position;
        _settings.CamRot = c.transform.rotation;
        _settings.CamFov = c.fieldOfView;
        // Without an undo stack the new default still stands; it just cannot be undone.
        if (_editor != null && _editor.Undo != null)
        {
            _editor.Undo.Record(new SetCameraCommand(_settings, before, CameraState.Capture(_settings)));
        }

        RenderThumbnail();
        if (_status != null)
        {
            _status.text = ModelViewLocalization.Get("model_editor.camera.captured_default", "Captured default view.");
        }
    }

    /// <summary>Renders a small thumbnail of what the camera currently sees (chrome hidden) into the preview.</summary>
    private void RenderThumbnail()
    {
        if (_thumbnail == null)
        {
            return;
        }

        Camera c = Cam;
        if (c == null)
        {
            return;
        }

        if (_thumbRt == null)
        {
            _thumbRt = new RenderTexture(454, 254, 16);
        }

        RenderTexture prev = c.targetTexture;
        // Chrome stays hidden only while the render runs. The finally block puts the target
        // texture back and shows the hidden objects again, even if rendering throws.
        System.Collections.Generic.List<GameObject> hidden = EditorChromeScope.Hide();
        try
        {
            c.targetTexture = _thumbRt;
            c.Render(); // explicit so the grab never shows this run's chrome
        }
        finally
        {
            c.targetTexture = prev;
            EditorChromeScope.Restore(hidden);
        }

        _thumbnail.texture = _thumbRt;
        // White leaves the thumbnail untinted, since RawImage multiplies the texture by this
        // colour.
        _thumbnail.color = Color.white;
    }

    private void OnDestroy()
    {
        if (_thumbRt != null)
        {
            _thumbRt.Release();
            Object.Destroy(_thumbRt);
            _thumbRt = null;
        }
    }

    private void GoTo()
    {
        Camera c = Cam;
        // A missing camera or missing settings reports the same no-default message as a view that
        // was never captured.
        if (c == null || _settings == null || !_settings.HasCamera)
        {
            if (_status != null)
            {
                _status.text = ModelViewLocalization.Get("model_editor.camera.no_default_captured", "No default captured yet.");
            }

            return;
        }

        // With a controller, the pose goes through ApplyPose; without one, the camera transform
        // and field of view are set directly.
        if (_cameraController != null)
        {
            _cameraController.ApplyPose(_settings.CamPos, _settings.CamRot, _settings.CamFov);
        }
        else
        {
            c.transform.SetPositionAndRotation(_settings.CamPos, _settings.CamRot);
            c.fieldOfView = _settings.CamFov;
        }

        if (_status != null)
        {
            _status.text = ModelViewLocalization.Get("model_editor.camera.moved_to_default", "Moved to default view.");
        }
    }
}
