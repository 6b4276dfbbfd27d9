/*
 * Builds one selectable color button per configured entry under a root, highlights the button
 * whose key matches the chosen one, and writes the chosen key and color into user settings before
 * forwarding them to the selection callback. Init must run first: it stores settings and callback,
 * spawns the buttons, then restores the saved key. Later button clicks and calls to
 * ApplySelectionFromSave all go through SelectInternal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfileColorButtonsController : MonoBehaviour
{
    [Header("Config")]
    [SerializeField] private List<ColorEntry> _colors = new();

    [SerializeField] private Transform _root;

    [SerializeField] private ProfileColorButtonUI _buttonPrefab;

    [Serializable]
    public struct ColorEntry
    {
        public string key;
        public Color color;
    }

    private UserSettings _userSettings;
    private Action<string, Color> _onSelected;
    private string _selectedKey;
    /// <summary>
    /// Buttons in the same order as the non-blank entries of _colors; index 0 is the fallback
    /// selection.
    /// </summary>
    private readonly List<ProfileColorButtonUI> _spawned = new();

    public void Init(UserSettings settings, Action<string, Color> onSelected)
    {
        _userSettings = settings;
        _onSelected = onSelected;

        RebuildButtons();
        ApplySelectionFromSave(_userSettings != null ? _userSettings.GetCustomizationColorKey() : "", immediate: true);
    }

    public void ApplySelectionFromSave(string key, bool immediate)
    {
        if (_spawned.Count == 0)
            RebuildButtons();

        // Still empty means no root, no prefab or no non-blank entry, so nothing is selected and
        // the callback is not invoked.
        if (_spawned.Count == 0)
            return;

        string normalized = key ?? "";
        ProfileColorButtonUI target = null;

        // A null, empty or unmatched key falls back to the first spawned button, so a saved key
        // that is no longer in _colors selects the first entry and still fires the callback.
        if (!string.IsNullOrWhiteSpace(normalized))
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                if (_spawned[i] == null)
                    continue;
                if (string.Equals(_spawned[i].Key, normalized, StringComparison.Ordinal))
                {
                    target = _spawned[i];
                    break;
                }
            }
        }

        if (target == null)
            target = _spawned[0];

        SelectInternal(target.Key, target.Color, immediate, invokeCallback: true);
    }

    private void RebuildButtons()
    {
        if (_root == null || _buttonPrefab == null)
            return;

        // Children are destroyed in reverse order. Unity's Destroy takes effect at the end of the
        // frame, so the old objects still exist this frame but are no longer tracked.
        int childCount = _root.childCount;
        for (int i = childCount - 1; i >= 0; i--)
            Destroy(_root.GetChild(i).gameObject);

        _spawned.Clear();

        for (int i = 0; i < _colors.Count; i++)
        {
            var entry = _colors[i];
            if (string.IsNullOrWhiteSpace(entry.key))
                continue;

            var instance = Instantiate(_buttonPrefab, _root, false);
            const bool selectedByDefault = false;
            instance.Init(entry.key, entry.color, selectedByDefault, OnButtonClicked);
            _spawned.Add(instance);
        }
    }

    private void OnButtonClicked(string key, Color color)
    {
        SelectInternal(key, color, immediate: false, invokeCallback: true);
    }

    private void SelectInternal(string key, Color color, bool immediate, bool invokeCallback)
    {
        if (string.IsNullOrWhiteSpace(key) || _spawned.Count == 0)
            return;

        _selectedKey = key;

        for (int i = 0; i < _spawned.Count; i++)
        {
            var item = _spawned[i];
            if (item == null)
                continue;
            // The ordinal comparison is case-sensitive, so keys that differ only in case belong to
            // different buttons.
            bool matched = string.Equals(item.Key, key, StringComparison.Ordinal);
            item.SetSelected(matched, immediate);
        }

        // The key and color are saved here even when no callback is registered.
        if (_userSettings != null)
        {
            _userSettings.SetCustomizationColorKey(key);
            _userSettings.SetCustomizationColor(color);
        }

        if (invokeCallback)
            _onSelected?.Invoke(key, color);
    }
}
