using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Narrow, stateless helpers the inspector sections compose. These are part of the
// inspector *framework surface* (not inspector UI itself), so they live alongside
// InspectorSection rather than under Inspector/: a section asks for a capability, and
// the capability knows how to do it. Sections stay free of TMP/LayoutElement/culture.
public static class InspectorWidgets
{
    // Slider readoutMode="custom": pair each slider with a sibling number label that we
    // own and refresh — rows have no protected Refresh() hook to do it declaratively.
    public static void RegisterValue(Dictionary<Slider, TMP_Text> map, Slider s)
    {
        // A slider with no parent row has no sibling label to pair with, so it gets no readout.
        if (map == null || s == null || s.transform.parent == null)
        {
            return;
        }
        // The search includes inactive children, so a readout hidden in the prefab is still found.
        // Results come in hierarchy order.
        var texts = s.transform.parent.GetComponentsInChildren<TMP_Text>(true);
        // The second text under the row is taken as the value label. A row with fewer than two
        // texts gets no readout and stays out of the map.
        if (texts.Length > 1)
        {
            texts[1].gameObject.SetActive(true);
            map[s] = texts[1];
        }
    }

    public static void UpdateValue(Dictionary<Slider, TMP_Text> map, Slider s)
    {
        if (map == null || s == null)
        {
            return;
        }
        if (map.TryGetValue(s, out var label) && label != null)
        {
            // "0.##" drops trailing zeros: 2 → "2", 0.5 → "0.5", 1.234 → "1.23". The decimal
            // separator follows the current culture.
            label.text = s.value.ToString("0.##");
        }
    }

    public static void UpdateAllValues(Dictionary<Slider, TMP_Text> map)
    {
        if (map == null)
        {
            return;
        }
        foreach (var kv in map)
        {
            if (kv.Value != null)
            {
                kv.Value.text = kv.Key.value.ToString("0.##");
            }
        }
    }

    public static void SetRange(Slider s, float min, float max)
    {
        if (s == null)
        {
            return;
        }
        s.minValue = min;
        s.maxValue = max;
    }

    // A slider's row is its prefab parent (holds the label + the slider body).
    public static void SetRowActive(Slider s, bool on)
    {
        if (s == null || s.transform.parent == null)
        {
            return;
        }
        var row = s.transform.parent.gameObject;
        if (row.activeSelf != on)
        {
            row.SetActive(on);
        }
    }

    // Plain hierarchy row (e.g. the mechanical / emission sub-blocks). No-op if unwired.
    public static void SetRowActive(GameObject row, bool on)
    {
        if (row != null && row.activeSelf != on)
        {
            row.SetActive(on);
        }
    }

    // ---------------- compound-control math (pad/wheel) ----------------

    public static float Parse(string text, float fallback)
    {
        // Empty, whitespace-only or unparsable text yields the fallback, never an exception.
        return TryParse(text, out float v) ? v : fallback;
    }

    public static bool TryParse(string text, out float value)
    {
        value = 0f;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        // Commas become dots before an invariant-culture parse, so "1,5" reads as 1.5 in any
        // locale. "1,000" therefore becomes 1, not 1000.
        return float.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
