/*
 * Connects a colour picker to the viewer background. A picked colour with alpha at or below
 * TransparentAlpha switches the camera to a transparent background. Any other colour shows the
 * skybox, selects the preset whose name contains "color", and writes the opaque colour to the
 * skybox tint and the scene settings. The launch colour is resolved once, lazily.
 * RestoreOriginalSky returns to it and to the skybox index first seen. The shell's background
 * swatch follows the colour after each pick or sync.
 */
using UnityEngine;

public class ViewerBackgroundPanel : MonoBehaviour
{
    [SerializeField] ColorPickerHSV _picker;
    [SerializeField] CompactShellBase _shell;
    [Tooltip("Optional — resolved from EditorServices if left empty.")]
    [SerializeField] ModelCameraController _camera;
    [SerializeField] ModelEnvironmentController _environment;

    int _colorSkyboxIndex = -1;       // the "color" skybox preset (see ResolveColorSkyboxIndex)
    int _originalSkyboxIndex = -1;    // skybox in use when this panel resolved its services
    /// <summary>
    /// Stops the picker handler from being added twice across repeated OnEnable calls; the handler
    /// is removed only in OnDestroy.
    /// </summary>
    bool _hooked;
    bool _syncing;                    // SyncFromScene sets _picker.Init; ignore that echo
    bool _appliedLaunchDefault;       // whether the launch colour has been resolved
    bool _launchedTransparent;        // the viewer launched with a transparent scene

    /// <summary>
    /// For example, alpha 0.003 counts as transparent and 0.005 does not.
    /// </summary>
    const float TransparentAlpha = 0.004f;

    Color _color = Color.white;
    Color _launchColor = Color.white;  // colour resolved by EnsureLaunchDefault

    void OnEnable()
    {
        ResolveServices();
        EnsureLaunchDefault();
        if (_picker != null && !_hooked)
        {
            _hooked = true;
            _picker.ColorChanged += OnColorChanged;
        }
        SyncFromScene();
    }

    void OnDestroy()
    {
        if (_picker != null && _hooked) _picker.ColorChanged -= OnColorChanged;
    }

    void ResolveServices()
    {
        if (_shell == null) _shell = EditorServices.Get<CompactShellBase>();
        if (_camera == null) _camera = EditorServices.Get<ModelCameraController>();
        if (_environment == null) _environment = EditorServices.Get<ModelEnvironmentController>();
        // -1 means not found yet, so the search runs again on each call until it finds a preset.
        if (_colorSkyboxIndex < 0) _colorSkyboxIndex = ResolveColorSkyboxIndex();
        // Captured once, the first time an environment is available, before any pick changes the
        // skybox.
        if (_originalSkyboxIndex < 0 && _environment != null) _originalSkyboxIndex = _environment.CurrentSkyboxIndex;
    }

    /// <summary>
    /// Resolves services and the launch colour first, so a caller that reads this before OnEnable
    /// still gets the launch colour.
    /// </summary>
    public Color CurrentColor
    {
        get
        {
            ResolveServices();
            EnsureLaunchDefault();
            return _color;
        }
    }

    void EnsureLaunchDefault()
    {
        if (_appliedLaunchDefault) return;
        _appliedLaunchDefault = true;

        _launchedTransparent = LaunchedTransparent();

        var settings = FindFirstObjectByType<SceneSettings>(FindObjectsInactive.Include);
        // Settings with no preset and no skybox source match what ApplyColor writes, so their Tint
        // is taken as the starting colour.
        bool skipped = settings != null && settings.PresetIndex < 0 && settings.SkyboxSource == null;
        // Precedence: a transparent launch gives fully transparent white, then the settings tint,
        // then the current skybox tint, then white.
        _color = _launchedTransparent ? new Color(1f, 1f, 1f, 0f)
            : skipped ? settings.Tint
            : _environment != null ? _environment.CurrentSkyboxTint
            : Color.white;
        _launchColor = _color;
    }

    // The skybox preset with "color" in its name, looked up by name rather than a hardcoded index.
    int ResolveColorSkyboxIndex()
    {
        if (_environment == null) return -1;
        int count = _environment.GetSkyboxCount();
        for (int i = 0; i < count; i++)
        {
            string name = _environment.GetSkyboxName(i);
            if (!string.IsNullOrEmpty(name) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) >= 0) return i;
        }

        return -1;
    }

    public void SyncFromScene()
    {
        // Init may raise ColorChanged; the flag makes OnColorChanged skip ApplyColor for that
        // echo.
        _syncing = true;
        if (_picker != null) _picker.Init(_color);
        _syncing = false;
        if (_shell != null) _shell.SetBackgroundSwatch(_color);
    }

    // Restores the background the viewer launched with.
    public void RestoreOriginalSky()
    {
        ResolveServices();
        // Reuse the launch colour resolved before any pick changed the settings.
        EnsureLaunchDefault();
        _color = _launchColor;

        if (_launchedTransparent)
        {
            if (_camera != null) _camera.SetBackgroundMode(ModelViewerBackgroundMode.Transparent, Color.clear);
        }
        else
        {
            if (_camera != null) _camera.SetBackgroundMode(ModelViewerBackgroundMode.Skybox, Color.black);
            // The skybox index is changed only when it differs from the one captured first; the
            // tint is always written with alpha forced to 1.
            if (_environment != null && _originalSkyboxIndex >= 0 && _environment.CurrentSkyboxIndex != _originalSkyboxIndex)
                _environment.SetSkyboxIndex(_originalSkyboxIndex);
            if (_environment != null) _environment.SetSkyboxTint(new Color(_color.r, _color.g, _color.b, 1f));
        }

        SyncFromScene();
    }

    void OnColorChanged(Color c)
    {
        _color = c;
        // The swatch is updated even for the sync echo; only applying the colour to the scene is
        // skipped.
        if (_shell != null) _shell.SetBackgroundSwatch(c);
        if (_syncing) return;     // SyncFromScene's own echo of the same color
        ApplyColor(c);
    }

    void ApplyColor(Color c)
    {
        if (c.a <= TransparentAlpha)
        {
            if (_camera != null) _camera.SetBackgroundMode(ModelViewerBackgroundMode.Transparent, Color.clear);
            return;
        }

        if (_camera != null) _camera.SetBackgroundMode(ModelViewerBackgroundMode.Skybox, Color.black);
        if (_environment == null) return;

        // The colour preset is selected only when one was found and is not already active.
        if (_colorSkyboxIndex >= 0 && _environment.CurrentSkyboxIndex != _colorSkyboxIndex)
            _environment.SetSkyboxIndex(_colorSkyboxIndex);
        _environment.SetSkyboxTint(new Color(c.r, c.g, c.b, 1f));

        // Marks the settings as a custom colour: no preset and no skybox source, which
        // EnsureLaunchDefault later reads back.
        var settings = FindFirstObjectByType<SceneSettings>(FindObjectsInactive.Include);
        if (settings != null)
        {
            settings.Tint = new Color(c.r, c.g, c.b, 1f);
            settings.PresetIndex = -1;
            settings.SkyboxSource = null;
        }
    }

    /// <summary>
    /// Any exception while resolving the request counts as not transparent. A transparent request
    /// that also carries a background colour string does not count either.
    /// </summary>
    static bool LaunchedTransparent()
    {
        try
        {
            var entry = ServiceLocator.Resolve<ModelEnterController>();
            ModelOpenRequest request = entry != null ? entry.CurrentRequest : null;
            return request != null
                && request.Background == ModelViewerBackgroundMode.Transparent
                && string.IsNullOrWhiteSpace(request.BackgroundColor);
        }
        catch
        {
            return false;
        }
    }
}
