/*
 * Shows one modal dialog at a time. OpenPanel queues a request and opens it only when no panel is
 * open or animating, and the completion of each close animation opens the next queued request. A
 * request becomes a fresh panel instance where raw text wins over localized text, with an optional
 * mapped icon and an Ok-only, Yes/No or fallback Ok button layout. Every button receives
 * CloseCurrentPanel as its close action, and Escape runs the layout's default callback before
 * closing. IsOpen turns true only once the open animation has finished.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Centralized panel management for UI dialogs.
/// - Supports Ok / OkCancel / YesNo layouts
/// - Supports icons mapped by PanelIconType
/// - Optional per-button callback override (e.g. close without action)
/// - Includes open/close animations via DOTween
/// </summary>
public class PanelService : MonoBehaviour, IServiceEntry
{
    [Header("References")]
    [SerializeField] private Canvas _canvas;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private RectTransform _panelParent;
    [SerializeField] private UIPanel _panelPrefab;

    [Header("Button Prefabs")]
    [SerializeField] private UIPanelButton _okButtonPrefab;
    [SerializeField] private UIPanelButton _yesButtonPrefab;
    [SerializeField] private UIPanelButton _noButtonPrefab;

    [Header("Icon Mapping")]
    [SerializeField] private List<PanelIconSpritePair> _iconMap;

    [Header("Default Localization Keys")]
    [SerializeField] private LocalizedString _defaultOkLS;
    [SerializeField] private LocalizedString _defaultYesLS;
    [SerializeField] private LocalizedString _defaultNoLS;

    public bool IsOpen { get; private set; }
    /// <summary>
    /// True from the moment opening starts until the close animation ends, because _isAnimating
    /// covers both animations and IsOpen covers the time in between.
    /// </summary>
    public bool IsBusy => IsOpen || _isAnimating;

    private UIPanel _currentPanel;
    private readonly Queue<PanelRequest> _queue = new();
    private Sequence _currentSequence;
    private bool _isAnimating;
    private EscapeActionKind _escapeActionKind = EscapeActionKind.None;
    private Action _escapeActionCallback;

    private void Update()
    {
        // Escape is ignored during either animation, so once closing has begun it cannot run the
        // callback again.
        if (!IsOpen || _isAnimating || _currentPanel == null)
            return;
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;
        // Consume immediately on every open panel to block global HUD hotkeys/systems.
        if (!EscapeKeyGuard.TryConsume())
            return;
        ExecuteEscapeDefaultAction();
    }

    private void ExecuteEscapeDefaultAction()
    {
        try
        {
            // The callback runs before closing, and a throwing callback is logged while the panel
            // still closes from the finally block. If the callback calls OpenPanel, the new
            // request is only queued, because IsOpen is still true at that point.
            _escapeActionCallback?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
        finally
        {
            CloseCurrentPanel();
        }
    }

    private Sprite GetIcon(PanelIconType type)
    {
        if (type == PanelIconType.None)
            return null;
        // This is a linear search in which the first matching entry wins. None or an unmapped type
        // gives null, which is passed to SetIcon as is.
        for (int i = 0; i < _iconMap.Count; i++)
        {
            if (_iconMap[i].Icon == type)
                return _iconMap[i].Sprite;
        }
        return null;
    }

    public void OpenPanel(PanelRequest request)
    {
        _queue.Enqueue(request);
        TryProcessNext();
    }

    private void TryProcessNext()
    {
        // Requests wait in FIFO order until the current panel's close has completed.
        if (IsOpen || _isAnimating)
            return;
        if (_queue.Count == 0)
            return;

        OpenInternal(_queue.Dequeue());
    }

    private void OpenInternal(PanelRequest req)
    {
        _isAnimating = true;
        _currentSequence?.Kill();

        _canvas.gameObject.SetActive(true);
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.interactable = true;
        _canvasGroup.alpha = 0;

        _currentPanel = Instantiate(_panelPrefab, _panelParent);
        RectTransform root = _currentPanel.Root;
        // The canvas starts transparent and the panel starts at 0.8 scale, 80 units below its
        // prefab position. The sequence below brings all three back over 0.2 seconds.
        root.localScale = Vector3.one * 0.8f;
        Vector2 finalPos = root.anchoredPosition;
        root.anchoredPosition = finalPos + new Vector2(0, -80);

        // Message (raw priority)
        if (!string.IsNullOrEmpty(req.PrimaryMessageRaw))
        {
            _currentPanel.SetPrimaryMessageRaw(req.PrimaryMessageRaw);
        }
        else if (req.PrimaryMessageLS != null)
        {
            _currentPanel.SetPrimaryMessage(req.PrimaryMessageLS);
        }

        if (!string.IsNullOrEmpty(req.AdditionalMessageRaw))
        {
            _currentPanel.SetAdditionalMessageRaw(req.AdditionalMessageRaw);
        }
        else if (req.AdditionalMessageLS != null)
        {
            _currentPanel.SetAdditionalMessage(req.AdditionalMessageLS);
        }
        else
        {
            // Safety: ensure stale additional message is cleared when reusing prefab instance.
            _currentPanel.SetAdditionalMessage(null);
        }

        // Icon
        Sprite icon = GetIcon(req.IconType);
        _currentPanel.SetIcon(icon);

        // Clear buttons
        _currentPanel.ClearButtons();

        BuildButtons(req);

        // Resolve ESC behavior priority:
        // 1) Yes/No -> No
        // 2) Ok-only -> Ok
        if (req.YesCallback != null && req.NoCallback != null)
        {
            // Escape mirrors the layout: with both Yes and No set it runs NoCallback. In every
            // other case it runs OkCallback, which may be null, and then Escape only closes the
            // panel.
            _escapeActionKind = EscapeActionKind.No;
            _escapeActionCallback = req.NoCallback;
        }
        else
        {
            _escapeActionKind = EscapeActionKind.Ok;
            _escapeActionCallback = req.OkCallback;
        }

        // Animation
        _currentSequence = DOTween.Sequence().SetUpdate(true)
            .SetLink(gameObject)
            .Join(_canvasGroup.DOFade(1f, 0.2f))
            .Join(root.DOScale(1f, 0.2f))
            .Join(root.DOAnchorPos(finalPos, 0.2f))
            .OnComplete(() =>
            {
                // IsOpen is set only here, so Escape handling and CloseCurrentPanel both wait for
                // the open animation. SetUpdate(true) lets the sequence run while Time.timeScale
                // is zero, and SetLink kills it if this object is destroyed.
                IsOpen = true;
                _isAnimating = false;
            });

        _currentSequence.Play();
    }

    /// <summary>
    /// Ok-only needs OkCallback set with Yes and No both null, and Yes/No needs both set regardless
    /// of Ok. Any other combination, such as Yes alone, falls through to one Ok button with a null
    /// callback.
    /// </summary>
    private void BuildButtons(PanelRequest req)
    {
        // OK only
        if (req.OkCallback != null && req.YesCallback == null && req.NoCallback == null)
        {
            CreateButton(_okButtonPrefab, req.OkLocalizationLS ?? _defaultOkLS,
                req.OkCallback, req.OverrideOkCallback, req.OkLabelRaw);
            return;
        }

        // YES/NO
        if (req.YesCallback != null && req.NoCallback != null)
        {
            // Yes and No always pass true for the override flag, whatever OverrideOkCallback
            // holds.
            CreateButton(_yesButtonPrefab, req.YesLocalizationLS ?? _defaultYesLS,
                req.YesCallback, true, req.YesLabelRaw);

            CreateButton(_noButtonPrefab, req.NoLocalizationLS ?? _defaultNoLS,
                req.NoCallback, true, req.NoLabelRaw);
            return;
        }

        // Fallback safety: if no callbacks provided, show a visible Ok button that closes.
        CreateButton(_okButtonPrefab, req.OkLocalizationLS ?? _defaultOkLS, null, false);
    }

    private void CreateButton(UIPanelButton prefab,
        LocalizedString ls,
        Action cb,
        bool overrideCallback,
        string rawLabel = null)
    {
        // The label falls back to the service defaults when the request gives no localized string,
        // and a non-empty raw label replaces both.
        UIPanelButton btn = Instantiate(prefab, _currentPanel.ButtonRoot);
        // Inject close behavior
        btn.SetCloseAction(CloseCurrentPanel);

        if (!string.IsNullOrEmpty(rawLabel))
            btn.InitRaw(rawLabel, cb, overrideCallback);
        else
            btn.Init(ls, cb, overrideCallback);

        _currentPanel.AddButton(btn);
    }

    public void CloseCurrentPanel()
    {
        // Requests made with no panel or during any animation are ignored, so clicks during the
        // open animation and repeated clicks while closing do nothing.
        if (_currentPanel == null || _isAnimating)
            return;

        CloseInternal();
    }

    private void CloseInternal()
    {
        _isAnimating = true;

        if (_currentSequence != null && _currentSequence.IsActive())
            _currentSequence.Kill();

        RectTransform root = _currentPanel.Root;
        // The close animation starts from wherever the panel is now and reverses the opening in
        // 0.15 seconds.
        Vector2 currentPos = root.anchoredPosition;

        _currentSequence = DOTween.Sequence().SetUpdate(true)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Join(root.DOScale(0.8f, 0.15f))
            .Join(root.DOAnchorPos(currentPos + new Vector2(0, -80), 0.15f))
            .Join(_canvasGroup.DOFade(0f, 0.15f))
            .OnComplete(() =>
            {
                // The panel and the escape state are cleared before _isAnimating drops, so
                // TryProcessNext can immediately open the next queued request and reactivate the
                // canvas hidden just above.
                Destroy(_currentPanel.gameObject);
                _currentPanel = null;
                IsOpen = false;
                _escapeActionKind = EscapeActionKind.None;
                _escapeActionCallback = null;

                _canvasGroup.blocksRaycasts = false;
                _canvasGroup.interactable = false;
                _canvas.gameObject.SetActive(false);

                _isAnimating = false;
                TryProcessNext();
            });

        _currentSequence.Play();
    }

    /// <summary>
    /// Inspector entry for GetIcon. If the same type appears more than once, only the first entry
    /// is used.
    /// </summary>
    [Serializable]
    private struct PanelIconSpritePair
    {
        public PanelIconType Icon;
        public Sprite Sprite;
    }

    private enum EscapeActionKind
    {
        None = 0,
        Ok = 1,
        No = 2
    }
}

/// <summary>
/// Filled in by callers. Which callbacks are non-null decides the button layout and the Escape
/// action, and each non-empty raw string overrides its localized counterpart.
/// </summary>
[Serializable]
public class PanelRequest
{
    public LocalizedString PrimaryMessageLS;
    public LocalizedString AdditionalMessageLS;

    // RAW text (non-localized)
    public string PrimaryMessageRaw;
    public string AdditionalMessageRaw;

    // RAW button labels
    public string OkLabelRaw;
    public string YesLabelRaw;
    public string NoLabelRaw;

    public PanelIconType IconType;

    public Action OkCallback;
    public LocalizedString OkLocalizationLS;
    /// <summary>
    /// Forwarded to the Ok button only in the Ok-only layout.
    /// </summary>
    public bool OverrideOkCallback = false;

    public Action YesCallback;
    public LocalizedString YesLocalizationLS;
    public Action NoCallback;
    public LocalizedString NoLocalizationLS;
}
