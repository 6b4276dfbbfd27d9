/*
 * Drives one emote button: sets its icon, keeps its text in sync with a localized string, switches
 * its background between a normal and a highlight color, and holds one click callback at a time.
 * The menus instantiate it from a prefab and then call Setup, SetHighlighted and SetClickCallback
 * on it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class EmoteUI : MonoBehaviour
{
    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Image _backGround;

    [SerializeField]
    private TMP_Text _label;

    [SerializeField]
    private Button _button;

    private readonly string _normalColorString = "#303030";

    private readonly string _highlightColorString = "#595959";

    private Color _normalColor;
    private Color _highlightColor;

    private LocalizedString _boundLabel;

    private void Awake()
    {
        // Colors are parsed once here, so SetHighlighted relies on Awake having run.
        ColorUtility.TryParseHtmlString(_normalColorString, out _normalColor);
        ColorUtility.TryParseHtmlString(_highlightColorString, out _highlightColor);
    }

    public void Setup(Sprite icon, LocalizedString label)
    {
        if (_icon != null)
            _icon.sprite = icon;

        BindLabel(label);
    }

    public void SetHighlighted(bool value)
    {
        if (_backGround != null)
            _backGround.color = value ? _highlightColor : _normalColor;
    }

    public void SetClickCallback(Action callback)
    {
        if (_button == null)
            return;

        // Replaces rather than adds, so rebuilding a menu leaves no old callback attached; a null
        // callback just clears the button.
        _button.onClick.RemoveAllListeners();

        if (callback != null)
            _button.onClick.AddListener(() => callback());
    }

    private void BindLabel(LocalizedString ls)
    {
        // Rebinding detaches the old string first, since the same localized string object can also
        // be bound by a menu's center display.
        if (_boundLabel != null)
            _boundLabel.StringChanged -= OnLabelChanged;

        _boundLabel = ls;

        if (_label == null)
            return;

        if (_boundLabel == null || _boundLabel.IsEmpty)
        {
            _label.text = "";
            return;
        }

        _boundLabel.StringChanged += OnLabelChanged;
        _boundLabel.RefreshString();
    }

    private void OnLabelChanged(string value)
    {
        if (_label == null)
            return;

        _label.text = value ?? "";
    }

    private void OnDestroy()
    {
        if (_boundLabel != null)
            _boundLabel.StringChanged -= OnLabelChanged;

        if (_button != null)
            _button.onClick.RemoveAllListeners();
    }
}
