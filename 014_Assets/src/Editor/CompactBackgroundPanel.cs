/*
 * Keeps the color picker, the shell's background swatch and the scene settings tint in step. On
 * enable it resolves any unassigned shell and settings through EditorServices, subscribes to the
 * picker once, then pushes the stored tint into the picker and swatch. Each picked color is
 * written back to the settings, forces the flat sky preset and tints the skybox material.
 */
using UnityEngine;

public class CompactBackgroundPanel : MonoBehaviour
{
    [SerializeField] private ColorPickerHSV _picker;
    [SerializeField] private CompactShellBase _shell;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private Material _skybox;

    /// <summary>
    /// Set on the first subscription so re-enabling the panel never adds the handler twice; it is
    /// only removed in OnDestroy.
    /// </summary>
    private bool _hooked;

    private void OnEnable()
    {
        if (_shell == null) _shell = EditorServices.Get<CompactShellBase>();
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        if (_picker != null && !_hooked)
        {
            _hooked = true;
            _picker.ColorChanged += OnColorChanged;
        }
        SyncFromScene();
    }

    private void OnDestroy()
    {
        if (_picker != null && _hooked) _picker.ColorChanged -= OnColorChanged;
    }

    public void SyncFromScene()
    {
        if (_settings == null) return;

        if (_picker != null) _picker.Init(_settings.Tint);
        if (_shell != null) _shell.SetBackgroundSwatch(_settings.Tint);
    }

    private void OnColorChanged(Color c)
    {
        if (_settings != null)
        {
            _settings.Tint = c;
            // The cubemap is rebuilt only on the switch to the flat preset, so later picks with
            // the preset already flat just retint.
            if (_settings.PresetIndex != CubemapBuilder.FlatPresetIndex)
            {
                _settings.PresetIndex = CubemapBuilder.FlatPresetIndex;
                Cubemap built = CubemapBuilder.BuildPreset(_settings.PresetIndex);
                if (built != null && _skybox != null && _skybox.HasProperty("_Tex"))
                    _skybox.SetTexture("_Tex", built);
            }
        }
        SceneSettingsOps.ApplySkyTint(_skybox, c);
        if (_shell != null) _shell.SetBackgroundSwatch(c);
    }
}
