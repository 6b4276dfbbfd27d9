/*
 * Maps tag strings to colors. It prefers the global TagColorsService and falls back to the
 * inspector array only when that service is missing or empty. Init must run before GetColor, which
 * otherwise finds no source and returns white.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GroupColorsStore : MonoBehaviour
{
    [SerializeField]
    DepartmentColor[] departmentColors;

    public Dictionary<string, Color> DepColor { get; private set; }

    TagColorsService _tagColors;
    bool _useGlobal;

    public void Init()
    {
        DepColor = new Dictionary<string, Color>();

        _tagColors = ServiceLocator.Resolve<TagColorsService>();
        _useGlobal = _tagColors != null && _tagColors.Colors != null && _tagColors.Colors.Count > 0;

        if (_useGlobal)
        {
            // Keep DepColor for compatibility (optional)
            foreach (var kv in _tagColors.Colors)
                DepColor[kv.Key] = kv.Value;

            return;
        }

        // Legacy fallback (only if global is empty)
        if (departmentColors == null) return;

        for (int i = 0; i < departmentColors.Length; i++)
        {
            var item = departmentColors[i];
            // Keys are trimmed and blank tags are skipped; a repeated tag keeps the color of its
            // last entry.
            var key = string.IsNullOrWhiteSpace(item.DepartmentTag) ? null : item.DepartmentTag.Trim();
            if (!string.IsNullOrWhiteSpace(key))
                DepColor[key] = item.Color;
        }
    }

    public Color GetColor(string tag)
    {
        // Null or blank tags give white.
        if (string.IsNullOrWhiteSpace(tag)) return Color.white;

        var t = tag.Trim();

        // In global mode the service is queried directly; DepColor is a copy that GetColor does
        // not read.
        if (_useGlobal && _tagColors != null)
            return _tagColors.GetColorOrWhite(t);

        // Legacy fallback
        if (DepColor != null && DepColor.TryGetValue(t, out var c))
            return c;

        return Color.white;
    }

    [Serializable]
    public struct DepartmentColor
    {
        public string DepartmentTag;
        public Color Color;
    }
}
