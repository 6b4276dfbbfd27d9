/*
 * A selectable color swatch. Init stores a key and color, tints the icon and applies the starting
 * selection without animation. A click only reports the key and color to the callback, so the
 * owner has to call SetSelected, which tweens the background to _selectedScale or back to normal.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProfileColorButtonUI : MonoBehaviour
{
    [Header("Selection Visual")]
    [SerializeField] private float _selectedScale = 1.15f;
    [SerializeField] private float _tweenDuration = 0.14f;

    [SerializeField] private Image _background;
    [SerializeField] private Image _icon;
    [SerializeField] private Button _button;

    private string _key;
    private Color _color;
    private Action<string, Color> _onClick;
    private Vector3 _defaultBgScale;
    private Tween _bgTween;
    private bool _isSelected;
    public string Key => _key;
    public Color Color => _color;
    public bool IsSelected => _isSelected;

    private void Awake()
    {
        if (_background != null)
            _defaultBgScale = Vector3.one;

        if (_button != null)
        {
            // Clearing first makes HandleClick the only handler, including over any listeners set
            // in the Inspector.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(HandleClick);
        }
    }
    
    public void Init(string key, Color color, bool isSelected, Action<string, Color> onClick)
    {
        // A null key is stored as an empty string, so Key is never null.
        _key = key ?? "";
        _color = color;
        _onClick = onClick;

        if (_icon != null)
            _icon.color = _color;

        SetSelected(isSelected, true);
    }

    public void SetSelected(bool selected, bool immediate)
    {
        _isSelected = selected;
        if (_background == null)
            return;

        // Kill(false) stops the running tween without jumping to its end, so the new tween starts
        // from the current scale. Example: the target is 1.15 when selected and 1 otherwise, and
        // the duration is at least 0.01 seconds.
        _bgTween?.Kill(false);
        Vector3 target = _defaultBgScale * (_isSelected ? _selectedScale : 1f);
        if (immediate)
        {
            _background.rectTransform.localScale = target;
        }
        else
        {
            _bgTween = _background.rectTransform
                .DOScale(target, Mathf.Max(0.01f, _tweenDuration))
                .SetEase(Ease.OutCubic);
            _bgTween.Pause();
            _bgTween.Play();
        }
    }
    
    private void HandleClick()
    {
        _onClick?.Invoke(_key, _color);
    }

    private void OnDestroy()
    {
        // Stops any running scale tween and detaches the click handler when the object goes away.
        _bgTween?.Kill(false);
        if (_button != null)
            _button.onClick.RemoveAllListeners();
    }
}
