/*
 * Fills a message panel with a primary text, an optional secondary text and an optional icon, and
 * tracks added buttons so ClearButtons can destroy them together. Text is set either directly or
 * through a localized string. A localized string's StringChanged keeps its label current, and
 * OnDestroy unsubscribes the last string of each kind.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class UIPanel : MonoBehaviour
{
    [SerializeField] 
    private TextMeshProUGUI _primaryText;
    [SerializeField]
    private TextMeshProUGUI _additionalText;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Transform _buttonRoot;
    [SerializeField] 
    private RectTransform _root;
    public Transform ButtonRoot => _buttonRoot;
    public RectTransform Root => _root;
    
    private LocalizedString _primaryLS;
    private LocalizedString _additionalLS;
    
    private readonly List<UIPanelButton> _buttons = new();

    public void SetPrimaryMessageRaw(string text)
    {
        UpdatePrimaryText(text);
    }

    public void SetAdditionalMessageRaw(string text)
    {
        if (_additionalText == null)
            return;

        // A null or empty text hides the secondary text object instead of showing an empty line.
        bool hasAdditional = !string.IsNullOrEmpty(text);
        _additionalText.gameObject.SetActive(hasAdditional);
        if (hasAdditional)
        {
            UpdateAdditionalText(text);
        }
    }
    
    public void SetPrimaryMessage(LocalizedString ls)
    {
        _primaryLS = ls;
        _primaryLS.StringChanged += UpdatePrimaryText;
        // RefreshString makes the string raise StringChanged, which writes the primary label
        // through UpdatePrimaryText.
        _primaryLS.RefreshString();
    }

    public void SetAdditionalMessage(LocalizedString ls)
    {
        if (_additionalText == null)
            return;

        // Unlike the raw setter, only a null localized string hides the line; any non-null string
        // shows it.
        bool hasAdditional = ls != null;
        _additionalText.gameObject.SetActive(hasAdditional);
        if (hasAdditional)
        {
            _additionalLS = ls;
            _additionalLS.StringChanged += UpdateAdditionalText;
            _additionalLS.RefreshString();
        }
    }
    
    private void UpdatePrimaryText(string text)
    {
        _primaryText.text = text;
    }

    private void UpdateAdditionalText(string text)
    {
        _additionalText.text = text;
    }
    
    private void OnDestroy()
    {
        if (_primaryLS != null)
            _primaryLS.StringChanged -= UpdatePrimaryText;

        if (_additionalLS != null)
            _additionalLS.StringChanged -= UpdateAdditionalText;
    }
    
    public void SetIcon(Sprite sprite)
    {
        bool hasSprite = sprite != null;
        // A null sprite hides the icon object, and the previous sprite stays assigned but unseen.
        _icon.gameObject.SetActive(hasSprite);
        if (hasSprite)
        {
            _icon.sprite = sprite;
        }
    }

    public void ClearButtons()
    {
        // Entries Unity already destroyed compare equal to null and are skipped. The list is
        // emptied afterwards in every case.
        for (int i = _buttons.Count - 1; i >= 0; i--)
        {
            if (_buttons[i] != null)
                Destroy(_buttons[i].gameObject);
        }
        _buttons.Clear();
    }

    public void AddButton(UIPanelButton button)
    {
        // The button is only recorded for ClearButtons; this method does not reparent it under
        // ButtonRoot.
        _buttons.Add(button);
    }
}
