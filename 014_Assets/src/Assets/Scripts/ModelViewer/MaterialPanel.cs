/*
 * Connects the material-editing controls of a Unity UI panel to a ModelInspector. Each slider,
 * colour picker, toggle, dropdown and slot-list handler passes its value or selection to an
 * inspector setter, and Repopulate reads every value back into the controls. Repopulate runs on
 * enable, on the inspector's Rebound event, and after a shader change or a texture upload, clear
 * or pick. Texture maps are filled in two ways: uploading an image through WebFilePicker, which
 * hands the bytes to the inspector and stores the returned id in the base, normal or emission map,
 * or arming a thumbnail and receiving a texture id through the static TexturePickBridge.Assign
 * hook. Slider readout labels are collected at enable time, and when several slots are selected,
 * Repopulate marks the controls whose values differ after the readouts are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.UI;

// Editor "Materials" tab. Tier 1 always shown; Tier 2 is behind its own Shader mode control.
public class MaterialPanel : MonoBehaviour
{
    /// <summary>
    /// Source and target for every material value. When it is neither assigned in the Inspector nor
    /// found in EditorServices on enable, the panel subscribes to nothing and never repopulates.
    /// </summary>
    [SerializeField] private ModelInspector _inspector;
    /// <summary>
    /// Repopulate activates or deactivates this to match whether the inspector has a selection, so
    /// the panel contents hide when nothing is selected.
    /// </summary>
    [SerializeField] private GameObject _panelRoot;
    /// <summary>
    /// Lists material slots, each with a thumbnail and colour swatch. Plain clicks go to OnSlot and
    /// modified clicks go to OnSlotModified for multi-selection.
    /// </summary>
    [SerializeField] private ModelViewOptionList _slotList;
    [SerializeField] private ColorPickerHSV _baseColorPicker;
    [SerializeField] private Slider _metallicSlider;
    [SerializeField] private Slider _smoothnessSlider;
    [SerializeField] private Slider _cutoffSlider;

    [Header("Tier-1 params")]
    [SerializeField] private Button _surfaceModeButton;
    /// <summary>
    /// Two controls set one value: the dropdown picks a mode directly and _surfaceModeButton cycles
    /// through the modes. Both end in OnSurfaceSelected.
    /// </summary>
    [SerializeField] private TMPro.TMP_Dropdown _surfaceDropdown;
    [SerializeField] private TMPro.TMP_Text _surfaceModeLabel;
    [SerializeField] private Slider _opacitySlider;
    [SerializeField] private Toggle _doubleSidedToggle;
    [SerializeField] private ColorPickerHSV _emissionColorPicker;
    [SerializeField] private Slider _emissionIntensitySlider;
    [SerializeField] private Slider _normalScaleSlider;
    [SerializeField] private Slider _occlusionSlider;
    [SerializeField] private Slider _tilingXSlider;
    [SerializeField] private Slider _tilingYSlider;

    [Header("Tier-2 shader")]
    [SerializeField] private Button _shaderModeButton;
    [SerializeField] private TMPro.TMP_Dropdown _shaderDropdown;
    [SerializeField] private TMPro.TMP_Text _shaderModeLabel;

    [Header("Texture slots")]
    [SerializeField] private RawImage _baseMapThumb;
    [SerializeField] private Button _baseMapUpload;
    [SerializeField] private Button _baseMapClear;
    [SerializeField] private RawImage _normalMapThumb;
    [SerializeField] private Button _normalMapUpload;
    [SerializeField] private Button _normalMapClear;
    [SerializeField] private RawImage _emissionMapThumb;
    [SerializeField] private Button _emissionMapUpload;
    [SerializeField] private Button _emissionMapClear;
    [Tooltip("Optional: buttons on each map thumbnail — click to TARGET that slot for a Project-tab 'Use' pick.")]
    [SerializeField] private Button _baseMapThumbButton;
    [SerializeField] private Button _normalMapThumbButton;
    [SerializeField] private Button _emissionMapThumbButton;
    private int _pickSlot = -1; // -1 none, else TargetSlot id (0 base, 1 normal, 2 emission)

    /// <summary>
    /// Whether the previous Repopulate saw a selection. Repopulate uses it to ask the
    /// InspectorPanel for a refresh only when this changes, not on every rebuild.
    /// </summary>
    private bool _lastHadSelection;
    /// <summary>
    /// True only while Repopulate writes values back. The slot, value and mode handlers return
    /// early while it is set; the upload, clear and target handlers do not check it.
    /// </summary>
    private bool _uiLock;
    private InspectorPanel _inspectorPanel;

    /// <summary>
    /// Rebuilt on each access, so the localized text is read at call time. Indexes 0, 1 and 2 are
    /// the surface mode integers used with the inspector (opaque, transparent, cutout).
    /// </summary>
    private static string[] SurfaceNames => new[] { ModelViewLocalization.Get("model_editor.material.surface_opaque", "Opaque"), ModelViewLocalization.Get("model_editor.material.surface_transparent", "Transparent"), ModelViewLocalization.Get("model_editor.material.surface_cutout", "Cutout") };
    /// <summary>
    /// Index 0 or 1 is the shader mode integer. SetShaderLabel and the dropdown both rely on this
    /// two-entry order.
    /// </summary>
    private static string[] ShaderNames => new[] { ModelViewLocalization.Get("model_editor.material.shader_pbr", "PBR"), ModelViewLocalization.Get("model_editor.material.shader_toon", "Toon") };

    /// <summary>
    /// False when the inspector is missing, nothing is selected, or the selection reports a null or
    /// empty list of slot names.
    /// </summary>
    public bool HasMaterials
    {
        get
        {
            if (_inspector == null || !_inspector.HasSelection) return false;
            var names = _inspector.SlotNames();
            return names != null && names.Count > 0;
        }
    }

    private void OnEnable()
    {
        // Serialized references take priority. Services are the fallback, looked up on each enable
        // while the field is still unset.
        if (_inspector == null)
            _inspector = EditorServices.Get<ModelInspector>();

        if (_inspectorPanel == null)
            _inspectorPanel = EditorServices.Get<InspectorPanel>();

        // Without an inspector, no handlers, ranges or readouts are set up and the controls are
        // left as they are.
        if (_inspector == null)
            return;

        _inspector.Rebound += Repopulate;

        if (_slotList != null)
            _slotList.SelectionChanged += OnSlot;

        if (_slotList != null)
            _slotList.ClickedModified += OnSlotModified;

        if (_baseColorPicker != null)
            _baseColorPicker.ColorChanged += OnBaseColor;

        if (_metallicSlider != null)
            _metallicSlider.onValueChanged.AddListener(OnMetallic);

        if (_smoothnessSlider != null)
            _smoothnessSlider.onValueChanged.AddListener(OnSmoothness);

        if (_cutoffSlider != null)
            _cutoffSlider.onValueChanged.AddListener(OnCutoff);

        if (_opacitySlider != null)
            _opacitySlider.onValueChanged.AddListener(OnOpacity);

        if (_emissionColorPicker != null)
            _emissionColorPicker.ColorChanged += OnEmissionColor;

        if (_emissionIntensitySlider != null)
            _emissionIntensitySlider.onValueChanged.AddListener(OnEmissionIntensity);

        if (_normalScaleSlider != null)
            _normalScaleSlider.onValueChanged.AddListener(OnNormalScale);

        if (_occlusionSlider != null)
            _occlusionSlider.onValueChanged.AddListener(OnOcclusion);

        if (_tilingXSlider != null)
            _tilingXSlider.onValueChanged.AddListener(OnTilingX);

        if (_tilingYSlider != null)
            _tilingYSlider.onValueChanged.AddListener(OnTilingY);

        if (_doubleSidedToggle != null)
            _doubleSidedToggle.onValueChanged.AddListener(OnDoubleSided);

        if (_surfaceModeButton != null)
            _surfaceModeButton.onClick.AddListener(OnSurfaceCycle);

        if (_surfaceDropdown != null)
        {
            // Options are cleared before adding because this runs on every enable; without the
            // clear, each re-enable would append another copy of the localized names.
            _surfaceDropdown.ClearOptions();
            _surfaceDropdown.AddOptions(new List<string>(SurfaceNames));
            _surfaceDropdown.onValueChanged.AddListener(OnSurfaceSelected);
        }

        if (_shaderDropdown != null)
        {
            _shaderDropdown.ClearOptions();
            _shaderDropdown.AddOptions(new List<string>(ShaderNames));
            _shaderDropdown.onValueChanged.AddListener(OnShaderSelected);
        }

        if (_shaderModeButton != null)
            _shaderModeButton.onClick.AddListener(OnShaderCycle);

        WebFilePicker.Mark(_baseMapUpload, WebFilePicker.Kind.Texture);
        WebFilePicker.Mark(_normalMapUpload, WebFilePicker.Kind.Texture);
        WebFilePicker.Mark(_emissionMapUpload, WebFilePicker.Kind.Texture);

        if (_baseMapUpload != null)
            _baseMapUpload.onClick.AddListener(OnUploadBase);

        if (_baseMapClear != null)
            _baseMapClear.onClick.AddListener(OnClearBase);

        if (_normalMapUpload != null)
            _normalMapUpload.onClick.AddListener(OnUploadNormal);

        if (_normalMapClear != null)
            _normalMapClear.onClick.AddListener(OnClearNormal);

        if (_emissionMapUpload != null)
            _emissionMapUpload.onClick.AddListener(OnUploadEmission);

        if (_emissionMapClear != null)
            _emissionMapClear.onClick.AddListener(OnClearEmission);

        if (_baseMapThumbButton != null)
            _baseMapThumbButton.onClick.AddListener(OnTargetBase);

        if (_normalMapThumbButton != null)
            _normalMapThumbButton.onClick.AddListener(OnTargetNormal);

        if (_emissionMapThumbButton != null)
            _emissionMapThumbButton.onClick.AddListener(OnTargetEmission);

        // Makes this panel the single receiver of texture picks from the Project tab, replacing
        // any previous handler. OnDisable clears the hook only if it still points here.
        TexturePickBridge.Assign = OnAssignPickedTexture;

        // Ranges are set before Repopulate so the values it writes fall within them. A Unity
        // Slider clamps values outside its range, so an emission intensity of 12 would show as 10.
        SetRange(_metallicSlider, 0f, 1f);
        SetRange(_smoothnessSlider, 0f, 1f);
        SetRange(_cutoffSlider, 0f, 1f);
        SetRange(_opacitySlider, 0f, 1f);
        SetRange(_emissionIntensitySlider, 0f, 10f);
        SetRange(_normalScaleSlider, 0f, 2f);
        SetRange(_occlusionSlider, 0f, 1f);
        SetRange(_tilingXSlider, 0.1f, 10f);
        SetRange(_tilingYSlider, 0.1f, 10f);

        // Readout labels are registered before Repopulate, because UpdateAllValues only reaches
        // sliders already in _values.
        RegisterValue(_metallicSlider);
        RegisterValue(_smoothnessSlider);
        RegisterValue(_cutoffSlider);
        RegisterValue(_opacitySlider);
        RegisterValue(_emissionIntensitySlider);
        RegisterValue(_normalScaleSlider);
        RegisterValue(_occlusionSlider);
        RegisterValue(_tilingXSlider);
        RegisterValue(_tilingYSlider);

        // Syncs the controls with the current selection immediately instead of waiting for the
        // next Rebound.
        Repopulate();
    }

    private void OnDisable()
    {
        // Undoes the subscriptions listed below, so a disabled panel stops reacting to inspector
        // rebinds and to these controls.
        if (_inspector != null)
            _inspector.Rebound -= Repopulate;

        if (_slotList != null)
            _slotList.SelectionChanged -= OnSlot;

        if (_slotList != null)
            _slotList.ClickedModified -= OnSlotModified;

        if (_baseColorPicker != null)
            _baseColorPicker.ColorChanged -= OnBaseColor;

        if (_metallicSlider != null)
            _metallicSlider.onValueChanged.RemoveListener(OnMetallic);

        if (_smoothnessSlider != null)
            _smoothnessSlider.onValueChanged.RemoveListener(OnSmoothness);

        if (_cutoffSlider != null)
            _cutoffSlider.onValueChanged.RemoveListener(OnCutoff);

        if (_opacitySlider != null)
            _opacitySlider.onValueChanged.RemoveListener(OnOpacity);

        if (_emissionColorPicker != null)
            _emissionColorPicker.ColorChanged -= OnEmissionColor;

        if (_emissionIntensitySlider != null)
            _emissionIntensitySlider.onValueChanged.RemoveListener(OnEmissionIntensity);

        if (_normalScaleSlider != null)
            _normalScaleSlider.onValueChanged.RemoveListener(OnNormalScale);

        if (_occlusionSlider != null)
            _occlusionSlider.onValueChanged.RemoveListener(OnOcclusion);

        if (_tilingXSlider != null)
            _tilingXSlider.onValueChanged.RemoveListener(OnTilingX);

        if (_tilingYSlider != null)
            _tilingYSlider.onValueChanged.RemoveListener(OnTilingY);

        if (_doubleSidedToggle != null)
            _doubleSidedToggle.onValueChanged.RemoveListener(OnDoubleSided);

        if (_surfaceModeButton != null)
            _surfaceModeButton.onClick.RemoveListener(OnSurfaceCycle);

        if (_shaderModeButton != null)
            _shaderModeButton.onClick.RemoveListener(OnShaderCycle);

        if (_baseMapUpload != null)
            _baseMapUpload.onClick.RemoveListener(OnUploadBase);

        if (_baseMapClear != null)
            _baseMapClear.onClick.RemoveListener(OnClearBase);

        if (_normalMapUpload != null)
            _normalMapUpload.onClick.RemoveListener(OnUploadNormal);

        if (_normalMapClear != null)
            _normalMapClear.onClick.RemoveListener(OnClearNormal);

        if (_emissionMapUpload != null)
            _emissionMapUpload.onClick.RemoveListener(OnUploadEmission);

        if (_emissionMapClear != null)
            _emissionMapClear.onClick.RemoveListener(OnClearEmission);

        if (_baseMapThumbButton != null)
            _baseMapThumbButton.onClick.RemoveListener(OnTargetBase);

        if (_normalMapThumbButton != null)
            _normalMapThumbButton.onClick.RemoveListener(OnTargetNormal);

        if (_emissionMapThumbButton != null)
            _emissionMapThumbButton.onClick.RemoveListener(OnTargetEmission);

        // A newly created delegate equals the stored one when both bind this instance and the same
        // method. So the bridge is cleared only if this panel still owns it, and a handler
        // installed later by another panel is left alone.
        if (TexturePickBridge.Assign == new System.Action<string>(OnAssignPickedTexture))
            TexturePickBridge.Assign = null;
    }

    private void OnTargetBase() { SetPickSlot(0); }
    private void OnTargetNormal() { SetPickSlot(1); }
    private void OnTargetEmission() { SetPickSlot(2); }

    private void SetPickSlot(int slot)
    {
        // Clicking the armed thumbnail again disarms it. With _pickSlot 1, SetPickSlot(1) sets -1,
        // while SetPickSlot(2) moves the target to emission.
        _pickSlot = _pickSlot == slot ? -1 : slot;
        var io = EditorServices.Get<RuntimeModelIo>();
        if (io == null) return;
        io.SetStatusMessage(_pickSlot < 0 ? ModelViewLocalization.Get("model_editor.material.status_targeting_off", "Texture targeting cancelled.") : ModelViewLocalization.Format("model_editor.material.status_targeting_map", "Targeting {0} map — click a texture's 'Use' in Assets.", SlotName(_pickSlot)));
        RefreshPickHighlight();
    }

    private void RefreshPickHighlight()
    {
        // At most one thumbnail is tinted, the one matching _pickSlot; at -1 all three show white.
        SetThumbArmed(_baseMapThumbButton, _pickSlot == 0);
        SetThumbArmed(_normalMapThumbButton, _pickSlot == 1);
        SetThumbArmed(_emissionMapThumbButton, _pickSlot == 2);
    }

    private static void SetThumbArmed(Button b, bool armed)
    {
        if (b == null) return;
        // Tints the button's target graphic when it is an Image, otherwise an Image on the same
        // object. A button with neither stays untinted.
        var img = b.targetGraphic as Image ?? b.GetComponent<Image>();
        if (img != null) img.color = armed ? EditorUiPalette.Accent : Color.white;
    }

    /// <summary>
    /// Receives a texture id through TexturePickBridge.Assign. It is ignored when there is no
    /// selection or the id is null or empty.
    /// </summary>
    private void OnAssignPickedTexture(string textureId)
    {
        if (_inspector == null || !_inspector.HasSelection || string.IsNullOrEmpty(textureId)) return;

        // With no armed thumbnail, the pick is rejected with a hint and nothing is assigned.
        if (_pickSlot < 0)
        {
            var io2 = EditorServices.Get<RuntimeModelIo>();
            if (io2 != null) io2.SetStatusMessage(ModelViewLocalization.Get("model_editor.material.status_no_target", "Pick a map first — click the base, normal or emission thumbnail."));
            return;
        }

        // The slot is copied before _pickSlot is reset because the status message below still
        // needs its name. Assigning also disarms targeting, so each pick needs a new thumbnail
        // click.
        int slot = _pickSlot;
        SetSlotId(slot, textureId);
        _pickSlot = -1;
        RefreshPickHighlight();
        Repopulate();
        var io = EditorServices.Get<RuntimeModelIo>();
        if (io != null) io.SetStatusMessage(ModelViewLocalization.Format("model_editor.material.status_texture_assigned", "Assigned texture to the {0} map.", SlotName(slot)));
    }

    /// <summary>
    /// Any slot other than 0 or 1 is named emission, matching the mapping in SetSlotId and
    /// GetSlotId.
    /// </summary>
    private static string SlotName(int slot) => slot == 1 ? ModelViewLocalization.Get("model_editor.material.map_normal", "normal") : slot == 0 ? ModelViewLocalization.Get("model_editor.material.map_base", "base") : ModelViewLocalization.Get("model_editor.material.map_emission", "emission");

    private static void SetRange(Slider s, float min, float max)
    {
        if (s == null) return;
        s.minValue = min;
        s.maxValue = max;
        // Fractional values are needed because most ranges span only 0 to 1 or 0 to 2.
        s.wholeNumbers = false;
    }

    /// <summary>
    /// A plain click hands slot i to the inspector as the current slot.
    /// </summary>
    private void OnSlot(int i)
    {
        if (_uiLock || _inspector == null) return;
        _inspector.SetSlot(i);
    }

    /// <summary>
    /// Builds the new multi-selection from a copy of the inspector's selected slots. It then
    /// returns the selection and a primary slot in one SetSlotSelection call.
    /// </summary>
    private void OnSlotModified(int i, bool ctrl, bool shift)
    {
        if (_uiLock || _inspector == null) return;

        var selected = new List<int>(_inspector.SelectedSlots);
        int primary = _inspector.SlotIndex;

        // Shift selects the inclusive range between the primary and the clicked slot, replacing
        // the selection unless Ctrl is also held. With primary 2, Shift-click on 5 gives
        // {2,3,4,5}; Ctrl+Shift adds those to the existing selection. The primary slot does not
        // change.
        if (shift)
        {
            if (!ctrl) selected.Clear();
            int min = Mathf.Min(primary, i), max = Mathf.Max(primary, i);
            for (int idx = min; idx <= max; idx++) if (!selected.Contains(idx)) selected.Add(idx);
        }
        else
        {
            // Without Shift, the click toggles slot i, but the last remaining slot cannot be
            // removed. So the list never becomes empty, and selected[0] below is always valid.
            if (selected.Contains(i))
            {
                if (selected.Count > 1) selected.Remove(i);
            }
            else
            {
                selected.Add(i);
            }
            // Net effect: if slot i ends up selected it becomes primary; if it was removed, the
            // first remaining slot does. Example: selected {1,4} with primary 4, click 4, gives
            // {1} with primary 1.
            primary = selected.Contains(primary) ? primary : selected[0];
            if (!shift && !selected.Contains(i) && selected.Count > 0)
                primary = selected[0];
            else if (selected.Contains(i))
                primary = i;
        }

        _inspector.SetSlotSelection(selected, primary);
    }

    /// <summary>
    /// Colour edits go straight to the inspector; unlike the sliders, they have no readout to
    /// update.
    /// </summary>
    private void OnBaseColor(Color c) { if (_uiLock || _inspector == null) return; _inspector.SetBaseColor(c); }

    /// <summary>
    /// Each slider handler sends the value to the inspector and then refreshes only its own readout
    /// label.
    /// </summary>
    private void OnMetallic(float v) { if (_uiLock || _inspector == null) return; _inspector.SetMetallic(v); UpdateValue(_metallicSlider); }
    private void OnSmoothness(float v) { if (_uiLock || _inspector == null) return; _inspector.SetSmoothness(v); UpdateValue(_smoothnessSlider); }
    private void OnCutoff(float v) { if (_uiLock || _inspector == null) return; _inspector.SetCutoff(v); UpdateValue(_cutoffSlider); }
    private void OnOpacity(float v) { if (_uiLock || _inspector == null) return; _inspector.SetOpacity(v); UpdateValue(_opacitySlider); }

    private void OnEmissionColor(Color c) { if (_uiLock || _inspector == null) return; _inspector.SetEmission(c); }
    private void OnEmissionIntensity(float v) { if (_uiLock || _inspector == null) return; _inspector.SetEmissionIntensity(v); UpdateValue(_emissionIntensitySlider); }

    private void OnNormalScale(float v) { if (_uiLock || _inspector == null) return; _inspector.SetNormalScale(v); UpdateValue(_normalScaleSlider); }
    private void OnOcclusion(float v) { if (_uiLock || _inspector == null) return; _inspector.SetOcclusion(v); UpdateValue(_occlusionSlider); }
    /// <summary>
    /// Tiling is set as one vector, so each axis handler pairs its value with the other slider's
    /// current value, or 1 when that slider is missing. Setting X to 2 while Y shows 3 sends (2,
    /// 3).
    /// </summary>
    private void OnTilingX(float v) { if (_uiLock || _inspector == null) return; _inspector.SetTiling(new Vector2(v, _tilingYSlider != null ? _tilingYSlider.value : 1f)); UpdateValue(_tilingXSlider); }
    private void OnTilingY(float v) { if (_uiLock || _inspector == null) return; _inspector.SetTiling(new Vector2(_tilingXSlider != null ? _tilingXSlider.value : 1f, v)); UpdateValue(_tilingYSlider); }
    private void OnDoubleSided(bool on) { if (_uiLock || _inspector == null) return; _inspector.SetDoubleSided(on); }

    private void OnSurfaceCycle()
    {
        if (_uiLock || _inspector == null) return;
        // Cycles opaque, transparent, cutout and back to opaque: mode 2 becomes (2 + 1) % 3 = 0.
        OnSurfaceSelected((_inspector.GetSurfaceMode() + 1) % 3);
    }

    private void OnSurfaceSelected(int m)
    {
        if (_uiLock || _inspector == null) return;
        // Clamped so an index outside 0 to 2 never reaches the inspector. The label and visible
        // rows are updated here directly rather than through Repopulate, and the InspectorPanel is
        // asked to refresh.
        m = Mathf.Clamp(m, 0, 2);
        _inspector.SetSurfaceMode(m);
        SetSurfaceLabel(m);
        UpdateSurfaceRows(m);
        if (_inspectorPanel != null)
            _inspectorPanel.RequestRefresh();
    }

    private void SetSurfaceLabel(int m)
    {
        if (_surfaceModeLabel != null) _surfaceModeLabel.text = SurfaceNames[Mathf.Clamp(m, 0, 2)];
        // SetValueWithoutNotify syncs the dropdown without firing OnSurfaceSelected again.
        if (_surfaceDropdown != null) _surfaceDropdown.SetValueWithoutNotify(Mathf.Clamp(m, 0, 2));
    }

    private void OnShaderCycle()
    {
        if (_uiLock || _inspector == null) return;
        // Toggles between the two shader modes: 1 becomes (1 + 1) % 2 = 0.
        OnShaderSelected((_inspector.GetShaderMode() + 1) % 2);
    }

    private void OnShaderSelected(int m)
    {
        if (_uiLock || _inspector == null) return;
        _inspector.SetShaderMode(Mathf.Clamp(m, 0, 1));
        // Unlike a surface change, a shader change rebuilds every control from the inspector.
        Repopulate();
    }

    private void SetShaderLabel(int m)
    {
        if (_shaderModeLabel != null) _shaderModeLabel.text = ShaderNames[Mathf.Clamp(m, 0, 1)];
        if (_shaderDropdown != null) _shaderDropdown.SetValueWithoutNotify(Mathf.Clamp(m, 0, 1));
    }

    private void OnUploadBase() { OnUpload(0); }
    private void OnUploadNormal() { OnUpload(1); }
    private void OnUploadEmission() { OnUpload(2); }
    private void OnClearBase() { OnClearSlot(0); }
    private void OnClearNormal() { OnClearSlot(1); }
    private void OnClearEmission() { OnClearSlot(2); }

    /// <summary>
    /// Opens a single-file image picker for slot 0 (base), 1 (normal) or 2 (emission). The system
    /// cursor is shown while the dialog is open and released in the callback, before the result is
    /// processed.
    /// </summary>
    private void OnUpload(int slot)
    {
        var filters = new[] { new ExtensionFilter(ModelViewLocalization.Get("model_editor.material.file_filter_image", "Image"), WebFilePicker.TextureExtensions) };
        CustomCursorHandler.BeginSystemCursor();
        WebFilePicker.OpenFiles(WebFilePicker.Kind.Texture, ModelViewLocalization.Get("model_editor.material.upload_texture_title", "Upload texture"), filters, false, (items) =>
        {
            CustomCursorHandler.EndSystemCursor();
            OnPicked(slot, items);
        });
    }

    private void OnPicked(int slot, IList<ItemWithStream> items)
    {
        // Only the first picked item is used. An empty result, a missing item, an item without
        // data or an empty byte array changes nothing.
        if (items == null || items.Count == 0 || items[0] == null || _inspector == null) return;
        if (!items[0].HasData) return;
        // ReadAllBytes takes ownership of the opened stream and disposes it.
        byte[] bytes = ReadAllBytes(items[0].OpenStream());
        if (bytes == null || bytes.Length == 0) return;
        // The inspector stores the image bytes and returns the id that the map slot then
        // references.
        string id = _inspector.AddTexture(bytes, items[0].Name);
        SetSlotId(slot, id);
        Repopulate();
    }

    private void OnClearSlot(int slot)
    {
        if (_inspector == null) return;
        // A null id clears the map, and Repopulate then shows the thumbnail as empty.
        SetSlotId(slot, null);
        Repopulate();
    }

    /// <summary>
    /// Slot 0 sets the base map, 1 the normal map, and any other value the emission map. Does
    /// nothing without an inspector.
    /// </summary>
    private void SetSlotId(int slot, string id)
    {
        if (_inspector == null) return;
        if (slot == 0) _inspector.SetBaseMapId(id);
        else if (slot == 1) _inspector.SetNormalMapId(id);
        else _inspector.SetEmissionMapId(id);
    }

    /// <summary>
    /// Reads back using the same slot mapping as SetSlotId; returns null without an inspector.
    /// </summary>
    private string GetSlotId(int slot)
    {
        if (_inspector == null) return null;
        if (slot == 0) return _inspector.GetBaseMapId();
        if (slot == 1) return _inspector.GetNormalMapId();
        return _inspector.GetEmissionMapId();
    }

    private void UpdateTexThumb(RawImage thumb, string id)
    {
        if (thumb == null) return;
        var tex = _inspector != null ? _inspector.GetTexturePreview(id) : null;
        thumb.texture = tex;
        // With no preview texture (no inspector, or the inspector returns none for the id), the
        // thumbnail stays visible but faint at 12% alpha instead of white.
        thumb.color = tex != null ? Color.white : new Color(1f, 1f, 1f, 0.12f);
    }

    private static byte[] ReadAllBytes(Stream stream)
    {
        // Returns null for a null stream. Otherwise copies the whole stream into memory and
        // disposes both streams, even if the copy throws.
        if (stream == null) return null;
        using (stream)
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    private void UpdateSurfaceRows(int mode)
    {
        // The opacity row shows only in mode 1 (transparent) and the cutoff row only in mode 2
        // (cutout); mode 0 hides both.
        SetRowActive(_opacitySlider, mode == 1);
        SetRowActive(_cutoffSlider, mode == 2);
    }

    private static void SetRowActive(Slider s, bool active)
    {
        // Acts on the slider's parent, which holds the whole row, and calls SetActive only when
        // the state changes. A slider without a parent is left alone.
        if (s == null || s.transform.parent == null) return;
        var go = s.transform.parent.gameObject;
        if (go.activeSelf != active) go.SetActive(active);
    }

    // _uiLock suppresses the change handlers while the controls are refreshed.
    private void Repopulate()
    {
        // Panel visibility is synced first, even with no selection. The method then returns before
        // any getter runs, so the inspector getters below are only called with a selection.
        bool has = _inspector != null && _inspector.HasSelection;
        if (_panelRoot != null && _panelRoot.activeSelf != has)
            _panelRoot.SetActive(has);

        // A refresh is requested only when selection presence flips, from false to true or from
        // true to false.
        if (_inspectorPanel != null && has != _lastHadSelection)
            _inspectorPanel.RequestRefresh();

        _lastHadSelection = has;
        if (!has) return;

        _uiLock = true;
        if (_slotList != null)
        {
            // Each row gets the slot material's main texture as its thumbnail. Its swatch uses
            // _BaseColor, else _Color, else gray when the material is null or has neither
            // property. Multi-selection highlights are applied after the options exist.
            _slotList.SetOptions(_inspector.SlotNames(), _inspector.SlotIndex,
                i => MaterialSlots.MainTextureOf(_inspector.SlotMaterial(i)),
                i => { var mat = _inspector.SlotMaterial(i); if (mat == null) return Color.gray; if (mat.HasProperty("_BaseColor")) return mat.GetColor("_BaseColor"); if (mat.HasProperty("_Color")) return mat.GetColor("_Color"); return Color.gray; });
            _slotList.SetMultiSelected(_inspector.SelectedSlots, _inspector.SlotIndex);
        }

        // Pickers are set with Init, while sliders and the toggle use the WithoutNotify setters,
        // so these writes raise no change events.
        if (_baseColorPicker != null) _baseColorPicker.Init(_inspector.GetBaseColor());
        if (_metallicSlider != null) _metallicSlider.SetValueWithoutNotify(_inspector.GetMetallic());
        if (_smoothnessSlider != null) _smoothnessSlider.SetValueWithoutNotify(_inspector.GetSmoothness());
        if (_cutoffSlider != null) _cutoffSlider.SetValueWithoutNotify(_inspector.GetCutoff());
        if (_opacitySlider != null) _opacitySlider.SetValueWithoutNotify(_inspector.GetOpacity());

        if (_emissionColorPicker != null) _emissionColorPicker.Init(_inspector.GetEmission());
        if (_emissionIntensitySlider != null) _emissionIntensitySlider.SetValueWithoutNotify(_inspector.GetEmissionIntensity());

        if (_normalScaleSlider != null) _normalScaleSlider.SetValueWithoutNotify(_inspector.GetNormalScale());
        if (_occlusionSlider != null) _occlusionSlider.SetValueWithoutNotify(_inspector.GetOcclusion());
        // Read once and split across the two tiling sliders.
        Vector2 tiling = _inspector.GetTiling();
        if (_tilingXSlider != null) _tilingXSlider.SetValueWithoutNotify(tiling.x);
        if (_tilingYSlider != null) _tilingYSlider.SetValueWithoutNotify(tiling.y);
        if (_doubleSidedToggle != null) _doubleSidedToggle.SetIsOnWithoutNotify(_inspector.GetDoubleSided());

        // Surface and shader labels are written here, before MarkMixedValues, which may overwrite
        // them with the mixed placeholder.
        SetSurfaceLabel(_inspector.GetSurfaceMode());
        UpdateSurfaceRows(_inspector.GetSurfaceMode());
        SetShaderLabel(_inspector.GetShaderMode());

        // Thumbnails reflect the stored ids, so an upload, clear or pick becomes visible when the
        // Repopulate that follows it runs.
        UpdateTexThumb(_baseMapThumb, GetSlotId(0));
        UpdateTexThumb(_normalMapThumb, GetSlotId(1));
        UpdateTexThumb(_emissionMapThumb, GetSlotId(2));

        // Order matters: numeric readouts are written first, so MarkMixed can replace a differing
        // slider's text with the placeholder. Reversed, the numbers would hide the mixed marks.
        UpdateAllValues();
        MarkMixedValues();

        _uiLock = false;
    }

    // Shows each slider's current value in its sibling label and keeps it updated. Repopulate()
    // refreshes all readouts (SetValueWithoutNotify does not fire onValueChanged), and the
    // OnXxx change handlers refresh their own, so the readouts stay in sync either way.
    private readonly Dictionary<Slider, TMPro.TMP_Text> _values = new Dictionary<Slider, TMPro.TMP_Text>();

    /// <summary>
    /// Called once per slider in OnEnable. A slider with no parent, or with fewer than two TMP
    /// labels in its row, gets no readout, and later updates for it are skipped.
    /// </summary>
    private void RegisterValue(Slider s)
    {
        if (s == null || s.transform.parent == null) return;

        // The readout is the second TMP label in the row (the first is the name), so look at all
        // TMP descendants (active or not) and force the second one active.
        var texts = s.transform.parent.GetComponentsInChildren<TMPro.TMP_Text>(true);
        if (texts.Length > 1)
        {
            texts[1].gameObject.SetActive(true);
            _values[s] = texts[1];
        }
    }

    private void UpdateValue(Slider s)
    {
        if (s == null || !_values.TryGetValue(s, out var t) || t == null) return;
        // Formats with up to two decimals: 0.456 shows as 0.46, and 2 shows as 2.
        t.text = s.value.ToString("0.##");
    }

    /// <summary>
    /// Applies the same 0.## format as UpdateValue to every registered slider.
    /// </summary>
    private void UpdateAllValues()
    {
        foreach (var kv in _values)
            if (kv.Value != null) kv.Value.text = kv.Key.value.ToString("0.##");
    }

    // When several materials are selected, show '—' on any control whose value differs across
    // them. Driven from Repopulate.
    private void MarkMixedValues()
    {
        // Nothing is marked when zero or one slot is selected; readouts and labels then keep their
        // plain values.
        if (_inspector == null || _inspector.SelectedSlots.Count <= 1) return;

        // Each getter is passed to the inspector's SharedValue, and its out flag tells whether the
        // selected slots disagree on that value.
        MarkMixed(_metallicSlider, () => _inspector.GetMetallic());
        MarkMixed(_smoothnessSlider, () => _inspector.GetSmoothness());
        MarkMixed(_cutoffSlider, () => _inspector.GetCutoff());
        MarkMixed(_opacitySlider, () => _inspector.GetOpacity());
        MarkMixed(_emissionIntensitySlider, () => _inspector.GetEmissionIntensity());
        MarkMixed(_normalScaleSlider, () => _inspector.GetNormalScale());
        MarkMixed(_occlusionSlider, () => _inspector.GetOcclusion());
        MarkMixed(_tilingXSlider, () => _inspector.GetTiling().x);
        MarkMixed(_tilingYSlider, () => _inspector.GetTiling().y);

        bool surfaceMixed;
        // Only the out flag is used. When it is set, the mode label and dropdown caption both show
        // the placeholder, while the dropdown value stays as written.
        _inspector.SharedValue(() => _inspector.GetSurfaceMode(), out surfaceMixed);
        if (surfaceMixed && _surfaceModeLabel != null) _surfaceModeLabel.text = ModelViewLocalization.Get("model_editor.material.mixed_value", "—");
        if (surfaceMixed && _surfaceDropdown != null && _surfaceDropdown.captionText != null)
            _surfaceDropdown.captionText.text = ModelViewLocalization.Get("model_editor.material.mixed_value", "—");

        bool shaderMixed;
        _inspector.SharedValue(() => _inspector.GetShaderMode(), out shaderMixed);
        if (shaderMixed && _shaderModeLabel != null) _shaderModeLabel.text = ModelViewLocalization.Get("model_editor.material.mixed_value", "—");
        if (shaderMixed && _shaderDropdown != null && _shaderDropdown.captionText != null)
            _shaderDropdown.captionText.text = ModelViewLocalization.Get("model_editor.material.mixed_value", "—");

        // Colours and the double-sided switch have no text readout, so their mixed state is shown
        // with a tint instead.
        bool colorMixed;
        _inspector.SharedValue(() => _inspector.GetBaseColor(), out colorMixed);
        bool emissionMixed;
        _inspector.SharedValue(() => _inspector.GetEmission(), out emissionMixed);
        bool doubleSidedMixed;
        _inspector.SharedValue(() => _inspector.GetDoubleSided(), out doubleSidedMixed);

        // Pickers are tinted with the accent colour when mixed and reset to white when not.
        MarkPickerMixed(_baseColorPicker, colorMixed);
        MarkPickerMixed(_emissionColorPicker, emissionMixed);
        if (doubleSidedMixed && _doubleSidedToggle != null && _doubleSidedToggle.graphic != null)
            _doubleSidedToggle.graphic.color = EditorUiPalette.Accent;

        // One status message covers all three cases and is shown when any of them is mixed.
        if (colorMixed || emissionMixed || doubleSidedMixed)
        {
            var io = EditorServices.Get<RuntimeModelIo>();
            if (io != null)
                io.SetStatusMessage(ModelViewLocalization.Get("model_editor.material.status_mixed_flatten", "Selected slots differ — editing a colour or the double-sided switch applies it to all of them."));
        }
    }

    /// <summary>
    /// Tints an Image on the picker's own object; a picker without one is left unchanged.
    /// </summary>
    private static void MarkPickerMixed(ColorPickerHSV picker, bool mixed)
    {
        if (picker == null) return;
        var img = picker.GetComponent<Image>();
        if (img != null)
            img.color = mixed ? EditorUiPalette.Accent : Color.white;
    }

    /// <summary>
    /// Needs the slider's registered readout; without one, the mixed state for that slider is not
    /// shown.
    /// </summary>
    private void MarkMixed(Slider s, System.Func<float> getter)
    {
        if (s == null || !_values.TryGetValue(s, out var t) || t == null) return;
        bool mixed;
        _inspector.SharedValue(getter, out mixed);
        if (mixed) t.text = ModelViewLocalization.Get("model_editor.material.mixed_value", "—");
    }
}
