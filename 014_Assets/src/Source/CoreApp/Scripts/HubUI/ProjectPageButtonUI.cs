/*
 * Shows a page number, pageIndex + 1 (index 0 reads "1"), and tints its background while its page
 * is current. A click reports the zero-based index through the stored callback. Calling Init again
 * replaces both the callback and the click listener.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProjectPageButtonUI : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private Image _background;

    // Цвет фона кнопки текущей (выбранной) страницы.
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _selectedColor = Color.yellow;

    private int _pageIndex;
    private Action<int> _onClick;

    public void Init(int pageIndex, bool isSelected, Action<int> onClick)
    {
        _pageIndex = pageIndex;
        _onClick = onClick;

        _label.text = (pageIndex + 1).ToString();
        SetSelected(isSelected);

        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(() => _onClick?.Invoke(_pageIndex));
    }

    public void SetSelected(bool selected)
    {
        if (_background != null)
            _background.color = selected ? _selectedColor : _normalColor;
    }

    private void OnDestroy()
    {
        _button.onClick.RemoveAllListeners();
    }
}
