using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Environment / Skybox section. Holds the exposure, rotation, ambient and tint controls for the skybox, the gradient sky
/// presets and the Upload button. The tint is edited with a `ColorPickerHSV`.
///
/// Skybox upload uses the shared `WebFilePicker` and builds the cubemap via `CubemapBuilder`. Presets are built by
/// `CubemapBuilder.BuildPreset` and applied to the skybox's `_Tex`.
///
/// Every edit (slider change, colour change, upload, preset) is an undoable `EditorCommand`: apply touches `SceneSettings`
/// and the live skybox/environment, undo restores the snapshot and re-applies.
/// </summary>
public class EnvironmentSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private Material _skybox;
    [SerializeField] private Slider _exposure;
    [SerializeField] private TMPro.TMP_Text _exposureValue;
    [SerializeField] private Slider _rotation;
    [SerializeField] private TMPro.TMP_Text _rotationValue;
    [SerializeField] private Slider _ambient;
    [SerializeField] private TMPro.TMP_Text _ambientValue;
    [SerializeField] private Button _uploadButton;
    [SerializeField] private Button _presetButton;
    [SerializeField] private ColorPickerHSV _tintPicker;

    private bool _hooked;

    // EnvironmentSection appears on every context (scene + object + edit + race), so gate it explicitly.
    public override bool AppliesTo(InspectorContext ctx) => ctx.IsScene;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_hooked) return;
        _hooked = true;

        // Every slider change runs as an undoable edit.
        if (_exposure != null) _exposure.onValueChanged.AddListener(_ => EditEnv("exposure"));
        if (_rotation != null) _rotation.onValueChanged.AddListener(_ => EditEnv("rotation"));
        if (_ambient != null) _ambient.onValueChanged.AddListener(_ => EditEnv("ambient"));

        // Skybox image picker — register the shared web file input.
        WebFilePicker.Mark(_uploadButton, WebFilePicker.Kind.Skybox);
        if (_uploadButton != null) _uploadButton.onClick.AddListener(Upload);
        if (_presetButton != null) _presetButton.onClick.AddListener(CyclePreset);

        // Colour picker for the environment tint — init to current colour so the hex/alpha rows show, not blank.
        if (_tintPicker != null && _settings != null)
            _tintPicker.Init(_settings.Tint);
        if (_tintPicker != null) _tintPicker.ColorChanged += OnTint;

        ApplySceneStartup();
    }

    /// <summary>Applies the skybox/environment at startup.</summary>
    public void ApplySceneStartup()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_skybox != null) RenderSettings.skybox = _skybox;
        // Mirror the (defaulted) scene settings onto the live skybox + slider display.
        if (_settings != null)
        {
            if (_exposure != null) _exposure.SetValueWithoutNotify(_settings.Exposure);
            if (_rotation != null) _rotation.SetValueWithoutNotify(_settings.Rotation);
            if (_ambient != null) _ambient.SetValueWithoutNotify(_settings.Ambient);
        }
        ApplyToScene();
        ApplyPreset();
    }

    // ---------------- tint (colour picker) ----------------

    /// <summary>Applies a picked tint colour to the settings and the live skybox as an undoable edit.</summary>
    private void OnTint(Color c)
    {
        var settings = _settings;
        var sky = _skybox;
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, "tint", Snapshot,
            s => ApplyEnvState(settings, sky, s),
            mutate: () =>
            {
                if (settings != null) settings.Tint = c;
                SceneSettingsOps.ApplySkyTint(sky, c);
                DynamicGI.UpdateEnvironment();
            });
    }

    // ---------------- shared undo state (one env snapshot for the one-shot edits) ----------------

    private EnvState Snapshot() => new EnvState
    {
        Exposure = _settings != null ? _settings.Exposure : 0f,
        Rotation = _settings != null ? _settings.Rotation : 0f,
        Ambient = _settings != null ? _settings.Ambient : 0f,
        Tint = _settings != null ? _settings.Tint : Color.white,
        PresetIndex = _settings != null ? _settings.PresetIndex : -1,
        SkyboxSource = _settings != null ? _settings.SkyboxSource : null,
    };

    /// <summary>An undoable slider edit (exposure/rotation/ambient): snapshot before/after, apply = current widget
    /// values + apply env, undo = restore snapshot + re-apply.</summary>
    private void EditEnv(string key)
    {
        var settings = _settings;
        var sky = _skybox;
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, key, Snapshot,
            s =>
            {
                ApplyEnvState(settings, sky, s);
                if (_exposure != null) _exposure.SetValueWithoutNotify(s.Exposure);
                if (_rotation != null) _rotation.SetValueWithoutNotify(s.Rotation);
                if (_ambient != null) _ambient.SetValueWithoutNotify(s.Ambient);
                RefreshLabels();
            },
            mutate: ApplyToScene);
    }

    private static void ApplyEnvState(SceneSettings settings, Material skybox, EnvState s)
    {
        if (settings != null)
        {
            settings.Exposure = s.Exposure;
            settings.Rotation = s.Rotation;
            settings.Ambient = s.Ambient;
            settings.Tint = s.Tint;
            settings.PresetIndex = s.PresetIndex;
            settings.SkyboxSource = s.SkyboxSource;
        }
        if (skybox != null)
        {
            if (skybox.HasProperty("_Exposure")) skybox.SetFloat("_Exposure", s.Exposure);
            if (skybox.HasProperty("_Rotation")) skybox.SetFloat("_Rotation", s.Rotation);
            SceneSettingsOps.ApplySkyTint(skybox, s.Tint);
        }
        RenderSettings.ambientIntensity = s.Ambient;
        DynamicGI.UpdateEnvironment();
    }

    /// <summary>Pushes exposure / rotation / ambient / tint to the live skybox + environment and mirrors them into
    /// `SceneSettings` so save and the live view match.</summary>
    private void ApplyToScene()
    {
        if (_skybox != null)
        {
            if (_exposure != null) _skybox.SetFloat("_Exposure", _exposure.value);
            if (_rotation != null) _skybox.SetFloat("_Rotation", _rotation.value);
            if (_settings != null) SceneSettingsOps.ApplySkyTint(_skybox, _settings.Tint); // keep the tint applied on every refresh
        }
        if (_ambient != null) RenderSettings.ambientIntensity = _ambient.value;
        // Push the sky change into the ambient/reflection cubemaps now so a tint change tints the scene visibly.
        DynamicGI.UpdateEnvironment();

        if (_settings != null)
        {
            if (_exposure != null) _settings.Exposure = _exposure.value;
            if (_rotation != null) _settings.Rotation = _rotation.value;
            if (_ambient != null) _settings.Ambient = _ambient.value;
        }

        RefreshLabels();
    }

    private void RefreshLabels()
    {
        if (_exposureValue != null && _exposure != null) _exposureValue.text = _exposure.value.ToString("0.##");
        if (_rotationValue != null && _rotation != null) _rotationValue.text = _rotation.value.ToString("0");
        if (_ambientValue != null && _ambient != null) _ambientValue.text = _ambient.value.ToString("0.##");
    }
    /// <summary>Opens the shared file picker for an image. Triggered by the Upload button. The picked strip is turned into
    /// a skybox cubemap (handled in <see cref="OnPicked"/>).</summary>
    private void Upload()
    {
        // Only the image types that Texture2D.LoadImage decodes.
        var filters = new[] { new ExtensionFilter(ModelViewLocalization.Get("model_editor.environment.skybox_filter_name", "Skybox image (equirectangular)"), WebFilePicker.TextureExtensions) };
        CustomCursorHandler.BeginSystemCursor();
        WebFilePicker.OpenFiles(WebFilePicker.Kind.Skybox, ModelViewLocalization.Get("model_editor.environment.upload_skybox_title", "Upload skybox (equirectangular)"), filters, false, items =>
        {
            CustomCursorHandler.EndSystemCursor();
            OnPicked(items);
        });
    }

    private void OnPicked(IList<ItemWithStream> items)
    {
        if (items == null || items.Count == 0 || items[0] == null) return;
        if (!items[0].HasData) return;
        var bytes = ReadAllBytes(items[0].OpenStream());
        if (bytes == null || bytes.Length == 0) return;
        var strip = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "SkyboxStrip" };
        if (!strip.LoadImage(bytes)) return;
        var cube = CubemapBuilder.FromHorizontalStrip(strip);
        if (cube == null) return;
        var settings = _settings;
        var sky = _skybox;
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, "skyUpload", Snapshot,
            s => { ApplyEnvState(settings, sky, s); ApplyPreset(); },
            mutate: () =>
            {
                if (sky != null && sky.HasProperty("_Tex")) sky.SetTexture("_Tex", cube);
                if (settings != null) { settings.SkyboxSource = strip; settings.PresetIndex = -1; }
                DynamicGI.UpdateEnvironment();
            });
    }

    /// <summary>Applies a preset by index (clamped into <see cref="CubemapBuilder.PresetCount"/>) and resets the tint to white.
    /// Undoable: undo restores the pre-preset snapshot and the picker colour.</summary>
    public void SelectPreset(int index)
    {
        if (_settings == null || CubemapBuilder.PresetCount == 0) return;
        var settings = _settings;
        var sky = _skybox;
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, "skyPreset", Snapshot,
            s =>
            {
                ApplyEnvState(settings, sky, s);
                ApplyPreset();
                if (_tintPicker != null) _tintPicker.SetColorWithoutNotify(s.Tint);
            },
            mutate: () =>
            {
                settings.PresetIndex = Mathf.Clamp(index, 0, CubemapBuilder.PresetCount - 1);
                settings.SkyboxSource = null;
                settings.Tint = Color.white;
                SceneSettingsOps.ApplySkyTint(sky, Color.white);
                if (_tintPicker != null) _tintPicker.SetColorWithoutNotify(Color.white);
                ApplyPreset();
                DynamicGI.UpdateEnvironment();
            });
    }
    /// <summary>Preset button: preset 0 → 1 → … → last → 0. Undoable.</summary>
    private void CyclePreset()
    {
        if (_settings == null || CubemapBuilder.PresetCount == 0) return;
        var settings = _settings;
        var sky = _skybox;
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, "skyCycle", Snapshot,
            s => { ApplyEnvState(settings, sky, s); ApplyPreset(); },
        mutate: () => { settings.PresetIndex = (settings.PresetIndex + 1 + CubemapBuilder.PresetCount) % CubemapBuilder.PresetCount; settings.SkyboxSource = null; ApplyPreset(); DynamicGI.UpdateEnvironment(); });
    }

    /// <summary>Builds the current <see cref="SceneSettings.PresetIndex"/> cubemap (or, with no preset, the uploaded
    /// <see cref="SceneSettings.SkyboxSource"/> strip's) and applies it to the skybox.</summary>
    private void ApplyPreset()
    {
        if (_settings == null || _skybox == null || !_skybox.HasProperty("_Tex")) return;
        var cube = _settings.PresetIndex >= 0 ? CubemapBuilder.BuildPreset(_settings.PresetIndex)
            : _settings.SkyboxSource != null ? CubemapBuilder.FromHorizontalStrip(_settings.SkyboxSource) : null;
        if (cube != null) _skybox.SetTexture("_Tex", cube);
    }

    /// <summary>Drains a stream to its bytes and disposes it. Null-safe for a missing stream.</summary>
    private static byte[] ReadAllBytes(Stream stream)
    {
        if (stream == null) return null;
        using (stream)
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
