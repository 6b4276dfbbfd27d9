using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Model switcher for the compact view: a dropdown lists every model, with Prev/Next arrows
/// flanking it. When a scene is assigned, the list mirrors that scene's sub-models and picks
/// are forwarded to it.
/// </summary>
public class CompactModelSwitcher : MonoBehaviour
{
    [SerializeField] private GameObject _root;
    [SerializeField] private TMP_Dropdown _dropdown;
    [SerializeField] private Button _prevButton;
    [SerializeField] private Button _nextButton;

    [Tooltip("Viewer only: the scene whose units this switcher lists and selects. Leave empty in the editor.")]
    [SerializeField] private ModelSceneController _scene;

    [Tooltip("Show the row with fewer than two models too (placeholders when there are none). A test switch.")]
    [SerializeField] private bool _alwaysShow;

    private readonly List<string> _names = new List<string>();
    private int _selected = -1;
    private bool _syncing;

    /// <summary>Raised when the user picks (or cycles to) a different model. Index into the list given to <see cref="SetModels"/>.</summary>
    public event Action<int> SelectionChanged;

    /// <summary>Raised by <see cref="RequestRemove"/> with the index of the model to remove.</summary>
    public event Action<int> RemoveRequested;

    public void RequestRemove(int index)
    {
        // Close the open list before handing the removal on.
        if (_dropdown != null) _dropdown.Hide();
        // Hide runs first, so the list is already closed when listeners act on the removal.
        RemoveRequested?.Invoke(index);
    }

    public int Count => _names.Count;
    public int Selected => _selected;

    /// <summary>True while the switcher row is shown.</summary>
    public bool IsShown => _root != null && _root.activeSelf;

    private void OnEnable()
    {
        if (_scene != null) _scene.SubModelsChanged += MirrorScene;
        if (_dropdown != null) _dropdown.onValueChanged.AddListener(OnDropdown);
        if (_prevButton != null) _prevButton.onClick.AddListener(OnPrev);
        if (_nextButton != null) _nextButton.onClick.AddListener(OnNext);
        // With a scene assigned, each enable rebuilds the list from it and replaces any list given
        // to SetModels.
        if (_scene != null) MirrorScene();
        else Refresh();
    }

    private void OnDisable()
    {
        if (_scene != null) _scene.SubModelsChanged -= MirrorScene;
        if (_dropdown != null) _dropdown.onValueChanged.RemoveListener(OnDropdown);
        if (_prevButton != null) _prevButton.onClick.RemoveListener(OnPrev);
        if (_nextButton != null) _nextButton.onClick.RemoveListener(OnNext);
    }

    /// <summary>
    /// Replaces the listed model names and selects <paramref name="selected"/> (clamped to the list).
    /// </summary>
    public void SetModels(IReadOnlyList<string> names, int selected = 0)
    {
        _names.Clear();
        if (names != null) _names.AddRange(names);
        // -1 marks "no selection" and is only used when the list is empty.
        _selected = _names.Count == 0 ? -1 : Mathf.Clamp(selected, 0, _names.Count - 1);
        Refresh();
    }

    public void SelectWithoutNotify(int index)
    {
        if (_names.Count == 0) return;
        _selected = Mathf.Clamp(index, 0, _names.Count - 1);
        SyncDropdown();
    }

    /// <summary>
    /// Rebuilds the list from the scene's sub-models and takes over the scene's selected index.
    /// </summary>
    private void MirrorScene()
    {
        _names.Clear();
        // A null name becomes "", so there is still one entry per sub-model and indices stay
        // aligned with the scene.
        for (int i = 0; i < _scene.SubModelCount; i++) _names.Add(_scene.SubModelName(i) ?? "");
        _selected = _names.Count == 0 ? -1 : Mathf.Clamp(_scene.SubModelIndex, 0, _names.Count - 1);
        Refresh();
    }

    private void Update()
    {
        // Follow selections made elsewhere in the scene, as long as the list matches the scene.
        if (_scene == null || _names.Count == 0 || _names.Count != _scene.SubModelCount) return;
        int scene = _scene.SubModelIndex;
        // A negative scene index is ignored and the current pick stays. SelectWithoutNotify
        // neither raises SelectionChanged nor calls back into the scene, so following the scene
        // cannot loop.
        if (scene >= 0 && scene != _selected) SelectWithoutNotify(scene);
    }

    private void Refresh()
    {
        bool show = _names.Count >= 2 || _alwaysShow;
        if (_root != null && _root.activeSelf != show) _root.SetActive(show);
        if (!show || _dropdown == null) return;

        // Only reached with no names and _alwaysShow set. With one name and _alwaysShow, that
        // single name is listed.
        List<string> options = _names.Count > 0 ? _names : new List<string> { "Model 1", "Model 2", "Model 3" };

        // Value changes are programmatic; never treat them as user selection.
        _syncing = true;
        _dropdown.ClearOptions();
        _dropdown.AddOptions(options);
        _syncing = false;

        SyncDropdown();
    }

    private void SyncDropdown()
    {
        if (_dropdown == null) return;

        _syncing = true;
        // With an empty list _selected is -1, and the dropdown then shows its first option.
        _dropdown.SetValueWithoutNotify(Mathf.Max(0, _selected));
        _dropdown.RefreshShownValue();
        _syncing = false;
    }

    private void OnDropdown(int index)
    {
        // Ignores value changes made by Refresh, SyncDropdown and the placeholder cycling.
        if (_syncing) return;
        Choose(index);
    }

    // Arrows walk from the live highlight, falling back to the displayed value when no model list
    // has been supplied.
    private void OnPrev() => Choose((_dropdown != null && _names.Count == 0 ? _dropdown.value : _selected) - 1);
    private void OnNext() => Choose((_dropdown != null && _names.Count == 0 ? _dropdown.value : _selected) + 1);

    private void Choose(int index)
    {
        int count = _names.Count;
        // A single model has nothing to switch to, so no selection changes and no event fires.
        if (count < 2)
        {
            // Placeholder rows have no real selection; only cycle the displayed value.
            if (_alwaysShow && count == 0 && _dropdown != null && _dropdown.options.Count > 0)
            {
                int optionCount = _dropdown.options.Count;
                // Same wrap-around as the real list, over the placeholder options. For example,
                // Prev from option 0 of 3 shows option 2.
                int shown = (index % optionCount + optionCount) % optionCount;
                _syncing = true;
                _dropdown.SetValueWithoutNotify(shown);
                _dropdown.RefreshShownValue();
                _syncing = false;
            }
            return;
        }
        // C# % keeps the dividend's sign, so adding count once more keeps the result in [0,
        // count). With 3 models, index -1 gives 2 and index 3 gives 0, so the arrows wrap around.
        _selected = (index % count + count) % count;
        SyncDropdown();
        // The scene is switched before SelectionChanged fires, so listeners already see the new
        // sub-model.
        if (_scene != null) _scene.SelectSubModel(_selected);
        SelectionChanged?.Invoke(_selected);
    }
}
