/*
 * Adds, edits and removes the UseLabel component on the selected model or prefab object, and shows
 * its text, sizes, colours, background, font and anchor source in inspector controls. Bind stores
 * the object and RefreshUi shows or hides the control rows, then writes the label's values into
 * the controls while _uiLock or the WithoutNotify setters keep the change handlers quiet. Each
 * handler writes one property, calls ApplyStyle and then RecordEdit, which records an undo step
 * from the stored baseline to a new capture and then moves the baseline forward. Removal destroys
 * the component, and Update does a final refresh on a later frame, once the component is gone.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Per-entity use-label section: add/remove a label, set its anchor source,
/// display text and TextMeshPro styling.
/// </summary>
public class UseLabelSection : InspectorSection
{
    /// <summary>
    /// Awake fills this from EditorServices when it is not assigned; handlers that record undo or
    /// status messages skip that work while it stays null.
    /// </summary>
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private Button _addButton;
    [SerializeField] private TMP_InputField _textInput;
    [SerializeField] private TMP_InputField _sizeInput;
    [SerializeField] private TMP_InputField _labelSizeInput;
    [SerializeField] private ColorPickerHSV _colorPicker;
    [SerializeField] private ColorPickerHSV _textColorPicker;
    [SerializeField] private TMP_Dropdown _bgDropdown;
    [SerializeField] private TMP_Dropdown _fontDropdown;
    [SerializeField] private Button _sourceButton;
    [SerializeField] private TMP_Dropdown _sourceDropdown;
    [SerializeField] private TMP_Text _sourceLabel;
    [SerializeField] private Button _removeButton;

    // Resolved from the shared ModelViewLocalization table; the literals are
    // the fallback when the key/locale is unavailable.
    private static readonly string[] SourceNames = { "Geometry", "Collider" };
    private static readonly string[] SourceKeys =
    {
        "model_editor.uselabel.source.geometry",
        "model_editor.uselabel.source.collider"
    };
    // Built-in backgrounds, index-aligned with the head of the dropdown;
    // the builtin ids resolve through UseLabelStyleCatalog.
    private static readonly string[] BgKeys =
    {
        "model_editor.uselabel.bg.flat",
        "model_editor.uselabel.bg.rounded",
        "model_editor.uselabel.bg.rounded_big",
        "model_editor.uselabel.bg.outline",
        "model_editor.uselabel.bg.circle"
    };
    private static readonly string[] BgNames = { "Flat", "Rounded", "Rounded (large)", "Outline", "Circle" };
    /// <summary>
    /// The empty id is the flat rectangle with no sprite. RebuildStyleDropdowns loops over this
    /// array and reads BgKeys[i] and BgNames[i] at the same index, so the three arrays must have
    /// the same length.
    /// </summary>
    private static readonly string[] BgBuiltinIds = { "", "builtin:fill_r6", "builtin:fill_r12", "builtin:outline_r8", "builtin:circle_512" };
    // Background ids, index-aligned with the dropdown options.
    private readonly List<string> _bgIds = new List<string>();
    private readonly List<string> _fontNames = new List<string>();
    private GameObject _current;
    private bool _uiLock;
    private bool _pendingRefresh;   // re-sync the section once the removed label is destroyed
    /// <summary>
    /// State captured at the last refresh or edit; the next undo step runs from here to the state
    /// after the edit.
    /// </summary>
    private UseLabelState _baseline;
    /// <summary>
    /// False after a removal or a refresh with no label, so the next RecordEdit only sets a
    /// baseline and records nothing.
    /// </summary>
    private bool _hasBaseline;

    private static string SourceName(int i)
    {
        // The clamp maps any out-of-range index to the nearest entry, so a value of 5 shows the
        // Collider name rather than throwing.
        i = Mathf.Clamp(i, 0, SourceNames.Length - 1);
        return ModelViewLocalization.Get(SourceKeys[i], SourceNames[i]);
    }

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_addButton != null) _addButton.onClick.AddListener(OnAdd);
        if (_removeButton != null) _removeButton.onClick.AddListener(OnRemove);
        if (_sourceButton != null) _sourceButton.onClick.AddListener(OnSourceCycle);
        if (_sourceDropdown != null)
        {
            _sourceDropdown.ClearOptions();
            // The option order must match the casts: SetSourceLabel selects (int)Source, and
            // OnSourceSelected reads index 1 as Collider and any other index as Geometry.
            _sourceDropdown.AddOptions(new List<string> { SourceName(0), SourceName(1) });
            _sourceDropdown.onValueChanged.AddListener(OnSourceSelected);
        }
        if (_textInput != null) _textInput.onEndEdit.AddListener(OnTextChanged);
        if (_sizeInput != null) _sizeInput.onEndEdit.AddListener(OnSizeChanged);
        if (_labelSizeInput != null) _labelSizeInput.onEndEdit.AddListener(OnLabelSizeChanged);
        if (_colorPicker != null) _colorPicker.ColorChanged += OnColor;
        if (_textColorPicker != null) _textColorPicker.ColorChanged += OnTextColor;
        if (_bgDropdown != null) _bgDropdown.onValueChanged.AddListener(OnBgSelected);
        if (_fontDropdown != null) _fontDropdown.onValueChanged.AddListener(OnFontSelected);
    }

    public override bool AppliesTo(InspectorContext ctx)
    {
        // The section applies only to a selection whose document entry is a ModelEntry or
        // PrefabEntry and which already has a UseLabel component.
        if (!ctx.IsSelection || ctx.Primary == null || _editor == null) return false;
        var entry = _editor.Document.FindObject(ctx.Primary);
        if (!(entry is ModelEntry) && !(entry is PrefabEntry)) return false;
        return ctx.Primary.GetComponent<UseLabel>() != null;
    }

    public override void Bind(InspectorContext ctx)
    {
        _current = ctx.Primary;
        RefreshUi();
    }

    public override void Unbind()
    {
        _current = null;
    }

    private UseLabel Current
    {
        get
        {
            var l = _current != null ? _current.GetComponent<UseLabel>() : null;
            // Destroy finishes at the end of the frame, so GetComponent can still return the label
            // being removed; comparing it with _removing hides it at once.
            return l != null && l == _removing ? null : l;
        }
    }

    private UseLabel _removing;

    private void Update()
    {
        // Deferred post-remove refresh: wait until Destroy has completed.
        if (!_pendingRefresh || _removing != null) return;
        _pendingRefresh = false;
        _removing = null;
        RefreshUi();
    }

    private void OnAdd()
    {
        // The Current check stops a second UseLabel being added to the same object.
        if (_current == null || Current != null) return;
        // The state is captured before AddComponent, so undoing the command goes back to the
        // object without a label.
        var before = UseLabelState.Capture(_current);
        var ul = _current.AddComponent<UseLabel>();
        ul.EnsureLabel();
        // Created hidden.
        ul.SetVisible(false);
        if (_editor != null)
            _editor.Undo.Record(new UseLabelCommand(_current, before, UseLabelState.Capture(_current)));
        RefreshUi();
        if (_editor != null)
            _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.uselabel.status.added", "Use-label added."));
    }

    private void OnRemove()
    {
        var ul = Current;
        if (ul == null) return;
        var before = UseLabelState.Capture(_current);
        var root = _current;
        ul.RemoveLabel();
        // This is set before Destroy, so the RefreshUi below already sees no label and shows the
        // Add row.
        _removing = ul;
        Destroy(ul);
        if (_editor != null)
            _editor.Undo.Record(new UseLabelCommand(root, before, default(UseLabelState)));
        // The baseline is cleared so a later edit does not record a step that starts from the
        // removed label's state.
        _hasBaseline = false;
        RefreshUi();
        var panel = EditorServices.Get<InspectorPanel>();
        if (panel != null) panel.RequestRefresh();
        // This is set after the immediate refresh; Update runs the re-sync once Unity reports the
        // destroyed component as null.
        _pendingRefresh = true;
        if (_editor != null)
            _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.uselabel.status.removed", "Use-label removed."));
    }

    private void OnTextChanged(string text)
    {
        var ul = Current;
        if (ul == null) return;
        ul.Text = text;
        ul.ApplyStyle();
        RecordEdit();
    }

    private void OnSizeChanged(string _)
    {
        var ul = Current;
        if (ul == null) return;
        float v;
        // The value is read from the field's own text, not the event argument. "2,5" parses as
        // 2.5, and anything below 1 is raised to 1. Text that fails to parse changes nothing and
        // records no undo step.
        if (TryParse(_sizeInput, out v))
        {
            ul.TextSize = Mathf.Max(1f, v);
            ul.ApplyStyle();
            RecordEdit();
        }
    }

    private void OnLabelSizeChanged(string _)
    {
        var ul = Current;
        if (ul == null) return;
        float v;
        if (TryParse(_labelSizeInput, out v))
        {
            // The smallest label size is 0.05, so "0" or "-1" is stored as 0.05.
            ul.LabelSize = Mathf.Max(0.05f, v);
            ul.ApplyStyle();
            RecordEdit();
        }
    }

    private void OnColor(Color c)
    {
        if (_uiLock) return;              // Init emits ColorChanged; don't restyle during sync
        var ul = Current;
        if (ul == null) return;
        ul.PanelColor = c;
        ul.ApplyStyle();
        RecordEdit();
    }

    private void OnTextColor(Color c)
    {
        if (_uiLock) return;              // Init emits ColorChanged; don't restyle during sync
        var ul = Current;
        if (ul == null) return;
        ul.TextColor = c;
        ul.ApplyStyle();
        RecordEdit();
    }

    // Dropdown indices follow _bgIds: built-in backgrounds first (index 0 is
    // the flat rectangle with no sprite), then the project library backgrounds.
    private void OnBgSelected(int index)
    {
        if (_uiLock) return;
        var ul = Current;
        // An index outside _bgIds is ignored, for example while the options are being rebuilt.
        if (ul == null || index < 0 || index >= _bgIds.Count) return;
        ul.BgSpriteId = _bgIds[index];
        ul.ApplyStyle();
        RecordEdit();
    }

    // Dropdown index 0 = the default font (no font ref); remaining entries
    // are the style catalog's fonts, stored by name.
    private void OnFontSelected(int index)
    {
        if (_uiLock) return;
        var ul = Current;
        if (ul == null || index < 0 || index >= _fontNames.Count) return;
        ul.FontName = _fontNames[index];
        ul.ApplyStyle();
        RecordEdit();
    }

    /// <summary>Sync the background/font dropdowns from the UseLabel: built-in
    /// rows first, then the project's background library assets and
    /// the catalog fonts.</summary>
    private void RebuildStyleDropdowns(UseLabel ul)
    {
        // The lock makes the background and font handlers return at once while the option lists
        // are replaced.
        _uiLock = true;
        if (_bgDropdown != null)
        {
            _bgIds.Clear();
            var labels = new List<string>();
            for (int i = 0; i < BgBuiltinIds.Length; i++)
            {
                labels.Add(ModelViewLocalization.Get(BgKeys[i], BgNames[i]));
                _bgIds.Add(BgBuiltinIds[i]);
            }
            var lib = ProjectLibrary.Active;
            if (lib != null)
                foreach (var a in lib.Assets)
                    if (a != null && a.Kind == AssetKind.Texture)
                    { labels.Add(a.Name); _bgIds.Add(a.Id); }
            _bgDropdown.ClearOptions();
            _bgDropdown.AddOptions(labels);
            // A null id counts as the flat background. An id with no matching row, such as a
            // texture no longer in the library, shows row 0 but leaves BgSpriteId as it is.
            int sel = _bgIds.IndexOf(ul.BgSpriteId ?? "");
            _bgDropdown.SetValueWithoutNotify(sel < 0 ? 0 : sel);
        }
        if (_fontDropdown != null)
        {
            _fontNames.Clear();
            var labels = new List<string> { ModelViewLocalization.Get("model_editor.uselabel.font.default", "Default") };
            _fontNames.Add("");
            // Load caches the catalog and tries Resources only once, so a missing catalog just
            // leaves the Default row.
            var cat = UseLabelStyleCatalog.Load();
            if (cat != null && cat.Fonts != null)
                foreach (var f in cat.Fonts)
                    if (f != null) { labels.Add(f.name); _fontNames.Add(f.name); }
            _fontDropdown.ClearOptions();
            _fontDropdown.AddOptions(labels);
            int sel = _fontNames.IndexOf(ul.FontName ?? "");
            _fontDropdown.SetValueWithoutNotify(sel < 0 ? 0 : sel);
        }
        _uiLock = false;
    }

    private void OnSourceCycle()
    {
        var ul = Current;
        if (ul == null) return;
        // The button toggles Geometry to Collider, and any source that is not Geometry goes back
        // to Geometry.
        int next = ul.Source == LabelSource.Geometry ? 1 : 0;
        OnSourceSelected(next);
    }

    private void OnSourceSelected(int index)
    {
        if (_uiLock) return;
        var ul = Current;
        if (ul == null) return;
        ul.Source = index == 1 ? LabelSource.Collider : LabelSource.Geometry;
        SetSourceLabel(ul.Source);
        RecordEdit();
    }

    /// <summary>Records undo against the UseLabelState baseline, then moves
    /// the baseline to the current state.</summary>
    private void RecordEdit()
    {
        if (_editor == null || _current == null) return;
        var after = UseLabelState.Capture(_current);
        // When no baseline exists, the first edit only sets the baseline. Present must also be
        // true, so no step is recorded for an object with no label.
        if (_hasBaseline && after.Present)
            _editor.Undo.Record(new UseLabelCommand(_current, _baseline, after));
        _baseline = after;
        _hasBaseline = true;
    }

    private static bool TryParse(TMP_InputField f, out float v)
    {
        v = 0f;
        if (f == null) return false;
        // A comma is turned into a point so "1,5" reads as 1.5 under the invariant culture;
        // "1,000" therefore becomes 1.
        return float.TryParse(
            (f.text ?? "").Replace(',', '.').Trim(),
            NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    private void SetSourceLabel(LabelSource s)
    {
        if (_sourceLabel != null) _sourceLabel.text = SourceName((int)s);
        if (_sourceDropdown != null) _sourceDropdown.SetValueWithoutNotify((int)s);
    }

    private void RefreshUi()
    {
        var ul = Current;
        bool has = ul != null;
        SetRowActive(_addButton, !has);
        SetRowActive(_textInput, has);
        SetRowActive(_sizeInput, has);
        SetRowActive(_labelSizeInput, has);
        // Fall back to the source button when there is no dropdown.
        SetRowActive((Component)_sourceDropdown ?? _sourceButton, has);
        SetRowActive(_colorPicker, has);
        SetRowActive(_textColorPicker, has);
        SetRowActive(_bgDropdown, has);
        SetRowActive(_fontDropdown, has);
        SetRowActive(_removeButton, has);
        if (has)
        {
            // The dropdowns are rebuilt on every refresh, so textures added to the project library
            // since the last bind appear in the list.
            RebuildStyleDropdowns(ul);
            if (_textInput != null) _textInput.SetTextWithoutNotify(ul.Text ?? "");
            // The "0.#" format shows 12 as "12" and 12.5 as "12.5".
            if (_sizeInput != null) _sizeInput.SetTextWithoutNotify(ul.TextSize.ToString("0.#", CultureInfo.InvariantCulture));
            if (_labelSizeInput != null) _labelSizeInput.SetTextWithoutNotify(ul.LabelSize.ToString("0.##", CultureInfo.InvariantCulture));
            SetSourceLabel(ul.Source);
            // Init the pickers WITHOUT re-firing ColorChanged into a restyle.
            // Baseline is captured after Init so the sync isn't recorded as an edit.
            if (_colorPicker != null)
            {
                _uiLock = true;
                _colorPicker.Init(ul.PanelColor);
                _uiLock = false;
            }
            if (_textColorPicker != null)
            {
                _uiLock = true;
                _textColorPicker.Init(ul.TextColor);
                _uiLock = false;
            }
            // The baseline is taken after every control has been synced, so the first real edit
            // records from the label's values as shown.
            _baseline = UseLabelState.Capture(_current);
            _hasBaseline = true;
        }
        else
        {
            _hasBaseline = false;
        }
    }

    // Walk up to the direct child of Body (or of this section) so the whole
    // control row hides/shows through one activation; skip redundant SetActive calls.
    private void SetRowActive(Component control, bool on)
    {
        if (control == null) return;
        // If there is no Body child, the walk stops at the section's direct child instead.
        var body = transform.Find("Body");
        var t = control.transform;
        // For a field inside Row inside Body, the walk stops at Row, so the field's label and
        // control are hidden together.
        while (t.parent != null && t.parent != body && t.parent != transform)
            t = t.parent;
        var row = t.gameObject;
        if (row.activeSelf != on) row.SetActive(on);
    }
}
