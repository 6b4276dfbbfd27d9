using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Inspector section for a selected scene light. It holds Intensity / Range sliders, a Shadows toggle,
// a Type dropdown and cycle button, and a Color picker. All edits go through EditScope (per-control
// undo). It binds against the live scene Light, never a model transform.
public class LightSection : InspectorSection
{
  [SerializeField] private RuntimeModelIo _editor;
  [SerializeField] private Slider _intensity;
  [SerializeField] private TMP_Text _intensityValue;
  [SerializeField] private Slider _range;
  [SerializeField] private TMP_Text _rangeValue;
  [SerializeField] private Toggle _shadows;
  [SerializeField] private TMP_Text _typeLabel;
  [SerializeField] private Button _typeCycle;
  [SerializeField] private TMP_Dropdown _typeDropdown;
  [SerializeField] private ColorPickerHSV _colorPicker;

  private Light _light;
  private bool _hooked;

  public override bool AppliesTo(InspectorContext ctx) =>
      ctx.IsSelection && ctx.Primary != null && ctx.Primary.GetComponent<Light>() != null;

  protected override void Awake()
  {
    base.Awake();
    if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
    // Listeners are added once only. A second pass would run every control change through Edit
    // twice.
    if (_hooked) return;
    _hooked = true;
    // Each slider or toggle change becomes its own undo step, keyed per control.
    if (_intensity != null) _intensity.onValueChanged.AddListener(v => Edit("intensity", () => _light.intensity = v));
    if (_range != null) _range.onValueChanged.AddListener(v => Edit("range", () => _light.range = v));
    // Turning shadows on always sets Soft. A light with Hard shadows shows as on, but toggling it
    // off and on again leaves it Soft.
    if (_shadows != null) _shadows.onValueChanged.AddListener(v => Edit("shadows", () => _light.shadows = v ? LightShadows.Soft : LightShadows.None));
    if (_typeCycle != null) _typeCycle.onClick.AddListener(() => Edit("type", CycleTypeCore));
    if (_typeDropdown != null)
    {
      _typeDropdown.ClearOptions();
      _typeDropdown.AddOptions(new System.Collections.Generic.List<string>
      {
        TypeLabel(LightType.Directional), TypeLabel(LightType.Point), TypeLabel(LightType.Spot)
      });
      _typeDropdown.onValueChanged.AddListener(OnTypePicked);
    }
    if (_colorPicker != null) _colorPicker.ColorChanged += OnColorPicked;
  }

  private void OnColorPicked(Color c) => Edit("color", () => _light.color = c);

  public override void Bind(InspectorContext ctx)
  {
    _light = ctx.Primary != null ? ctx.Primary.GetComponent<Light>() : null;
    if (_light == null) return;
    // The WithoutNotify setters keep binding from firing the listeners, which would record an undo
    // step just for selecting the light.
    if (_intensity != null) _intensity.SetValueWithoutNotify(_light.intensity);
    if (_range != null) _range.SetValueWithoutNotify(_light.range);
    if (_shadows != null) _shadows.SetIsOnWithoutNotify(_light.shadows != LightShadows.None);
    if (_typeLabel != null) _typeLabel.text = TypeLabel(_light.type);
    if (_typeDropdown != null) _typeDropdown.SetValueWithoutNotify(DropdownIndex(_light.type));
    if (_colorPicker != null) _colorPicker.Init(_light.color);
    RefreshLabels();
  }

  // Uniform edit shim: every undoable change to the LIGHT goes through EditScope.Run.
  private void Edit(string key, Action apply)
  {
    if (_light == null) return;
    // The undo capture and apply lambdas keep this light even if a later Bind points _light at
    // another selection.
    var l = _light;
    EditScope.Run(_editor != null ? _editor.Undo : null, l, key,
        () => LightState.Capture(l), s => s.ApplyTo(l), apply, null);
    if (key == "type")
    {
      // The dropdown is set without notify so OnTypePicked is not re-entered and no second type
      // edit is recorded.
      if (_typeLabel != null) _typeLabel.text = TypeLabel(_light.type);
      if (_typeDropdown != null) _typeDropdown.SetValueWithoutNotify(DropdownIndex(_light.type));
      ApplyTypeVisuals();
    }
    RefreshLabels();
  }

  // Dropdown pick: set the type directly (no wrap-around step through the middle option), undoably.
  private void OnTypePicked(int index)
  {
    if (_light == null) return;
    // Index 0 and any index outside 0..2 map to Directional.
    var want = index switch { 2 => LightType.Spot, 1 => LightType.Point, _ => LightType.Directional };
    // Picking the type the light already has records no undo step.
    if (_light.type == want) return;
    Edit("type", () => { _light.type = want; ApplyTypeVisuals(); });
  }

  // Cycle button: steps Directional -> Point -> Spot -> Directional.
  private void CycleTypeCore()
  {
    _light.type = _light.type == LightType.Directional ? LightType.Point
        : _light.type == LightType.Point ? LightType.Spot : LightType.Directional;
    ApplyTypeVisuals();
  }

  private void ApplyTypeVisuals()
  {
    // Prefer the scene controller; without one, refresh the aim gizmo directly.
    var ctrl = EditorServices.Get<SceneObjectController>();
    if (ctrl != null) ctrl.RefreshLightVisuals(_light.gameObject);
    else LightDirectionGizmo.Attach(_light.gameObject);
  }

  // Must mirror the option ORDER built in Awake (Directional=0, Point=1, Spot=2).
  private static int DropdownIndex(LightType t) => t switch
  {
    LightType.Point => 1,
    LightType.Spot => 2,
    _ => 0
  };

  private static string TypeLabel(LightType type) => type switch
  {
    LightType.Point => ModelViewLocalization.Get("model_editor.light.type.point", "Point"),
    LightType.Spot => ModelViewLocalization.Get("model_editor.light.type.spot", "Spot"),
    LightType.Directional => ModelViewLocalization.Get("model_editor.light.type.directional", "Directional"),
    _ => type.ToString()
  };

  // Numeric readouts beside the sliders.
  private void RefreshLabels()
  {
    // For example, 1.5 shows as "1.5", 2 as "2", and 1.234 as "1.23". The range readout keeps one
    // decimal.
    if (_intensityValue != null && _intensity != null) _intensityValue.text = _intensity.value.ToString("0.##");
    if (_rangeValue != null && _range != null) _rangeValue.text = _range.value.ToString("0.#");
  }
}
