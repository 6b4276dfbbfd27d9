/*
 * Applies one expanded flag to the parts of a collapsible section. Body and row objects are
 * toggled only when their active state differs. The title gets a ▾ or ▸ prefix when glyph is set,
 * and is localized when a key is given. The arrow turns to -90° around Z when the section is open.
 * Null parts are ignored.
 */
using TMPro;
using UnityEngine;

/// <summary>Shared look of collapsible editor sections: body/rows shown or hidden, title with a fold glyph, arrow turned.</summary>
public static class FoldView
{
    public static void ApplyBody(GameObject body, bool expanded)
    {
        if (body != null && body.activeSelf != expanded) body.SetActive(expanded);
    }

    public static void ApplyRows(GameObject[] rows, bool expanded)
    {
        if (rows == null) return;
        for (int i = 0; i < rows.Length; i++) ApplyBody(rows[i], expanded);
    }

    public static void ApplyTitle(TMP_Text label, string key, string title, bool expanded, bool glyph)
    {
        if (label == null) return;
        string text = string.IsNullOrEmpty(key) ? title : ModelViewLocalization.Get(key, title);
        label.text = glyph ? (expanded ? "▾ " : "▸ ") + text : text;
    }

    public static void ApplyArrow(RectTransform arrow, bool expanded)
    {
        if (arrow != null) arrow.localRotation = Quaternion.Euler(0f, 0f, expanded ? -90f : 0f);
    }
}
