using UnityEngine;
using UnityEngine.UI;

// Sun color, direction and intensity. Reads and writes ModelEnvironmentController and does not own
// any of these values; it reads them back each time it is enabled.
public class CompactLightPanel : MonoBehaviour
{
    [SerializeField] ColorPickerHSV _picker;
    [SerializeField] LightDirectionPad _directionPad;
    [SerializeField] Slider _intensitySlider;
    [SerializeField] CompactShellBase _shell;
    [SerializeField] ModelEnvironmentController _environment;

    bool _hooked;

    void OnEnable()
    {
        if (_shell == null) _shell = EditorServices.Get<CompactShellBase>();
        if (_environment == null) _environment = EditorServices.Get<ModelEnvironmentController>();

        // Subscribed once and kept across disables, removed only in OnDestroy, so repeated enables
        // never add duplicate handlers.
        if (!_hooked)
        {
            _hooked = true;
            if (_picker != null) _picker.ColorChanged += OnColorChanged;
            if (_directionPad != null) _directionPad.ValueChanged += OnDirectionChanged;
            if (_intensitySlider != null) _intensitySlider.onValueChanged.AddListener(OnIntensityChanged);
        }

        SyncFromScene();
    }

    void OnDestroy()
    {
        // Never enabled means nothing was attached.
        if (!_hooked) return;
        if (_picker != null) _picker.ColorChanged -= OnColorChanged;
        if (_directionPad != null) _directionPad.ValueChanged -= OnDirectionChanged;
        if (_intensitySlider != null) _intensitySlider.onValueChanged.RemoveListener(OnIntensityChanged);
    }

    /// <summary>
    /// Public so the controls can be re-read from the scene outside OnEnable as well.
    /// </summary>
    public void SyncFromScene()
    {
        if (_environment == null) return;

        // Init, not a color change: the picker starts over from the scene's current color.
        var c = _environment.GetDirectionalLightColor();
        if (_picker != null) _picker.Init(c);
        // The toolbar swatch is repainted here as well, since Init does not report a change.
        if (_shell != null) _shell.SetLightSwatch(c);
        // The WithoutNotify setters keep the read-back from writing the same values into the
        // environment again.
        if (_directionPad != null) _directionPad.SetValueWithoutNotify(_environment.GetDirectionalLightYaw(), _environment.GetDirectionalLightVertical());
        if (_intensitySlider != null) _intensitySlider.SetValueWithoutNotify(_environment.GetDirectionalLightIntensity());
    }

    void OnColorChanged(Color c)
    {
        if (_environment != null) _environment.SetDirectionalLightColor(c);
        if (_shell != null) _shell.SetLightSwatch(c);
    }

    void OnDirectionChanged(float yaw, float vertical)
    {
        if (_environment == null) return;
        // Yaw and vertical are applied as two separate setter calls.
        _environment.SetDirectionalLightYaw(yaw);
        _environment.SetDirectionalLightVertical(vertical);
    }

    void OnIntensityChanged(float v) { if (_environment != null) _environment.SetDirectionalLightIntensity(v); }
}
