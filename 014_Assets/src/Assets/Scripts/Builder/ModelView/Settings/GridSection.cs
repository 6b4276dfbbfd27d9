using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Infinite display grid under the model. The <see cref="GridController"/> component snaps a large quad with a grid material to the
/// active camera each frame, so the user always sees a floor plane with square cells that fade towards the horizon.
///
/// This section is purely a UI binder: the checkbox flips `GridEnabled`, size/cell/colour are the sliders + colour picker. Every
/// edit is an undoable `EditorCommand` snapshotting `GridState` (so toggle/size/colour/cell undo cleanly) and, after the apply runs,
/// re-pushes the whole configuration to the `GridController` so the floor stays in sync.
/// </summary>
public class GridSection : InspectorSection
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private GridController _grid;
    [SerializeField] private Toggle _enableToggle;
    [SerializeField] private Slider _size;
    [SerializeField] private Slider _cell;
    [SerializeField] private ColorPickerHSV _colorPicker;

    /// <summary>Per-slider value label, bound to the second `TMP_Text` under the slider's parent.
    /// The slider listeners each refresh their bound label with the current value.</summary>
    private readonly Dictionary<Slider, TMPro.TMP_Text> _values = new Dictionary<Slider, TMPro.TMP_Text>();

    private bool _hooked;

    // The grid belongs to the model viewer (scene context), not every object/edit context.
    public override bool AppliesTo(InspectorContext ctx) => ctx.IsScene;

    /// <summary>
    /// True while Refresh writes the widgets; the listeners skip edits then.
    /// </summary>
    private bool _refreshing;

    protected override void Awake()
    {
        base.Awake();
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        if (_grid == null) _grid = EditorServices.Get<GridController>();
        if (_hooked) return;
        _hooked = true;

        // Ranges: size 1–100, cell 0.1–10.
        SetRange(_size, 1f, 100f);
        SetRange(_cell, 0.1f, 10f);

        if (_enableToggle != null)
            _enableToggle.onValueChanged.AddListener(on => { if (!_refreshing) Edit("gridOn", () => _settings.GridEnabled = _enableToggle.isOn); });
        if (_size != null)
            _size.onValueChanged.AddListener(_ => { if (!_refreshing) { Edit("gridSize", () => _settings.GridSize = _size.value); UpdateValue(_size); } });
        if (_cell != null)
            _cell.onValueChanged.AddListener(_ => { if (!_refreshing) { Edit("gridCell", () => _settings.GridCellSize = _cell.value); UpdateValue(_cell); } });
        if (_colorPicker != null)
            _colorPicker.ColorChanged += c => { if (!_refreshing) Edit("gridColor", () => _settings.GridColor = c); };

        // Bind each slider's value label and initialise it.
        RegisterValue(_size);
        // Registered before ApplySceneStartup, so Refresh's UpdateAllValues finds the labels.
        RegisterValue(_cell);

        // Apply startup state now.
        ApplySceneStartup();
    }

    /// <summary>Initialises the grid UI and floor from the scene settings.</summary>
    public void ApplySceneStartup()
    {
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        if (_grid == null) _grid = EditorServices.Get<GridController>();
        // The widgets are filled first, then the floor is built from the same settings.
        Refresh();
        if (_grid != null && _settings != null)
            _grid.Build(_settings.GridEnabled, _settings.GridSize, _settings.GridCellSize, _settings.GridColor);
    }

    /// <summary>
    /// Binding only resyncs the widgets; the floor is rebuilt only at startup and by edits.
    /// </summary>
    public override void Bind(InspectorContext ctx) => Refresh();

    // ---------------- undoable edits ----------------

    /// <summary>Runs a discrete grid edit as an `EditorCommand`: snapshot the grid state before and after, so undo/redo restores every
    /// grid parameter (toggle/size/cell/colour) and rebuilds the visible floor. <paramref name="apply"/> mutates
    /// `SceneSettings` live (the snapshot afterwards captures it), then the floor is rebuilt — same for undo/redo.</summary>
    private void Edit(string key, System.Action apply)
    {
        // Without settings the widget change is dropped and no undo entry is made.
        if (_settings == null) return;
        var settings = _settings;
        var grid = _grid;
        System.Action<GridState> restore = g =>
        {
            // Restores every grid field, then rebuilds. Undo and redo both refresh the visible
            // floor this way.
            g.ApplyTo(settings);
            if (grid != null) grid.Build(settings.GridEnabled, settings.GridSize, settings.GridCellSize, settings.GridColor);
        };
        // Both snapshots capture the whole GridState, so one command covers toggle, size, cell and
        // colour together.
        EditScope.Run(_editor != null ? _editor.Undo : null, settings, key, () => GridState.Capture(settings), restore,
            mutate: () => { apply(); if (grid != null) grid.Build(settings.GridEnabled, settings.GridSize, settings.GridCellSize, settings.GridColor); });
    }

    // ---------------- display ----------------

    /// <summary>Pulls the widgets from `SceneSettings` without re-triggering handlers.</summary>
    private void Refresh()
    {
        if (_settings == null) return;
        _refreshing = true;

        if (_enableToggle != null) _enableToggle.SetIsOnWithoutNotify(_settings.GridEnabled);
        if (_size != null) _size.SetValueWithoutNotify(_settings.GridSize);
        if (_cell != null) _cell.SetValueWithoutNotify(_settings.GridCellSize);
        // The picker's Init is covered by `_refreshing` in case it raises ColorChanged.
        if (_colorPicker != null)
            _colorPicker.Init(_settings.GridColor);

        UpdateAllValues();
        _refreshing = false;
    }

    // ---------------- slider value labels ----------------

    /// <summary>Finds the value-readout <c>TMP_Text</c> for <paramref name="s"/> (the second <c>TMP_Text</c> under its parent, inactive
    /// ones included), activates it and registers it as the slider's value label.</summary>
    private void RegisterValue(Slider s)
    {
        if (s == null || s.transform.parent == null) return;
        // Inactive texts are included. Index 0 is taken to be the slider's own caption, so index 1
        // is the readout. With fewer than two texts the slider gets no label.
        TMPro.TMP_Text[] texts = s.transform.parent.GetComponentsInChildren<TMPro.TMP_Text>(true);
        if (texts.Length > 1)
        {
            texts[1].gameObject.SetActive(true);   // "SliderValue"
            _values[s] = texts[1];
        }
    }

    /// <summary>Writes the slider's current value (2dp) into its bound value label, if any.</summary>
    private void UpdateValue(Slider s)
    {
        if (s != null && _values.TryGetValue(s, out TMPro.TMP_Text t) && t != null)
            t.text = s.value.ToString("0.##");
    }

    /// <summary>Refreshes every bound value label from its current slider value.</summary>
    private void UpdateAllValues()
    {
        // Same "0.##" format as UpdateValue, e.g. 0.333 shows "0.33".
        foreach (var kv in _values) if (kv.Value != null) kv.Value.text = kv.Key.value.ToString("0.##");
    }

    /// <summary>Sets slider ranges and turns whole-number mode off so float values are kept.</summary>
    private static void SetRange(Slider s, float min, float max)
    {
        if (s == null) return;
        s.minValue = min;
        s.maxValue = max;
        // Whole-number mode would round the cell slider's 0.1 minimum to an integer.
        s.wholeNumbers = false;
    }
}
