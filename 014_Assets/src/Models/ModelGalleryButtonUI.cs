/*
 * Shows one gallery entry as a button with a title, a background sprite picked from its selected,
 * downloaded and failed state, and a horizontal fill bar for download progress. Init sets the
 * click to report the entry's index and resets every state flag. Each setter changes one flag,
 * toggles its state object where there is one, and then redraws everything through RefreshVisuals.
 * Every redraw first fills any reference still left unset by searching the children by name or
 * component type.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModelGalleryButtonUI : MonoBehaviour
{
    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private TextMeshProUGUI _progressText;
    [SerializeField] private Image _background;
    [SerializeField] private Image _progressFillImage;
    [SerializeField] private GameObject _selectedState;
    [SerializeField] private GameObject _loadingState;
    [SerializeField] private GameObject _failedState;
    [SerializeField] private Color _normalTextColor = Color.white;
    [SerializeField] private Color _selectedTextColor = Color.black;
    [SerializeField] private Color _failedTextColor = Color.white;
    [SerializeField] private Sprite _notDownloadedSprite;
    [SerializeField] private Sprite _downloadedSprite;
    [SerializeField] private Sprite _selectedNotDownloadedSprite;
    [SerializeField] private Sprite _selectedDownloadedSprite;
    [SerializeField] private Sprite _failedSprite;

    private string _title = string.Empty;
    private int _index;
    private Action<int> _onClick;
    private bool _isSelected;
    private bool _isLoaded;
    private bool _isLoading;
    private bool _isFailed;
    private float _progress01;

    public void Init(string title, int index, Action<int> onClick)
    {
        // References are resolved before the listener is added, so a button that is only found
        // among the children still gets wired.
        EnsureReferences();
        _index = index;
        _onClick = onClick;
        _title = title ?? string.Empty;
        if (_button != null)
        {
            // Clearing first means that calling Init again on a reused button still fires the
            // callback only once per click.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(HandleClick);
        }

        // Each setter redraws on its own. These calls leave the entry not selected, not loaded,
        // not loading and not failed, with zero progress.
        SetSelected(false);
        SetLoaded(false);
        SetLoading(false);
        SetFailed(false);
        SetProgress01(0f);
        RefreshVisuals();
    }

    public void SetSelected(bool value)
    {
        _isSelected = value;
        if (_selectedState != null)
            _selectedState.SetActive(value);
        RefreshVisuals();
    }

    public void SetLoaded(bool value)
    {
        _isLoaded = value;
        RefreshVisuals();
    }

    public void SetLoading(bool value)
    {
        _isLoading = value;
        if (_loadingState != null)
            _loadingState.SetActive(value);
        RefreshVisuals();
    }

    public void SetFailed(bool value)
    {
        _isFailed = value;
        if (_failedState != null)
            _failedState.SetActive(value);
        RefreshVisuals();
    }

    public void SetProgress01(float value)
    {
        // Out-of-range input is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
        _progress01 = Mathf.Clamp01(value);
        RefreshVisuals();
    }

    private void RefreshVisuals()
    {
        EnsureReferences();

        if (_label != null)
        {
            _label.text = _title;
            // Failed takes priority over selected: an entry that is both failed and selected uses
            // _failedTextColor.
            _label.color = _isFailed ? _failedTextColor : (_isSelected ? _selectedTextColor : _normalTextColor);
        }

        if (_progressText != null)
        {
            // The progress text is hidden on every redraw, so progress is only shown through the
            // fill image.
            _progressText.gameObject.SetActive(false);
        }

        if (_progressFillImage != null)
        {
            _progressFillImage.fillAmount = _isLoaded ? 1f : _progress01;
            // The bar shows only when the entry is not failed and not loaded, and is either
            // loading or has progress above zero. For example, a load that has started at 0
            // progress shows an empty bar.
            _progressFillImage.gameObject.SetActive(!_isFailed && !_isLoaded && (_isLoading || _progress01 > 0f));
        }

        if (_background != null)
        {
            var stateSprite = ResolveStateSprite();
            // A null result keeps whatever sprite the background already has.
            if (stateSprite != null)
                _background.sprite = stateSprite;
        }
    }

    private Sprite ResolveStateSprite()
    {
        // Failed wins only when a failed sprite exists. Otherwise the selected and loaded checks
        // below decide.
        if (_isFailed && _failedSprite != null)
            return _failedSprite;

        if (_isSelected)
            return _isLoaded ? _selectedDownloadedSprite : _selectedNotDownloadedSprite;

        return _isLoaded ? _downloadedSprite : _notDownloadedSprite;
    }

    private void EnsureReferences()
    {
        if (_button == null)
            _button = GetComponentInChildren<Button>(true);

        if (_label == null)
        {
            // Prefers the child named "Text (TMP)" under the button. Failing that, it takes the
            // first TextMeshProUGUI anywhere under this object, including inactive ones.
            var labelTransform = _button != null ? FindChild(_button.transform, "Text (TMP)") : null;
            _label = labelTransform != null ? labelTransform.GetComponent<TextMeshProUGUI>() : GetComponentInChildren<TextMeshProUGUI>(true);
        }

        if (_background == null)
        {
            if (_button != null)
                _background = _button.targetGraphic as Image;
            if (_background == null)
                _background = GetComponentInChildren<Image>(true);
        }

        if (_progressText == null)
        {
            var progressTextTransform = FindChild(transform, "ProgressText");
            if (progressTextTransform != null)
                _progressText = progressTextTransform.GetComponent<TextMeshProUGUI>();
        }

        if (_progressFillImage == null)
        {
            var progressFillTransform = FindChild(transform, "GalleryModelDownloading");
            if (progressFillTransform != null)
                _progressFillImage = progressFillTransform.GetComponent<Image>();
        }

        // Unset plain sprites take the background's sprite at the time of the first resolution.
        // Once they are non-null they are never re-read.
        if (_notDownloadedSprite == null && _background != null)
            _notDownloadedSprite = _background.sprite;
        if (_downloadedSprite == null && _background != null)
            _downloadedSprite = _background.sprite;
        // Both selected sprites come from the same child image, so selected entries look alike
        // whether downloaded or not.
        if (_selectedNotDownloadedSprite == null)
            _selectedNotDownloadedSprite = ResolveChildSprite("GalleryButtonSelected", _background != null ? _background.sprite : null);
        if (_selectedDownloadedSprite == null)
            _selectedDownloadedSprite = ResolveChildSprite("GalleryButtonSelected", _background != null ? _background.sprite : null);
        if (_failedSprite == null)
            _failedSprite = ResolveChildSprite("GalleryModelFailed", _background != null ? _background.sprite : null);

        if (_progressFillImage != null)
        {
            // A horizontal fill from origin 0 makes fillAmount read as progress from the left
            // edge.
            _progressFillImage.type = Image.Type.Filled;
            _progressFillImage.fillMethod = Image.FillMethod.Horizontal;
            _progressFillImage.fillOrigin = 0;
            // The GalleryDownloading child inside the fill image is hidden on every resolution.
            var downloadingMarker = FindChild(_progressFillImage.transform, "GalleryDownloading");
            if (downloadingMarker != null)
                downloadingMarker.gameObject.SetActive(false);
        }
    }

    private Sprite ResolveChildSprite(string childName, Sprite fallback)
    {
        var child = FindChild(transform, childName);
        var image = child != null ? child.GetComponent<Image>() : null;
        // The fallback is used when there is no such child, the child has no Image, or the Image
        // has no sprite.
        return image != null && image.sprite != null ? image.sprite : fallback;
    }

    private Transform FindChild(Transform root, string childName)
    {
        // This is a depth-first search: the root itself is checked first, and the first match in
        // child order wins.
        if (root == null)
        {
            return null;
        }

        if (root.name == childName)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            var match = FindChild(root.GetChild(i), childName);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    private void HandleClick()
    {
        // Reports the index given to Init, not the button's position in the hierarchy.
        _onClick?.Invoke(_index);
    }

    private void OnDestroy()
    {
        // Drops the click listeners when this component is destroyed.
        if (_button != null)
            _button.onClick.RemoveAllListeners();
    }
}
