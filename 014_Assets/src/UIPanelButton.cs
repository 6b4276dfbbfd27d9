/*
 * Drives one panel button. Its label comes from plain text or a localized string, and a press runs
 * the callback and then the close action given to SetCloseAction. Each Init clears earlier click
 * listeners, so one press runs OnPress once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class UIPanelButton : MonoBehaviour
{
    [SerializeField] 
    private Button _button;
    [SerializeField] 
    private TextMeshProUGUI _label;

    private LocalizedString _curLS;
    private Action _close;

    private Action _callback;

    private bool _override;

    public void InitRaw(string text, Action cb, bool overrideCallback)
    {
        _callback = cb;
        _override = overrideCallback;

        UpdateText(text);

        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(OnPress);
    }
    
    public void Init(LocalizedString ls, Action cb, bool overrideCallback)
    {
        _callback = cb;
        _override = overrideCallback;
        _curLS = ls;

        _curLS.StringChanged += UpdateText;
        _curLS.RefreshString();

        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(OnPress);
    }

    private void UpdateText(string text) => _label.text = text;

    private void OnDestroy()
    {
        if (_curLS != null)
            _curLS.StringChanged -= UpdateText;
    }

    public void SetCloseAction(Action c) => _close = c;

    private void OnPress() 
    {
        // The callback runs first and the close action second, and either one is skipped when
        // null.
        _callback?.Invoke();
        _close?.Invoke();
    }
}
