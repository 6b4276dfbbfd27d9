/*
 * Binds a scene inspector panel of toggles, sliders, colour pickers, cycle buttons and dropdowns
 * to the shared SceneSettings object, and pushes every change into a URP volume profile through
 * PostFxApplier. Awake wires each widget once: every handler calls Edit, which snapshots
 * PostState, applies the change, re-drives the profile and registers an undo step. Refresh reads
 * the settings back into the widgets while _refreshing is set, so those writes are not treated as
 * user edits. Turning on an effect also raises the master flag and asks the camera controller for
 * post-processing. Rows are hidden or shown depending on the DoF mode, the fog mode and whether a
 * bloom dirt texture is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Any serialized control may be left unassigned, because every hook and setter null-checks its
/// widget first. A missing control simply drops that feature from the panel.
/// </summary>
public class PostProcessSection : InspectorSection {
    /// <summary>
    /// Provides the undo stack handed to EditScope. If it is not assigned, Awake resolves it from
    /// EditorServices. When it is still missing, Edit passes a null undo stack.
    /// </summary>
    [SerializeField] private RuntimeModelIo _editor;
    /// <summary>
    /// The single model behind the panel: every hook writes here, and Refresh and PostFxApplier
    /// read from here.
    /// </summary>
    [SerializeField] private SceneSettings _settings;
    /// <summary>
    /// The profile that PostFxApplier rewrites after each edit, after each undo restore and at
    /// startup.
    /// </summary>
    [SerializeField] private VolumeProfile _profile;

    [Header("Master")]
    [SerializeField] private Toggle _masterToggle;
    [Header("Bloom")]
    [SerializeField] private Toggle _bloomToggle;
    [SerializeField] private Slider _bloomIntensity;
    [SerializeField] private Slider _bloomThreshold;
    [SerializeField] private Slider _bloomScatter;
    [SerializeField] private ColorPickerHSV _bloomTintPicker;
    [SerializeField] private Slider _bloomClamp;
    [SerializeField] private Slider _bloomDirt;
    [Header("White balance")]
    [SerializeField] private Toggle _wbToggle;
    [SerializeField] private Slider _wbTemperature;
    [SerializeField] private Slider _wbTint;
    [Header("Color adjustments")]
    [SerializeField] private Toggle _colorToggle;
    [SerializeField] private Slider _postExposure;
    [SerializeField] private Slider _contrast;
    [SerializeField] private Slider _saturation;
    [SerializeField] private Slider _hueShift;
    [SerializeField] private ColorPickerHSV _colorFilterPicker;
    [SerializeField] private Slider _colorFilterIntensity;
    [Header("Tonemapping")]
    [SerializeField] private Toggle _tonemapToggle;
    [SerializeField] private Button _tonemapButton;
    [SerializeField] private TMP_Dropdown _tonemapDropdown;
    [SerializeField] private TMP_Dropdown _dofModeDropdown;
    [SerializeField] private TMP_Dropdown _grainTypeDropdown;
    [SerializeField] private TMP_Dropdown _fogModeDropdown;
    [SerializeField] private TMP_Text _tonemapLabel;
    [Header("Vignette")]
    [SerializeField] private Toggle _vignetteToggle;
    [SerializeField] private ColorPickerHSV _vignetteColorPicker;
    [SerializeField] private Slider _vignetteIntensity;
    [SerializeField] private Slider _vignetteSmoothness;
    [SerializeField] private Toggle _vignetteRounded;
    [Header("Depth of Field")]
    [SerializeField] private Toggle _dofToggle;
    [SerializeField] private Button _dofModeButton;
    [SerializeField] private TMP_Text _dofModeLabel;
    [SerializeField] private Slider _dofGaussStart;
    [SerializeField] private Slider _dofGaussEnd;
    [SerializeField] private Slider _dofGaussRadius;
    [SerializeField] private Slider _dofFocusDistance;
    [SerializeField] private Slider _dofFocalLength;
    [SerializeField] private Slider _dofAperture;
    [Header("Film Grain")]
    [SerializeField] private Toggle _grainToggle;
    [SerializeField] private Button _grainTypeButton;
    [SerializeField] private TMP_Text _grainTypeLabel;
    [SerializeField] private Slider _grainIntensity;
    [SerializeField] private Slider _grainResponse;
    [Header("Chromatic Aberration")]
    [SerializeField] private Toggle _cabToggle;
    [SerializeField] private Slider _cabIntensity;
    [Header("Lens Distortion")]
    [SerializeField] private Toggle _lensToggle;
    [SerializeField] private Slider _lensIntensity;
    [SerializeField] private Slider _lensScale;
    [Header("Motion Blur")]
    [SerializeField] private Toggle _mblurToggle;
    [SerializeField] private Slider _mblurIntensity;
    [SerializeField] private Slider _mblurClamp;
    [Header("Panini Projection")]
    [SerializeField] private Toggle _paniniToggle;
    [SerializeField] private Slider _paniniDistance;
    [SerializeField] private Slider _paniniCrop;
    [Header("Split Toning")]
    [SerializeField] private Toggle _splitToggle;
    [SerializeField] private ColorPickerHSV _splitShadowsPicker;
    [SerializeField] private ColorPickerHSV _splitHighlightsPicker;
    [SerializeField] private Slider _splitBalance;
    [Header("Shadows/Midtones/Highlights")]
    [SerializeField] private Toggle _smhToggle;
    [SerializeField] private ColorPickerHSV _smhShadowsPicker;
    [SerializeField] private Slider _smhShadowsWeight;
    [SerializeField] private ColorPickerHSV _smhMidtonesPicker;
    [SerializeField] private Slider _smhMidtonesWeight;
    [SerializeField] private ColorPickerHSV _smhHighlightsPicker;
    [SerializeField] private Slider _smhHighlightsWeight;
    [Header("Lift Gamma Gain")]
    [SerializeField] private Toggle _lggToggle;
    [SerializeField] private ColorPickerHSV _lggLiftPicker;
    [SerializeField] private Slider _lggLiftWeight;
    [SerializeField] private ColorPickerHSV _lggGammaPicker;
    [SerializeField] private Slider _lggGammaWeight;
    [SerializeField] private ColorPickerHSV _lggGainPicker;
    [SerializeField] private Slider _lggGainWeight;
    [Header("Channel Mixer")]
    [SerializeField] private Toggle _mixerToggle;
    /// <summary>
    /// Each name is output channel then input channel. For example, _mixRG writes MixRedG.
    /// </summary>
    [SerializeField] private Slider _mixRR, _mixRG, _mixRB, _mixGR, _mixGG, _mixGB, _mixBR, _mixBG, _mixBB;
    [Header("Fog (RenderSettings; data rides EnvironmentDto)")]
    [SerializeField] private Toggle _fogToggle;
    [SerializeField] private Button _fogModeButton;
    [SerializeField] private TMP_Text _fogModeLabel;
    [SerializeField] private ColorPickerHSV _fogColorPicker;
    [SerializeField] private Slider _fogDensity;
    [SerializeField] private Slider _fogStart;
    [SerializeField] private Slider _fogEnd;

    /// <summary>
    /// Set on the first Awake so listeners are never added twice. A second pass would make every
    /// widget event run Edit twice.
    /// </summary>
    private bool _hooked;
    /// <summary>
    /// True only while Refresh is writing stored values into the widgets. Guarded listeners return
    /// early during that time.
    /// </summary>
    private bool _refreshing;

    /// <summary>
    /// The order must match TonemapMode indices 0 to 2. The property builds a new array on each
    /// access, so the localized strings are read fresh every time.
    /// </summary>
    static string[] TonemapNames => new[] {
        ModelViewLocalization.Get("model_editor.postprocess.tonemap.none", "None"),
        ModelViewLocalization.Get("model_editor.postprocess.tonemap.neutral", "Neutral"),
        ModelViewLocalization.Get("model_editor.postprocess.tonemap.aces", "ACES"),
    };

    /// <summary>
    /// The panel is offered only for scene contexts and never for individual objects.
    /// </summary>
    public override bool AppliesTo(InspectorContext ctx) => ctx.IsScene;

    protected override void Awake() {
        base.Awake();
        // Serialized references take priority, and the service locator is only a fallback.
        if (_editor == null) {
            _editor = EditorServices.Get<RuntimeModelIo>();
        }
        if (_settings == null) {
            _settings = EditorServices.Get<SceneSettings>();
        }
        // The service lookups above still run on every Awake. Only the wiring below is guarded.
        if (_hooked) {
            return;
        }
        _hooked = true;
        // Ranges must be set before Refresh pushes stored values. A Unity Slider clamps any
        // assigned value to its current min and max, so a stored value outside a range would be
        // shown clamped.
        SetRange(_bloomIntensity, 0f, 5f);
        SetRange(_bloomThreshold, 0f, 2f);
        SetRange(_wbTemperature, -100f, 100f);
        SetRange(_wbTint, -100f, 100f);
        SetRange(_postExposure, -3f, 3f);
        SetRange(_contrast, -100f, 100f);
        SetRange(_saturation, -100f, 100f);
        SetRange(_hueShift, -180f, 180f);
        SetRange(_bloomScatter, 0f, 1f);
        SetRange(_bloomClamp, 0f, 131072f);
        SetRange(_bloomDirt, 0f, 5f);
        SetRange(_colorFilterIntensity, 0f, 5f);
        SetRange(_vignetteIntensity, 0f, 1f);
        SetRange(_vignetteSmoothness, 0.01f, 1f);
        // The master toggle gets two listeners. The first records PostEnabled as an undoable edit,
        // and the second requests camera post-processing, but only when the toggle is switched on.
        Hook(_masterToggle, "post", t => _settings.PostEnabled = t);
        if (_masterToggle != null) {
            _masterToggle.onValueChanged.AddListener(on => {
                if (!_refreshing && on) {
                    ApplyCameraPostFlag(true);
                }
            });
        }
        // Effect enable toggles use HookEffect rather than Hook, so switching any effect on also
        // switches the whole stack on.
        HookEffect(_bloomToggle, "bloomOn", t => _settings.BloomEnabled = t);
        Hook(_bloomIntensity, "bloomInt", v => _settings.BloomIntensity = v);
        Hook(_bloomThreshold, "bloomThr", v => _settings.BloomThreshold = v);
        HookEffect(_wbToggle, "wbOn", t => _settings.WhiteBalanceEnabled = t);
        Hook(_wbTemperature, "wbTemp", v => _settings.WhiteBalanceTemperature = v);
        Hook(_wbTint, "wbTint", v => _settings.WhiteBalanceTint = v);
        HookEffect(_colorToggle, "colOn", t => _settings.ColorAdjustmentsEnabled = t);
        Hook(_postExposure, "exposure", v => _settings.ColorPostExposure = v);
        Hook(_contrast, "contrast", v => _settings.ColorContrast = v);
        Hook(_saturation, "saturation", v => _settings.ColorSaturation = v);
        Hook(_hueShift, "hue", v => _settings.ColorHueShift = v);
        // Picker handlers call Edit directly without checking _refreshing. Each ColorChanged event
        // becomes one Edit under its own key.
        if (_colorFilterPicker != null) {
            _colorFilterPicker.ColorChanged += c => Edit("colorFilter", () => _settings.ColorFilter = c);
        }
        Hook(_bloomScatter, "bloomScatter", v => _settings.BloomScatter = v);
        Hook(_bloomClamp, "bloomClamp", v => _settings.BloomClamp = v);
        Hook(_bloomDirt, "bloomDirt", v => _settings.BloomDirtIntensity = v);
        if (_bloomTintPicker != null) {
            _bloomTintPicker.ColorChanged += c => Edit("bloomTint", () => _settings.BloomTint = c);
        }
        Hook(_colorFilterIntensity, "cfIntensity", v => _settings.ColorFilterIntensity = v);
        HookEffect(_tonemapToggle, "tmOn", t => _settings.TonemappingEnabled = t);
        // The button advances TonemapMode through 0, 1, 2 and back to 0. The tonemap dropdown
        // below sets the same field by index.
        if (_tonemapButton != null) {
            _tonemapButton.onClick.AddListener(CycleTonemap);
        }
        HookEffect(_vignetteToggle, "vigOn", t => _settings.VignetteEnabled = t);
        Hook(_vignetteIntensity, "vigInt", v => _settings.VignetteIntensity = v);
        Hook(_vignetteSmoothness, "vigSmooth", v => _settings.VignetteSmoothness = v);
        // This is an option of the vignette, not an effect enable, so it uses plain Hook and does
        // not raise the master flag.
        Hook(_vignetteRounded, "vigRound", t => _settings.VignetteRounded = t);
        if (_vignetteColorPicker != null) {
            _vignetteColorPicker.ColorChanged += c => Edit("vigColor", () => _settings.VignetteColor = c);
        }
        // These are the ranges for the effects added after the first group. The same rule applies:
        // they must be set before the Refresh at the end of Awake.
        SetRange(_dofGaussStart, 0f, 100f);
        SetRange(_dofGaussEnd, 0f, 200f);
        SetRange(_dofGaussRadius, 0.5f, 1.5f);
        SetRange(_dofFocusDistance, 0.1f, 100f);
        SetRange(_dofFocalLength, 1f, 300f);
        SetRange(_dofAperture, 1f, 32f);
        SetRange(_grainIntensity, 0f, 1f);
        SetRange(_grainResponse, 0f, 1f);
        SetRange(_cabIntensity, 0f, 1f);
        SetRange(_lensIntensity, -1f, 1f);
        SetRange(_lensScale, 0.01f, 5f);
        SetRange(_mblurIntensity, 0f, 1f);
        SetRange(_mblurClamp, 0f, 0.2f);
        SetRange(_paniniDistance, 0f, 1f);
        SetRange(_paniniCrop, 0f, 1f);
        SetRange(_splitBalance, -100f, 100f);
        SetRange(_smhShadowsWeight, -1f, 1f);
        SetRange(_smhMidtonesWeight, -1f, 1f);
        SetRange(_smhHighlightsWeight, -1f, 1f);
        SetRange(_lggLiftWeight, -1f, 1f);
        SetRange(_lggGammaWeight, -1f, 1f);
        SetRange(_lggGainWeight, -1f, 1f);
        SetRange(_mixRR, -200f, 200f);
        SetRange(_mixRG, -200f, 200f);
        SetRange(_mixRB, -200f, 200f);
        SetRange(_mixGR, -200f, 200f);
        SetRange(_mixGG, -200f, 200f);
        SetRange(_mixGB, -200f, 200f);
        SetRange(_mixBR, -200f, 200f);
        SetRange(_mixBG, -200f, 200f);
        SetRange(_mixBB, -200f, 200f);
        SetRange(_fogDensity, 0f, 0.3f);
        SetRange(_fogStart, 0f, 100f);
        SetRange(_fogEnd, 1f, 500f);
        // The set action runs inside Edit, so the DoF rows are re-evaluated after the flag is
        // written and before the profile is reapplied.
        HookEffect(_dofToggle, "dofOn", t => { _settings.DofEnabled = t; UpdateConditionalRows(); });
        if (_dofModeButton != null) {
            _dofModeButton.onClick.AddListener(() => {
                if (!_refreshing) {
                    // Toggles between the two DoF modes: 0 becomes 1 and 1 becomes 0. A full
                    // Refresh follows because the mode decides which DoF slider rows are visible
                    // and what the label says.
                    Edit("dofMode", () => _settings.DofMode = (_settings.DofMode + 1) % 2);
                    Refresh();
                }
            });
        }
        Hook(_dofGaussStart, "dofGS", v => _settings.DofGaussStart = v);
        Hook(_dofGaussEnd, "dofGE", v => _settings.DofGaussEnd = v);
        Hook(_dofGaussRadius, "dofGR", v => _settings.DofGaussMaxRadius = v);
        Hook(_dofFocusDistance, "dofFD", v => _settings.DofFocusDistance = v);
        Hook(_dofFocalLength, "dofFL", v => _settings.DofFocalLength = v);
        Hook(_dofAperture, "dofAp", v => _settings.DofAperture = v);
        HookEffect(_grainToggle, "grainOn", t => _settings.GrainEnabled = t);
        if (_grainTypeButton != null) {
            _grainTypeButton.onClick.AddListener(() => {
                if (!_refreshing) {
                    // Cycles through the ten grain types, so 9 wraps to 0. Only the label and
                    // dropdown need updating, because no rows depend on the grain type.
                    Edit("grainType", () => _settings.GrainType = (_settings.GrainType + 1) % 10);
                    RefreshGrainLabel();
                }
            });
        }
        Hook(_grainIntensity, "grainInt", v => _settings.GrainIntensity = v);
        Hook(_grainResponse, "grainResp", v => _settings.GrainResponse = v);
        HookEffect(_cabToggle, "cabOn", t => _settings.ChromAbEnabled = t);
        Hook(_cabIntensity, "cabInt", v => _settings.ChromAbIntensity = v);
        HookEffect(_lensToggle, "lensOn", t => _settings.LensDistortionEnabled = t);
        Hook(_lensIntensity, "lensInt", v => _settings.LensDistortionIntensity = v);
        Hook(_lensScale, "lensScale", v => _settings.LensDistortionScale = v);
        HookEffect(_mblurToggle, "mbOn", t => _settings.MotionBlurEnabled = t);
        Hook(_mblurIntensity, "mbInt", v => _settings.MotionBlurIntensity = v);
        Hook(_mblurClamp, "mbClamp", v => _settings.MotionBlurClamp = v);
        HookEffect(_paniniToggle, "panOn", t => _settings.PaniniEnabled = t);
        Hook(_paniniDistance, "panDist", v => _settings.PaniniDistance = v);
        Hook(_paniniCrop, "panCrop", v => _settings.PaniniCrop = v);
        HookEffect(_splitToggle, "splitOn", t => _settings.SplitToningEnabled = t);
        if (_splitShadowsPicker != null) {
            _splitShadowsPicker.ColorChanged += c => Edit("splitS", () => _settings.SplitShadows = c);
        }
        if (_splitHighlightsPicker != null) {
            _splitHighlightsPicker.ColorChanged += c => Edit("splitH", () => _settings.SplitHighlights = c);
        }
        Hook(_splitBalance, "splitBal", v => _settings.SplitBalance = v);
        HookEffect(_smhToggle, "smhOn", t => _settings.SmhEnabled = t);
        if (_smhShadowsPicker != null) {
            _smhShadowsPicker.ColorChanged += c => Edit("smhS", () => _settings.SmhShadows = c);
        }
        Hook(_smhShadowsWeight, "smhSW", v => _settings.SmhShadowsWeight = v);
        if (_smhMidtonesPicker != null) {
            _smhMidtonesPicker.ColorChanged += c => Edit("smhM", () => _settings.SmhMidtones = c);
        }
        Hook(_smhMidtonesWeight, "smhMW", v => _settings.SmhMidtonesWeight = v);
        if (_smhHighlightsPicker != null) {
            _smhHighlightsPicker.ColorChanged += c => Edit("smhH", () => _settings.SmhHighlights = c);
        }
        Hook(_smhHighlightsWeight, "smhHW", v => _settings.SmhHighlightsWeight = v);
        HookEffect(_lggToggle, "lggOn", t => _settings.LggEnabled = t);
        if (_lggLiftPicker != null) {
            _lggLiftPicker.ColorChanged += c => Edit("lift", () => _settings.LggLift = c);
        }
        Hook(_lggLiftWeight, "liftW", v => _settings.LggLiftWeight = v);
        if (_lggGammaPicker != null) {
            _lggGammaPicker.ColorChanged += c => Edit("gamma", () => _settings.LggGamma = c);
        }
        Hook(_lggGammaWeight, "gammaW", v => _settings.LggGammaWeight = v);
        if (_lggGainPicker != null) {
            _lggGainPicker.ColorChanged += c => Edit("gain", () => _settings.LggGain = c);
        }
        Hook(_lggGainWeight, "gainW", v => _settings.LggGainWeight = v);
        HookEffect(_mixerToggle, "mixOn", t => _settings.MixerEnabled = t);
        Hook(_mixRR, "mixRR", v => _settings.MixRedR = v);
        Hook(_mixRG, "mixRG", v => _settings.MixRedG = v);
        Hook(_mixRB, "mixRB", v => _settings.MixRedB = v);
        Hook(_mixGR, "mixGR", v => _settings.MixGreenR = v);
        Hook(_mixGG, "mixGG", v => _settings.MixGreenG = v);
        Hook(_mixGB, "mixGB", v => _settings.MixGreenB = v);
        Hook(_mixBR, "mixBR", v => _settings.MixBlueR = v);
        Hook(_mixBG, "mixBG", v => _settings.MixBlueG = v);
        Hook(_mixBB, "mixBB", v => _settings.MixBlueB = v);
        // Fog uses plain Hook, so turning fog on neither raises PostEnabled nor requests camera
        // post-processing. The set action also re-evaluates row visibility.
        Hook(_fogToggle, "fogOn", t => { _settings.FogEnabled = t; UpdateConditionalRows(); });
        if (_fogModeButton != null) {
            _fogModeButton.onClick.AddListener(() => {
                if (!_refreshing) {
                    // Cycles through the three fog modes, so 2 wraps to 0. Refresh then swaps the
                    // linear start and end rows against the density row.
                    Edit("fogMode", () => _settings.FogMode = (_settings.FogMode + 1) % 3);
                    Refresh();
                }
            });
        }
        if (_fogColorPicker != null) {
            _fogColorPicker.ColorChanged += c => Edit("fogColor", () => _settings.FogColor = c);
        }
        Hook(_fogDensity, "fogDen", v => _settings.FogDensity = v);
        Hook(_fogStart, "fogStart", v => _settings.FogStart = v);
        Hook(_fogEnd, "fogEnd", v => _settings.FogEnd = v);
        // Attaches a value readout to each slider so the number shown next to it follows the
        // slider.
        RegisterValue(_bloomIntensity);
        RegisterValue(_bloomThreshold);
        RegisterValue(_bloomScatter);
        RegisterValue(_bloomClamp);
        RegisterValue(_bloomDirt);
        RegisterValue(_wbTemperature);
        RegisterValue(_wbTint);
        RegisterValue(_postExposure);
        RegisterValue(_contrast);
        RegisterValue(_saturation);
        RegisterValue(_hueShift);
        RegisterValue(_colorFilterIntensity);
        RegisterValue(_vignetteIntensity);
        RegisterValue(_vignetteSmoothness);
        RegisterValue(_dofGaussStart);
        RegisterValue(_dofGaussEnd);
        RegisterValue(_dofGaussRadius);
        RegisterValue(_dofFocusDistance);
        RegisterValue(_dofFocalLength);
        RegisterValue(_dofAperture);
        RegisterValue(_grainIntensity);
        RegisterValue(_grainResponse);
        RegisterValue(_cabIntensity);
        RegisterValue(_lensIntensity);
        RegisterValue(_lensScale);
        RegisterValue(_mblurIntensity);
        RegisterValue(_mblurClamp);
        RegisterValue(_paniniDistance);
        RegisterValue(_paniniCrop);
        RegisterValue(_splitBalance);
        RegisterValue(_smhShadowsWeight);
        RegisterValue(_smhMidtonesWeight);
        RegisterValue(_smhHighlightsWeight);
        RegisterValue(_lggLiftWeight);
        RegisterValue(_lggGammaWeight);
        RegisterValue(_lggGainWeight);
        RegisterValue(_mixRR);
        RegisterValue(_mixRG);
        RegisterValue(_mixRB);
        RegisterValue(_mixGR);
        RegisterValue(_mixGG);
        RegisterValue(_mixGB);
        RegisterValue(_mixBR);
        RegisterValue(_mixBG);
        RegisterValue(_mixBB);
        RegisterValue(_fogDensity);
        RegisterValue(_fogStart);
        RegisterValue(_fogEnd);
        // Dropdown indices are clamped before they are stored. The DoF and fog choices trigger a
        // full Refresh for row visibility, while tonemap and grain only update their own label.
        HookDropdown(_tonemapDropdown, TonemapNames, v => { Edit("tmMode", () => _settings.TonemapMode = Mathf.Clamp(v, 0, 2)); RefreshTonemapLabel(); });
        HookDropdown(_dofModeDropdown, new[] {
            ModelViewLocalization.Get("model_editor.postprocess.dof_mode.gaussian", "Gaussian"),
            ModelViewLocalization.Get("model_editor.postprocess.dof_mode.bokeh", "Bokeh"),
        }, v => { Edit("dofMode", () => _settings.DofMode = Mathf.Clamp(v, 0, 1)); Refresh(); });
        HookDropdown(_grainTypeDropdown, GrainNames, v => { Edit("grainType", () => _settings.GrainType = Mathf.Clamp(v, 0, 9)); RefreshGrainLabel(); });
        HookDropdown(_fogModeDropdown, FogModeNames, v => { Edit("fogMode", () => _settings.FogMode = Mathf.Clamp(v, 0, 2)); Refresh(); });
        // Widgets are filled from the stored settings first, and then the same settings are pushed
        // into the profile.
        Refresh();
        ApplySceneStartup();
    }

    /// <summary>
    /// Replaces whatever options the dropdown was authored with by the given names, so index i
    /// means value i. Selections made while _refreshing is set are ignored.
    /// </summary>
    void HookDropdown(TMP_Dropdown dd, string[] names, Action<int> pick) {
        if (dd == null) {
            return;
        }
        dd.ClearOptions();
        dd.AddOptions(new List<string>(names));
        dd.onValueChanged.AddListener(v => {
            if (!_refreshing) {
                pick(v);
            }
        });
    }

    /// <summary>Applies the persisted post-processing settings to the volume profile.</summary>
    public void ApplySceneStartup() {
        // The method resolves the settings itself, so it does not depend on Awake having filled
        // the field first.
        if (_settings == null) {
            _settings = EditorServices.Get<SceneSettings>();
        }
        if (_profile != null && _settings != null) {
            PostFxApplier.Apply(_profile, _settings);
        }
    }

    /// <summary>
    /// Binding ignores the context and redraws every widget from the shared settings.
    /// </summary>
    public override void Bind(InspectorContext ctx) => Refresh();

    /// <summary>
    /// The handler reads t.isOn at the moment Edit applies, rather than the event argument, and it
    /// does nothing while Refresh is running.
    /// </summary>
    void Hook(Toggle t, string key, Action<bool> set) {
        if (t != null) {
            t.onValueChanged.AddListener(_ => { if (!_refreshing) Edit(key, () => set(t.isOn)); });
        }
    }

    /// <summary>
    /// Hooks an *effect* enable toggle. Besides persisting its own flag, turning an effect on
    /// also raises the master flag and toggle, and requests post-processing on the camera
    /// (see <see cref="ApplyCameraPostFlag"/>).
    /// </summary>
    void HookEffect(Toggle t, string key, Action<bool> set) {
        if (t == null) {
            return;
        }
        t.onValueChanged.AddListener(_ => {
            if (_refreshing) {
                return;
            }
            // The effect flag and PostEnabled are written in the same apply action, so both
            // changes fall inside a single Edit step.
            Edit(key, () => { set(t.isOn); if (t.isOn) { _settings.PostEnabled = true; } });
            if (t.isOn) {
                // The master toggle is set without notification, so its own listeners do not run a
                // second Edit or a duplicate camera request.
                SetToggle(_masterToggle, true);
                ApplyCameraPostFlag(true);
            }
        });
    }

    /// <summary>Requests post-processing on the attached camera. It is only ever raised, never
    /// dropped when the stack goes off.</summary>
    static void ApplyCameraPostFlag(bool on) {
        // A false argument returns before anything happens, so this method can only ever turn
        // camera post-processing on.
        if (!on) {
            return;
        }
        var camCtrl = EditorServices.Get<ModelCameraController>();
        if (camCtrl != null) {
            camCtrl.RequestPostProcessing(true);
        }
    }
    /// <summary>
    /// After the edit, the slider's readout text is refreshed from its new value.
    /// </summary>
    void Hook(Slider s, string key, Action<float> set) {
        if (s != null) {
            s.onValueChanged.AddListener(_ => { if (!_refreshing) { Edit(key, () => set(s.value)); UpdateValue(s); } });
        }
    }

    /// <summary>
    /// No Refresh is needed afterwards, because every Edit ends with RefreshTonemapLabel. For
    /// example, mode 2 wraps to 0 and the label and dropdown follow.
    /// </summary>
    void CycleTonemap() {
        if (_refreshing) {
            return;
        }
        Edit("tmMode", () => _settings.TonemapMode = (_settings.TonemapMode + 1) % 3);
    }

    /// <summary>Applies an edit, re-drives the live profile, and records it as an undo step under the given key.</summary>
    void Edit(string key, Action apply) {
        if (_settings == null) {
            return;
        }
        // The settings and profile are copied into locals, so the restore closure keeps using
        // these same instances even if the fields are reassigned later.
        var s = _settings;
        var profile = _profile;
        // Undo and redo hand back a captured PostState, which is written into the settings before
        // the profile is re-driven, so the scene matches the restored values.
        Action<PostState> restore = state => {
            state.ApplyTo(s);
            PostFxApplier.Apply(profile, s);
        };
        // The snapshot function is passed to EditScope alongside the restore callback and the
        // apply action. A null undo stack is passed when no editor is available.
        EditScope.Run(_editor != null ? _editor.Undo : null, s, key,
            () => PostState.Capture(s), restore, () => {
                apply();
                PostFxApplier.Apply(profile, s);
                // This runs after every edit so the tonemap label and dropdown stay in step even
                // when the change came from the cycle button.
                RefreshTonemapLabel();
            }, null);
    }

    /// <summary>
    /// Copies every stored value back into its widget. The order within the method does not matter,
    /// because all writes use the WithoutNotify setters.
    /// </summary>
    void Refresh() {
        if (_settings == null) {
            return;
        }
        // This suppresses every guarded listener until the flag is cleared at the end of the
        // method.
        _refreshing = true;
        SetToggle(_masterToggle, _settings.PostEnabled);
        SetToggle(_bloomToggle, _settings.BloomEnabled);
        SetSlider(_bloomIntensity, _settings.BloomIntensity);
        SetSlider(_bloomThreshold, _settings.BloomThreshold);
        SetToggle(_wbToggle, _settings.WhiteBalanceEnabled);
        SetSlider(_wbTemperature, _settings.WhiteBalanceTemperature);
        SetSlider(_wbTint, _settings.WhiteBalanceTint);
        SetToggle(_colorToggle, _settings.ColorAdjustmentsEnabled);
        SetSlider(_postExposure, _settings.ColorPostExposure);
        SetSlider(_contrast, _settings.ColorContrast);
        SetSlider(_saturation, _settings.ColorSaturation);
        SetSlider(_hueShift, _settings.ColorHueShift);
        SetToggle(_tonemapToggle, _settings.TonemappingEnabled);
        SetSlider(_bloomScatter, _settings.BloomScatter);
        SetSlider(_bloomClamp, _settings.BloomClamp);
        SetSlider(_bloomDirt, _settings.BloomDirtIntensity);
        SetSlider(_colorFilterIntensity, _settings.ColorFilterIntensity);
        // Colour pickers are given the stored colour through Init rather than through a notifying
        // setter.
        if (_colorFilterPicker != null) {
            _colorFilterPicker.Init(_settings.ColorFilter);
        }
        if (_bloomTintPicker != null) {
            _bloomTintPicker.Init(_settings.BloomTint);
        }
        SetToggle(_vignetteToggle, _settings.VignetteEnabled);
        SetSlider(_vignetteIntensity, _settings.VignetteIntensity);
        SetSlider(_vignetteSmoothness, _settings.VignetteSmoothness);
        SetToggle(_vignetteRounded, _settings.VignetteRounded);
        if (_vignetteColorPicker != null) {
            _vignetteColorPicker.Init(_settings.VignetteColor);
        }
        SetToggle(_dofToggle, _settings.DofEnabled);
        SetSlider(_dofGaussStart, _settings.DofGaussStart);
        SetSlider(_dofGaussEnd, _settings.DofGaussEnd);
        SetSlider(_dofGaussRadius, _settings.DofGaussMaxRadius);
        SetSlider(_dofFocusDistance, _settings.DofFocusDistance);
        SetSlider(_dofFocalLength, _settings.DofFocalLength);
        SetSlider(_dofAperture, _settings.DofAperture);
        SetToggle(_grainToggle, _settings.GrainEnabled);
        SetSlider(_grainIntensity, _settings.GrainIntensity);
        SetSlider(_grainResponse, _settings.GrainResponse);
        SetToggle(_cabToggle, _settings.ChromAbEnabled);
        SetSlider(_cabIntensity, _settings.ChromAbIntensity);
        SetToggle(_lensToggle, _settings.LensDistortionEnabled);
        SetSlider(_lensIntensity, _settings.LensDistortionIntensity);
        SetSlider(_lensScale, _settings.LensDistortionScale);
        SetToggle(_mblurToggle, _settings.MotionBlurEnabled);
        SetSlider(_mblurIntensity, _settings.MotionBlurIntensity);
        SetSlider(_mblurClamp, _settings.MotionBlurClamp);
        SetToggle(_paniniToggle, _settings.PaniniEnabled);
        SetSlider(_paniniDistance, _settings.PaniniDistance);
        SetSlider(_paniniCrop, _settings.PaniniCrop);
        SetToggle(_splitToggle, _settings.SplitToningEnabled);
        if (_splitShadowsPicker != null) {
            _splitShadowsPicker.Init(_settings.SplitShadows);
        }
        if (_splitHighlightsPicker != null) {
            _splitHighlightsPicker.Init(_settings.SplitHighlights);
        }
        SetSlider(_splitBalance, _settings.SplitBalance);
        SetToggle(_smhToggle, _settings.SmhEnabled);
        if (_smhShadowsPicker != null) {
            _smhShadowsPicker.Init(_settings.SmhShadows);
        }
        SetSlider(_smhShadowsWeight, _settings.SmhShadowsWeight);
        if (_smhMidtonesPicker != null) {
            _smhMidtonesPicker.Init(_settings.SmhMidtones);
        }
        SetSlider(_smhMidtonesWeight, _settings.SmhMidtonesWeight);
        if (_smhHighlightsPicker != null) {
            _smhHighlightsPicker.Init(_settings.SmhHighlights);
        }
        SetSlider(_smhHighlightsWeight, _settings.SmhHighlightsWeight);
        SetToggle(_lggToggle, _settings.LggEnabled);
        if (_lggLiftPicker != null) {
            _lggLiftPicker.Init(_settings.LggLift);
        }
        SetSlider(_lggLiftWeight, _settings.LggLiftWeight);
        if (_lggGammaPicker != null) {
            _lggGammaPicker.Init(_settings.LggGamma);
        }
        SetSlider(_lggGammaWeight, _settings.LggGammaWeight);
        if (_lggGainPicker != null) {
            _lggGainPicker.Init(_settings.LggGain);
        }
        SetSlider(_lggGainWeight, _settings.LggGainWeight);
        SetToggle(_mixerToggle, _settings.MixerEnabled);
        SetSlider(_mixRR, _settings.MixRedR); SetSlider(_mixRG, _settings.MixRedG); SetSlider(_mixRB, _settings.MixRedB);
        SetSlider(_mixGR, _settings.MixGreenR); SetSlider(_mixGG, _settings.MixGreenG); SetSlider(_mixGB, _settings.MixGreenB);
        SetSlider(_mixBR, _settings.MixBlueR); SetSlider(_mixBG, _settings.MixBlueG); SetSlider(_mixBB, _settings.MixBlueB);
        SetToggle(_fogToggle, _settings.FogEnabled);
        if (_fogColorPicker != null) {
            _fogColorPicker.Init(_settings.FogColor);
        }
        SetSlider(_fogDensity, _settings.FogDensity);
        SetSlider(_fogStart, _settings.FogStart);
        SetSlider(_fogEnd, _settings.FogEnd);
        // Readouts are rewritten in one pass after all sliders hold their final values. The
        // per-slider path only runs for user edits.
        UpdateAllValues();
        RefreshTonemapLabel();
        RefreshGrainLabel();
        RefreshDofModeLabel();
        RefreshFogModeLabel();
        // Row visibility is decided last, from the DoF mode, the fog mode and the dirt texture now
        // in the settings.
        UpdateConditionalRows();
        _refreshing = false;
    }

    /// <summary>
    /// There are ten entries, matching the modulo 10 cycle and the 0 to 9 clamps used for
    /// GrainType.
    /// </summary>
    static string[] GrainNames => new[] {
        ModelViewLocalization.Get("model_editor.postprocess.grain.thin_1", "Thin 1"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.thin_2", "Thin 2"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_1", "Medium 1"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_2", "Medium 2"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_3", "Medium 3"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_4", "Medium 4"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_5", "Medium 5"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.medium_6", "Medium 6"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.large_1", "Large 1"),
        ModelViewLocalization.Get("model_editor.postprocess.grain.large_2", "Large 2"),
    };

    /// <summary>
    /// There are three entries indexed by FogMode. Index 0 is the only mode that shows the start
    /// and end rows.
    /// </summary>
    static string[] FogModeNames => new[] {
        ModelViewLocalization.Get("model_editor.postprocess.fog_mode.linear", "Linear"),
        ModelViewLocalization.Get("model_editor.postprocess.fog_mode.exp", "Exp"),
        ModelViewLocalization.Get("model_editor.postprocess.fog_mode.exp2", "Exp²"),
    };

    /// <summary>
    /// Updates both the text label and the dropdown, so either control can be used to change the
    /// grain type.
    /// </summary>
    void RefreshGrainLabel() {
        if (_grainTypeLabel != null) {
            var names = GrainNames;
            // Out-of-range values are clamped into the array. For example, a stored 12 shows the
            // last name and a negative value shows the first.
            _grainTypeLabel.text = names[Mathf.Clamp(_settings.GrainType, 0, names.Length - 1)];
        }
        if (_grainTypeDropdown != null) {
            // The dropdown is set without notification so its listener does not fire another Edit.
            _grainTypeDropdown.SetValueWithoutNotify(Mathf.Clamp(_settings.GrainType, 0, 9));
        }
    }

    void RefreshDofModeLabel() {
        if (_dofModeLabel != null) {
            // Only a DofMode of exactly 1 shows the Bokeh label, and any other value shows
            // Gaussian. The dropdown below clamps to 0 to 1 instead.
            _dofModeLabel.text = _settings.DofMode == 1
                ? ModelViewLocalization.Get("model_editor.postprocess.dof_mode.bokeh", "Bokeh")
                : ModelViewLocalization.Get("model_editor.postprocess.dof_mode.gaussian", "Gaussian");
        }
        if (_dofModeDropdown != null) {
            _dofModeDropdown.SetValueWithoutNotify(Mathf.Clamp(_settings.DofMode, 0, 1));
        }
    }

    void RefreshFogModeLabel() {
        if (_fogModeLabel != null) {
            _fogModeLabel.text = FogModeNames[Mathf.Clamp(_settings.FogMode, 0, 2)];
        }
        if (_fogModeDropdown != null) {
            _fogModeDropdown.SetValueWithoutNotify(Mathf.Clamp(_settings.FogMode, 0, 2));
        }
    }

    /// <summary>
    /// A row is the slider's parent GameObject. Hiding it hides the slider together with its
    /// caption and readout.
    /// </summary>
    void UpdateConditionalRows() {
        // The bloom dirt row is handled before the settings null check and is hidden when the
        // settings are missing. It is shown only when a dirt texture is assigned.
        if (_bloomDirt != null && _bloomDirt.transform.parent != null) {
            bool hasDirt = _settings != null && _settings.BloomDirtTexture != null;
            var row = _bloomDirt.transform.parent.gameObject;
            if (row.activeSelf != hasDirt) {
                row.SetActive(hasDirt);
            }
        }
        if (_settings == null) {
            return;
        }
        // Mode 0 shows the Gaussian start, end and radius rows. Every other value shows the focus
        // distance, focal length and aperture rows.
        bool dofGaussian = _settings.DofMode == 0;
        SetRowActive(_dofGaussStart, dofGaussian);
        SetRowActive(_dofGaussEnd, dofGaussian);
        SetRowActive(_dofGaussRadius, dofGaussian);
        SetRowActive(_dofFocusDistance, !dofGaussian);
        SetRowActive(_dofFocalLength, !dofGaussian);
        SetRowActive(_dofAperture, !dofGaussian);
        // Linear fog (mode 0) shows the start and end rows. Exp and Exp² show the density row
        // instead.
        bool fogLinear = _settings.FogMode == 0;
        SetRowActive(_fogStart, fogLinear);
        SetRowActive(_fogEnd, fogLinear);
        SetRowActive(_fogDensity, !fogLinear);
    }

    /// <summary>
    /// SetActive is called only when the state actually changes, so repeated refreshes leave rows
    /// that are already correct untouched.
    /// </summary>
    static void SetRowActive(Slider s, bool active) {
        if (s != null && s.transform.parent != null) {
            var row = s.transform.parent.gameObject;
            if (row.activeSelf != active) {
                row.SetActive(active);
            }
        }
    }

    void RefreshTonemapLabel() {
        if (_tonemapLabel != null) {
            var names = TonemapNames;
            // The value is clamped like the grain label, so a stored 5 shows the last name.
            _tonemapLabel.text = names[Mathf.Clamp(_settings.TonemapMode, 0, names.Length - 1)];
        }
        if (_tonemapDropdown != null) {
            _tonemapDropdown.SetValueWithoutNotify(Mathf.Clamp(_settings.TonemapMode, 0, 2));
        }
    }

    /// <summary>
    /// This also turns off whole-number snapping, so every ranged slider can hold fractional values
    /// such as 0.3 fog density.
    /// </summary>
    static void SetRange(Slider s, float min, float max) {
        if (s != null) {
            s.minValue = min;
            s.maxValue = max;
            s.wholeNumbers = false;
        }
    }

    /// <summary>
    /// The value changes without firing onValueChanged, although Unity still clamps it to the
    /// slider's range.
    /// </summary>
    static void SetSlider(Slider s, float v) {
        if (s != null) {
            s.SetValueWithoutNotify(v);
        }
    }

    static void SetToggle(Toggle t, bool v) {
        if (t != null) {
            t.SetIsOnWithoutNotify(v);
        }
    }

    /// <summary>
    /// Maps each slider to the text that shows its number. Sliders without a readout are left out
    /// and skipped by the update methods.
    /// </summary>
    readonly Dictionary<Slider, TMP_Text> _values = new Dictionary<Slider, TMP_Text>();

    void RegisterValue(Slider s) {
        if (s == null || s.transform.parent == null) {
            return;
        }
        // The search includes inactive children. The second TMP_Text found under the row is taken
        // as the readout and switched on, and the first is skipped. A row with fewer than two
        // texts gets no readout.
        var texts = s.transform.parent.GetComponentsInChildren<TMP_Text>(true);
        if (texts.Length > 1) {
            texts[1].gameObject.SetActive(true);
            _values[s] = texts[1];
        }
    }

    void UpdateValue(Slider s) {
        if (s != null && _values.TryGetValue(s, out var t) && t != null) {
            // The format keeps up to two decimals and drops trailing zeros. For example, 1.2345
            // becomes "1.23", 0.5 becomes "0.5" and 2 becomes "2".
            t.text = s.value.ToString("0.##");
        }
    }

    void UpdateAllValues() {
        // Every registered readout is rewritten from its slider's current value, using the same
        // format as UpdateValue.
        foreach (var kv in _values) {
            if (kv.Value != null) {
                kv.Value.text = kv.Key.value.ToString("0.##");
            }
        }
    }
}
