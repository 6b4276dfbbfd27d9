/*
 * Keeps one lazily created label shared by all callers. Show reparents it under the anchor's root,
 * raises it by the anchor's rect height, sets the text and activates it. Hide only deactivates it,
 * so the object is reused.
 */
using TMPro;
using UnityEngine;

/// <summary>One shared tooltip label, shown above a control with a short text.</summary>
public static class HelpTipView
{
    private static TextMeshProUGUI _text;

    public static void Show(RectTransform anchor, string text)
    {
        // A null anchor or empty text leaves the current label untouched.
        if (anchor == null || string.IsNullOrEmpty(text)) return;
        if (_text == null)
        {
            var go = new GameObject("HelpTip", typeof(RectTransform));
            _text = go.AddComponent<TextMeshProUGUI>();
            // Off as a raycast target, so the label never takes clicks from controls beneath it.
            _text.raycastTarget = false;
        }
        _text.transform.SetParent(anchor.root, false);
        _text.rectTransform.position = anchor.position + new Vector3(0f, anchor.rect.height, 0f);
        _text.text = text;
        _text.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (_text != null) _text.gameObject.SetActive(false);
    }
}
