/*
 * Draws one link of a 2D graph as a UI line: a thin visual rect and a wider hit rect, stretched
 * and rotated between two anchored positions, with either a text label (tags mode) or a thumbnail
 * plus project name (no-tags mode) placed along it. A manager calls SetEndpoints, SetThickness,
 * the Apply*Mode methods and SetVisibility; the line then reacts to hover on its own. Hover is
 * polled every frame from raw mouse or touch input against the active rects, not through UI
 * events. Leaving is debounced before the name and the pulsing thumbnail border hide. All
 * animation uses DOTween sequences stored in fields, and each one is killed before it is replaced.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Events;
using System.Linq;

public class Graph2DLinkLineUI : MonoBehaviour
{
    // ---------------- Visual / Hit ----------------
    [Header("Visual")]
    [SerializeField] private RectTransform _visualRect;
    /// <summary>
    /// Invisible or transparent target for clicks and hover; SetThickness keeps its height at least
    /// the visual thickness so it is never harder to hit than the drawn line.
    /// </summary>
    [SerializeField] private Image _visualImage;

    [Header("Hit Area")]
    [SerializeField] private RectTransform _hitRect;
    [SerializeField] private Button _button;

    // ---------------- Label ----------------
    [Header("Label (tags mode)")]
    [SerializeField] private RectTransform _labelRect;
    [SerializeField] private TMP_Text _label;
    /// <summary>
    /// Wired to the same click action as _button by SetOnClick, so clicking the label acts like
    /// clicking the line.
    /// </summary>
    [SerializeField] private Button _labelButton;

    // ---------------- Thumbnail ----------------
    [Header("Thumbnail (no-tags mode)")]
    [SerializeField] private RectTransform _thumbRect;
    [SerializeField] private Image _thumbImage;
    /// <summary>
    /// Also receives the shared click action; the thumbnail rect counts as hover area whenever it
    /// is active.
    /// </summary>
    [SerializeField] private Button _thumbButton;

    // ---------------- Name (no tags mode) ----------------
    [Header("No-tags Project Name (child of this line)")]
    [SerializeField] private RectTransform _noTagsNameRect;
    [SerializeField] private TMP_Text _noTagsNameText;

    [Header("No-tags Project Name (external)")]
    [SerializeField] private bool _useExternalNoTagsNameText;
    [SerializeField] private TMP_Text _externalNoTagsNameText;
    /// <summary>
    /// Optional; if set, fades are applied to this group's alpha instead of the text color's alpha.
    /// </summary>
    [SerializeField] private CanvasGroup _externalNoTagsNameCanvasGroup;

    // ---------------- Border (no tags mode, around thumbnail) ----------------
    [Header("No-tags Thumbnail Border")]
    [SerializeField] private RectTransform _thumbBorderRect;
    /// <summary>
    /// Show and hide durations and eases drive the grow/shrink between 92% and 100% of the cached
    /// base scale; the pulse then loops from base to base times _borderPulseScale and back.
    /// </summary>
    [SerializeField, Min(0.01f)] private float _borderShowDuration = 0.08f;
    [SerializeField, Min(0.01f)] private float _borderHideDuration = 0.08f;
    [SerializeField, Min(1f)] private float _borderPulseScale = 1.045f;
    [SerializeField, Min(0.05f)] private float _borderPulseDuration = 0.55f;
    [SerializeField] private Ease _borderShowEase = Ease.OutCubic;
    [SerializeField] private Ease _borderHideEase = Ease.InCubic;
    [SerializeField] private Ease _borderPulseEase = Ease.InOutSine;

    // ---------------- Rotation ----------------
    [Header("Rotation")]
    [SerializeField] private bool _alignLabelToLine = false;

    // ---------------- Name hover tween ----------------
    [Header("Name Hover Tween")]
    [SerializeField, Min(0.01f)] private float _nameShowDuration = 0.12f;
    [SerializeField, Min(0.01f)] private float _nameHideDuration = 0.10f;
    [SerializeField] private Ease _nameShowEase = Ease.OutCubic;
    [SerializeField] private Ease _nameHideEase = Ease.InCubic;

    // ---------------- Hover exit debounce ----------------
    [Header("Hover Exit Debounce")]
    [SerializeField, Min(0f)] private float _hoverExitDebounceSec = 0.06f;

    // ---------------- Positioning ----------------
    [Header("Placement Along Line (0..1)")]
    [Range(0f, 1f)][SerializeField] private float _labelT01 = 0.45f;
    [Range(0f, 1f)][SerializeField] private float _thumbT01 = 0.85f;
    [Range(0f, 1f)][SerializeField] private float _noTagsNameT01 = 0.55f;

    [Header("Offsets From Line Normal (px)")]
    [SerializeField] private float _labelOffsetPx = 10f;
    [SerializeField] private float _thumbOffsetPx = 10f;
    [SerializeField] private float _noTagsNameOffsetPx = 10f;

    [SerializeField] private bool _alignNoTagsNameToLine = true;

    // ---------------- Thickness (runtime only) ----------------
    private float _visualThicknessPx = 6f;
    private float _hitThicknessPx = 24f;

    // ---------------- Runtime ----------------
    private enum ContentMode { Tags, NoTags }
    /// <summary>
    /// Chooses which content is shown and gates the no-tags name logic; tags mode never shows the
    /// name on hover.
    /// </summary>
    private ContentMode _mode = ContentMode.Tags;

    // Bound data
    private ProjectDescription _boundDesc;
    private string _boundDisplayName = "";

    // Hover state
    private bool _isHoverVisualActive;
    /// <summary>
    /// Pending debounced exit check; non-null means an exit is already scheduled, so further frames
    /// off the line don't schedule another.
    /// </summary>
    private Sequence _hoverExitSeq;

    // Extra tweens
    private Sequence _appearSeq;
    private Tween _labelTween;
    private Sequence _nameSeq;

    // Border tweens (grow -> pulse)
    private Sequence _borderShowHideSeq;
    private Tween _borderPulseTween;
    /// <summary>
    /// The border's scale is captured once on first use and every show, hide and pulse returns to
    /// that value, so the tweens never drift the resting size.
    /// </summary>
    private bool _borderScaleCached;
    private Vector3 _borderBaseScale;

    private Canvas _rootCanvas;
    /// <summary>
    /// Passed to screen-point tests; it is the canvas's worldCamera only for ScreenSpaceCamera
    /// canvases and null otherwise.
    /// </summary>
    private Camera _uiCamera;

    /// <summary>
    /// Awake and OnEnable both restore a full-height line with the name and border hidden, so a
    /// pooled instance reused after a hide or mid-hover starts clean.
    /// </summary>
    private void Awake()
    {
        CacheCanvas();
        ResetHoverState();

        // Pool-safe defaults
        ForceLineVisibleInstant();
        ForceNameHiddenInstant();
        ForceBorderHiddenInstant();
    }

    private void OnEnable()
    {
        CacheCanvas();
        ResetHoverState();

        ForceLineVisibleInstant();
        ForceNameHiddenInstant();
        ForceBorderHiddenInstant();
    }

    private void CacheCanvas()
    {
        // Runs its lookup only until a canvas has been found, so the parent search isn't repeated
        // on every enable.
        if (_rootCanvas != null) return;

        _rootCanvas = GetComponentInParent<Canvas>();
        _uiCamera =
            (_rootCanvas != null && _rootCanvas.renderMode == RenderMode.ScreenSpaceCamera)
            ? _rootCanvas.worldCamera
            : null;
    }

    private void Update()
    {
        PollHoverAndApply();
    }

    /// <summary>
    /// Clearing the hover flag first makes the next poll treat a pointer already over the line as a
    /// fresh entry, so OnHoverBegan runs again against the current mode and content.
    /// </summary>
    public void RequestHoverRefresh()
    {
        ResetHoverState();
        PollHoverAndApply();
    }

    /// <summary>
    /// Returns false for an inactive line; otherwise true if the point is inside any active
    /// thumbnail, label or hit rect.
    /// </summary>
    public bool IsPointerOverInteractive(Vector2 screenPos)
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy) return false;
        return IsPointerOverAnyInteractive(screenPos);
    }

    // ---------------- External API (Manager) ----------------

    public void SetOnClick(UnityEngine.Events.UnityAction action)
    {
        if (_button != null)
        {
            // Removing all listeners first keeps a reused line from piling up old actions; passing
            // null leaves all three buttons with no listener.
            _button.onClick.RemoveAllListeners();
            if (action != null) _button.onClick.AddListener(action);
        }

        if (_labelButton != null)
        {
            _labelButton.onClick.RemoveAllListeners();
            if (action != null) _labelButton.onClick.AddListener(action);
        }

        if (_thumbButton != null)
        {
            _thumbButton.onClick.RemoveAllListeners();
            if (action != null) _thumbButton.onClick.AddListener(action);
        }
    }

    public void SetColor(Color c)
    {
        if (_visualImage != null) _visualImage.color = c;
    }

    public void SetLabel(string text)
    {
        if (_label != null) _label.text = text ?? "";
    }

    public void SetThickness(float visualPx, float hitPx)
    {
        // Example: SetThickness(0.5, 0.2) gives visual 1 and hit 1, since the visual is floored at
        // 1 px and the hit area can't be thinner than the visual.
        _visualThicknessPx = Mathf.Max(1f, visualPx);
        _hitThicknessPx = Mathf.Max(_visualThicknessPx, hitPx);
    }

    /// <summary>
    /// Drops the thumbnail subscription and hides name and border, but leaves the thumbnail sprite
    /// as it was; only its rect is deactivated.
    /// </summary>
    public void ApplyTagsMode()
    {
        UnbindNoTags();

        _mode = ContentMode.Tags;

        ResetHoverState();
        ForceNameHiddenInstant();
        ForceBorderHiddenInstant();

        if (_labelRect != null) _labelRect.gameObject.SetActive(true);
        if (_thumbRect != null) _thumbRect.gameObject.SetActive(false);
        if (_noTagsNameRect != null) _noTagsNameRect.gameObject.SetActive(false);
    }

    public void ApplyNoTagsMode(ProjectDescription desc, string displayName)
    {
        // The mode must be set before RefreshNoTagsVisuals, which does nothing unless the mode is
        // NoTags.
        _mode = ContentMode.NoTags;

        if (_labelRect != null) _labelRect.gameObject.SetActive(false);

        BindNoTags(desc, displayName);
        RefreshNoTagsVisuals();

        // Hover is reset after content is bound, so the name and border start hidden and appear
        // only when the next poll finds the pointer over the line.
        ResetHoverState();
        ForceNameHiddenInstant();
        ForceBorderHiddenInstant();
    }

    /// <summary>
    /// Fully empties no-tags content: unsubscribes, hides everything, clears the sprite and makes
    /// the thumbnail transparent, and blanks both name texts. The mode itself is left unchanged.
    /// </summary>
    public void ClearNoTags()
    {
        UnbindNoTags();

        ResetHoverState();
        ForceNameHiddenInstant();
        ForceBorderHiddenInstant();

        if (_thumbRect != null) _thumbRect.gameObject.SetActive(false);
        if (_noTagsNameRect != null) _noTagsNameRect.gameObject.SetActive(false);

        if (_thumbImage != null)
        {
            _thumbImage.sprite = null;
            _thumbImage.color = new Color(1f, 1f, 1f, 0f);
        }

        if (_noTagsNameText != null) _noTagsNameText.text = "";

        if (_externalNoTagsNameText != null)
        {
            _externalNoTagsNameText.text = "";
        }
    }

    public void SetVisibility(bool shouldBeActive)
    {
        // Only the hit rect's active state follows the flag; since inactive rects fail the pointer
        // test, hiding also stops hover and clicks on the line area.
        if (_hitRect != null) _hitRect.gameObject.SetActive(shouldBeActive);

        if (!shouldBeActive)
        {
            ResetHoverState();
            ForceNameHiddenInstant();
            ForceBorderHiddenInstant();

            if (_labelRect != null) _labelRect.gameObject.SetActive(false);
            if (_thumbRect != null) _thumbRect.gameObject.SetActive(false);
            if (_noTagsNameRect != null) _noTagsNameRect.gameObject.SetActive(false);
            return;
        }

        // Undoes any Y scale left at 0 by PlayHide before the line is shown again.
        ForceLineVisibleInstant();

        if (_mode == ContentMode.Tags)
        {
            if (_labelRect != null) _labelRect.gameObject.SetActive(true);
            if (_thumbRect != null) _thumbRect.gameObject.SetActive(false);
            if (_noTagsNameRect != null) _noTagsNameRect.gameObject.SetActive(false);
        }
        else
        {
            if (_labelRect != null) _labelRect.gameObject.SetActive(false);
            // In no-tags mode the thumbnail and name visibility are rebuilt from the bound
            // description rather than simply switched on.
            RefreshNoTagsVisuals();
        }

        // Lets a pointer already resting over the line show hover visuals immediately instead of
        // waiting for it to move in again.
        RequestHoverRefresh();
    }

    /// <summary>
    /// Uses the serialized label and thumbnail fractions; the overload below defaults the label to
    /// the middle (0.5) instead of _labelT01.
    /// </summary>
    public void SetEndpointsUsingDefaults(Vector2 a, Vector2 b, float lengthMultiplier = 1f)
    {
        InternalSetEndpoints(a, b, _labelT01, _thumbT01, lengthMultiplier, _thumbOffsetPx);
    }

    public void SetEndpoints(Vector2 a, Vector2 b, float labelT = 0.5f, float lengthMultiplier = 1f)
    {
        InternalSetEndpoints(a, b, labelT, _thumbT01, lengthMultiplier, _thumbOffsetPx);
    }

    public void SetEndpoints(Vector2 a, Vector2 b, float labelT, float thumbT, float lengthMultiplier)
    {
        InternalSetEndpoints(a, b, labelT, thumbT, lengthMultiplier, _thumbOffsetPx);
    }

    public void SetEndpoints(Vector2 a, Vector2 b, float labelT, float thumbT, float lengthMultiplier, float thumbOffsetPx)
    {
        InternalSetEndpoints(a, b, labelT, thumbT, lengthMultiplier, thumbOffsetPx);
    }

    // -------------------------------------------------------------
    // APPEAR / HIDE
    // -------------------------------------------------------------

    public void PlayAppear(float duration)
    {
        _appearSeq?.Kill();
        _appearSeq = null;

        if (_visualRect != null)
        {
            var s = _visualRect.localScale;
            _visualRect.localScale = new Vector3(s.x, 0f, s.z);
        }

        if (_hitRect != null)
        {
            var s = _hitRect.localScale;
            _hitRect.localScale = new Vector3(s.x, 0f, s.z);
        }

        // Durations are floored at 0.01 s so a zero or negative value still gives a valid tween.
        float d = Mathf.Max(0.01f, duration);

        _appearSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Join(_visualRect != null
                ? _visualRect.DOScaleY(1f, d).SetEase(Ease.OutCubic)
                : null)
            .Join(_hitRect != null
                ? _hitRect.DOScaleY(1f, d).SetEase(Ease.OutCubic)
                : null)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    /// <summary>
    /// Starts from whatever Y scale the line has, including mid-appear, and shrinks it to 0;
    /// nothing is deactivated, so ForceLineVisibleInstant or SetVisibility(true) is needed to
    /// restore it.
    /// </summary>
    public void PlayHide(float duration)
    {
        _appearSeq?.Kill();

        float d = Mathf.Max(0.01f, duration);

        _appearSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Join(_visualRect != null
                ? _visualRect.DOScaleY(0f, d).SetEase(Ease.InCubic)
                : null)
            .Join(_hitRect != null
                ? _hitRect.DOScaleY(0f, d).SetEase(Ease.InCubic)
                : null)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    /// <summary>
    /// Skipped when the label is missing or inactive, e.g. in no-tags mode.
    /// </summary>
    public void PlayLabelPulse(float duration = 0.18f, float scale = 1.08f)
    {
        if (_labelRect == null) return;
        if (!_labelRect.gameObject.activeInHierarchy) return;

        _labelTween?.Kill();

        float d = Mathf.Max(0.01f, duration);
        // Resetting to scale 1 before each pulse keeps a pulse interrupted mid-way from stacking
        // on top of the enlarged scale. With the defaults the label grows to 1.08 in 0.09 s and
        // returns in 0.09 s.
        _labelRect.localScale = Vector3.one;

        _labelTween = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_labelRect.DOScale(scale, d * 0.5f).SetEase(Ease.OutCubic))
            .Append(_labelRect.DOScale(1f, d * 0.5f).SetEase(Ease.InCubic))
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    // -------------------------------------------------------------
    // Hover polling (debounced exit)
    // -------------------------------------------------------------

    private void PollHoverAndApply()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy) return;

        bool overNow = TryGetPointerPosition(out var p) && IsPointerOverAnyInteractive(p);

        if (overNow)
        {
            // Any pending exit is cancelled as soon as the pointer is back over the line.
            _hoverExitSeq?.Kill();
            _hoverExitSeq = null;

            if (!_isHoverVisualActive)
            {
                _isHoverVisualActive = true;
                OnHoverBegan();
            }
            else
            {
                // While hover stays on, this repairs visuals whose conditions changed, such as a
                // thumbnail that finished loading or a name whose hide tween has just completed.
                EnsureHoverVisualsCoherent();
            }
            return;
        }

        if (!_isHoverVisualActive) return;

        if (_hoverExitSeq == null)
        {
            float debounce = Mathf.Max(0f, _hoverExitDebounceSec);

            _hoverExitSeq = DOTween.Sequence()
                .SetAutoKill(true)
                .AppendInterval(debounce)
                .AppendCallback(() =>
                {
                    // Unity's overloaded null check: the callback exits if this component has been
                    // destroyed before the delay ran out.
                    if (this == null) return;

                    bool stillOver = TryGetPointerPosition(out var p2) && IsPointerOverAnyInteractive(p2);
                    if (!stillOver)
                    {
                        _isHoverVisualActive = false;
                        OnHoverEnded();
                    }

                    // Cleared whether or not hover ended, so a pointer that returned during the
                    // delay can schedule a new exit later.
                    _hoverExitSeq = null;
                })
                .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
                .Play();
        }
    }

    private void ResetHoverState()
    {
        _isHoverVisualActive = false;

        _hoverExitSeq?.Kill();
        _hoverExitSeq = null;
    }

    private void OnHoverBegan()
    {
        ShowThumbBorderIfPossible();

        // Tags mode never shows the name. A name still partway through a hide tween counts as
        // visible, so it is re-shown only after that tween completes and a later frame's coherence
        // check runs.
        if (_mode == ContentMode.NoTags && CanShowName())
        {
            if (!IsNameCurrentlyVisible())
                PlayNameShow();
        }
    }

    private void EnsureHoverVisualsCoherent()
    {
        if (_mode == ContentMode.NoTags && CanShowName() && !IsNameCurrentlyVisible())
            PlayNameShow();

        if (CanShowThumbBorder() && _thumbBorderRect != null && !_thumbBorderRect.gameObject.activeSelf)
            ShowThumbBorderIfPossible();
    }

    private void OnHoverEnded()
    {
        if (_mode == ContentMode.NoTags)
            PlayNameHide();

        HideThumbBorder();
    }

    // -------------------------------------------------------------
    // Pointer detection
    // -------------------------------------------------------------

    private bool TryGetPointerPosition(out Vector2 screenPos)
    {
        if (Application.isMobilePlatform)
        {
            if (Input.touchCount > 0)
            {
                screenPos = Input.GetTouch(0).position;
                return true;
            }

            screenPos = default;
            return false;
        }

        screenPos = Input.mousePosition;
        return true;
    }

    private bool IsPointerOverAnyInteractive(Vector2 screenPos)
    {
        // Any one active rect is enough; missing or inactive rects never count.
        if (IsOverRect(_thumbRect, screenPos)) return true;
        if (IsOverRect(_labelRect, screenPos)) return true;
        if (IsOverRect(_hitRect, screenPos)) return true;
        return false;
    }

    private bool IsOverRect(RectTransform rt, Vector2 screenPos)
    {
        if (rt == null) return false;
        if (!rt.gameObject.activeInHierarchy) return false;
        return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, _uiCamera);
    }

    // -------------------------------------------------------------
    // Instant state helpers
    // -------------------------------------------------------------

    private void ForceLineVisibleInstant()
    {
        if (_visualRect != null)
        {
            var s = _visualRect.localScale;
            _visualRect.localScale = new Vector3(s.x, 1f, s.z);
        }

        if (_hitRect != null)
        {
            var s = _hitRect.localScale;
            _hitRect.localScale = new Vector3(s.x, 1f, s.z);
        }
    }

    // -------------------------------------------------------------
    // NAME logic
    // -------------------------------------------------------------

    private bool CanShowName()
    {
        // A null, empty or whitespace-only name is never shown, even if the text objects exist.
        if (string.IsNullOrWhiteSpace(_boundDisplayName)) return false;

        if (_useExternalNoTagsNameText)
            return _externalNoTagsNameText != null;

        return _noTagsNameRect != null && _noTagsNameText != null;
    }

    private bool IsNameCurrentlyVisible()
    {
        if (_useExternalNoTagsNameText)
        {
            if (_externalNoTagsNameText == null) return false;
            if (!_externalNoTagsNameText.gameObject.activeInHierarchy) return false;

            // Visibility is judged the same way the show and hide tweens animate: alpha for the
            // external name, Y scale for the child name, each against a 0.01 threshold.
            if (_externalNoTagsNameCanvasGroup != null)
                return _externalNoTagsNameCanvasGroup.alpha > 0.01f;

            return _externalNoTagsNameText.color.a > 0.01f;
        }

        if (_noTagsNameRect == null) return false;
        if (!_noTagsNameRect.gameObject.activeInHierarchy) return false;

        return _noTagsNameRect.localScale.y > 0.01f;
    }

    // -------------------------------------------------------------
    // NO TAGS binding + thumbnail callback
    // -------------------------------------------------------------

    private void BindNoTags(ProjectDescription desc, string displayName)
    {
        // The old description is unsubscribed before the new one is stored, so thumbnail loads for
        // a previous project don't reach this line. Rebinding the same description still leaves a
        // single subscription.
        if (_boundDesc != null)
            _boundDesc.ThumbnailLoaded -= OnBoundThumbLoaded;

        _boundDesc = desc;
        _boundDisplayName = displayName ?? "";

        if (_noTagsNameText != null)
            _noTagsNameText.text = _boundDisplayName;

        if (_externalNoTagsNameText != null)
            _externalNoTagsNameText.text = _boundDisplayName;

        if (_boundDesc != null)
            _boundDesc.ThumbnailLoaded += OnBoundThumbLoaded;
    }

    private void UnbindNoTags()
    {
        if (_boundDesc != null)
            _boundDesc.ThumbnailLoaded -= OnBoundThumbLoaded;

        _boundDesc = null;
        _boundDisplayName = "";
    }

    private void OnBoundThumbLoaded(ProjectDescription d)
    {
        if (_mode != ContentMode.NoTags) return;
        // Ignores events from any description other than the one currently bound, and events
        // arriving after the line has switched to tags mode.
        if (_boundDesc == null || !ReferenceEquals(_boundDesc, d)) return;

        RefreshNoTagsVisuals();
        RequestHoverRefresh();
    }

    private void RefreshNoTagsVisuals()
    {
        if (_mode != ContentMode.NoTags) return;

        if (_boundDesc == null)
        {
            if (_thumbRect != null) _thumbRect.gameObject.SetActive(false);
            ForceNameHiddenInstant();
            ForceBorderHiddenInstant();
            return;
        }

        // A thumbnail counts only when it is flagged loaded and has a sprite; the sprite is still
        // assigned otherwise but made fully transparent and its rect deactivated.
        bool hasThumb = _boundDesc.IsThumbnailLoaded && _boundDesc.Thumbnail != null;

        if (_thumbImage != null)
        {
            _thumbImage.sprite = _boundDesc.Thumbnail;
            _thumbImage.color = hasThumb ? Color.white : new Color(1f, 1f, 1f, 0f);
        }

        if (_thumbRect != null)
            _thumbRect.gameObject.SetActive(hasThumb);

        if (_noTagsNameText != null)
            _noTagsNameText.text = _boundDisplayName;

        if (_externalNoTagsNameText != null)
            _externalNoTagsNameText.text = _boundDisplayName;

        if (!CanShowName())
            ForceNameHiddenInstant();

        // With the thumbnail rect inactive the border can't be shown, so any border left over is
        // hidden at once.
        if (!CanShowThumbBorder())
            ForceBorderHiddenInstant();
    }

    // -------------------------------------------------------------
    // Geometry
    // -------------------------------------------------------------

    private void InternalSetEndpoints(
        Vector2 a,
        Vector2 b,
        float labelT,
        float thumbT,
        float lengthMultiplier,
        float thumbOffsetPx)
    {
        // Both line rects are required; without them nothing, including label and thumbnail
        // placement, is updated.
        if (_visualRect == null || _hitRect == null) return;

        Vector2 d = b - a;
        float dist = Mathf.Max(0.001f, d.magnitude);

        float mult = Mathf.Max(0.01f, lengthMultiplier);
        // Stretches or shortens the line from a while keeping its direction. Example: a=(0,0),
        // b=(100,0), multiplier 1.2 gives targetEnd (120,0), len 120, angle 0 and normal (0,1).
        // The label at t 0.45 with offset 10 lands at (54,10).
        Vector2 targetEnd = a + d.normalized * (dist * mult);

        Vector2 delta = targetEnd - a;
        float len = Mathf.Max(0.001f, delta.magnitude);
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

        // A left-middle pivot makes anchoredPosition the start point, so the width alone sets the
        // length and rotation turns the rect about a.
        _visualRect.pivot = new Vector2(0f, 0.5f);
        _hitRect.pivot = new Vector2(0f, 0.5f);

        _visualRect.anchoredPosition = a;
        _hitRect.anchoredPosition = a;

        _visualRect.sizeDelta = new Vector2(len, _visualThicknessPx);
        _hitRect.sizeDelta = new Vector2(len, _hitThicknessPx);

        Quaternion rotLine = Quaternion.Euler(0f, 0f, angle);
        _visualRect.localRotation = rotLine;
        _hitRect.localRotation = rotLine;

        // Rotating delta 90 degrees counter-clockwise gives the offset direction. When a equals b,
        // delta is zero, so angle is 0, length clamps to 0.001 and every offset vanishes.
        Vector2 normal = new Vector2(-delta.y, delta.x).normalized;

        if (_labelRect != null)
        {
            Vector2 labelPos = Vector2.Lerp(a, targetEnd, Mathf.Clamp01(labelT)) + normal * _labelOffsetPx;
            _labelRect.anchoredPosition = labelPos;
            _labelRect.localRotation = _alignLabelToLine ? rotLine : Quaternion.identity;
        }

        if (_thumbRect != null)
        {
            Vector2 thumbPos = Vector2.Lerp(a, targetEnd, Mathf.Clamp01(thumbT)) + normal * thumbOffsetPx;
            _thumbRect.anchoredPosition = thumbPos;
            // The thumbnail is always kept upright whatever the line's angle.
            _thumbRect.localRotation = Quaternion.identity;
        }

        if (_noTagsNameRect != null)
        {
            Vector2 namePos = Vector2.Lerp(a, targetEnd, Mathf.Clamp01(_noTagsNameT01)) + normal * _noTagsNameOffsetPx;
            _noTagsNameRect.anchoredPosition = namePos;
            _noTagsNameRect.localRotation = _alignNoTagsNameToLine ? rotLine : Quaternion.identity;
        }
    }

    // -------------------------------------------------------------
    // NAME SHOW/HIDE + BORDER SHOW/HIDE
    // -------------------------------------------------------------

    private void ForceNameHiddenInstant()
    {
        _nameSeq?.Kill();
        _nameSeq = null;

        // External name: the canvas group's object is deactivated if present, otherwise the text's
        // own object, and the child name rect is also turned off.
        if (_useExternalNoTagsNameText)
        {
            if (_externalNoTagsNameText != null)
            {
                if (_externalNoTagsNameCanvasGroup != null)
                {
                    _externalNoTagsNameCanvasGroup.alpha = 0f;
                    _externalNoTagsNameCanvasGroup.gameObject.SetActive(false);
                }
                else
                {
                    var c = _externalNoTagsNameText.color;
                    _externalNoTagsNameText.color = new Color(c.r, c.g, c.b, 0f);
                    _externalNoTagsNameText.gameObject.SetActive(false);
                }
            }

            if (_noTagsNameRect != null)
                _noTagsNameRect.gameObject.SetActive(false);

            return;
        }

        if (_noTagsNameRect == null) return;

        // The child name is left at zero Y scale as well as inactive, matching the starting state
        // PlayNameShow expects.
        var s = _noTagsNameRect.localScale;
        _noTagsNameRect.localScale = new Vector3(s.x, 0f, s.z);
        _noTagsNameRect.gameObject.SetActive(false);
    }

    private void PlayNameShow()
    {
        // CanShowName guarantees the external text exists in the external branch and both child
        // references exist otherwise.
        if (!CanShowName()) return;

        _nameSeq?.Kill();

        float d = Mathf.Max(0.01f, _nameShowDuration);

        if (_useExternalNoTagsNameText)
        {
            // The text is rewritten on every show so it always matches the currently bound name.
            _externalNoTagsNameText.text = _boundDisplayName ?? "";
            _externalNoTagsNameText.gameObject.SetActive(true);

            if (_externalNoTagsNameCanvasGroup != null)
            {
                _externalNoTagsNameCanvasGroup.gameObject.SetActive(true);
                _externalNoTagsNameCanvasGroup.alpha = 0f;

                _nameSeq = DOTween.Sequence()
                    .SetAutoKill(true)
                    .Append(_externalNoTagsNameCanvasGroup.DOFade(1f, d).SetEase(_nameShowEase))
                    .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
                    .Play();
            }
            else
            {
                var c = _externalNoTagsNameText.color;
                _externalNoTagsNameText.color = new Color(c.r, c.g, c.b, 0f);

                _nameSeq = DOTween.Sequence()
                    .SetAutoKill(true)
                    .Append(_externalNoTagsNameText.DOFade(1f, d).SetEase(_nameShowEase))
                    .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
                    .Play();
            }

            // Only one name display is used at a time, so the child rect stays off in external
            // mode.
            if (_noTagsNameRect != null)
                _noTagsNameRect.gameObject.SetActive(false);

            return;
        }

        if (_noTagsNameRect == null || _noTagsNameText == null) return;

        _noTagsNameText.text = _boundDisplayName ?? "";
        _noTagsNameRect.gameObject.SetActive(true);

        var s = _noTagsNameRect.localScale;
        _noTagsNameRect.localScale = new Vector3(s.x, 0f, s.z);

        _nameSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_noTagsNameRect.DOScaleY(1f, d).SetEase(_nameShowEase))
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    private void PlayNameHide()
    {
        // The show tween is killed first so a hide that starts mid-fade-in runs from the current
        // alpha or scale.
        _nameSeq?.Kill();

        float d = Mathf.Max(0.01f, _nameHideDuration);

        if (_useExternalNoTagsNameText)
        {
            if (_externalNoTagsNameText == null) return;

            if (_externalNoTagsNameCanvasGroup != null)
            {
                // Nothing to hide if the target object is already inactive; this also avoids
                // starting a fade that has no visible effect.
                if (!_externalNoTagsNameCanvasGroup.gameObject.activeSelf) return;

                _nameSeq = DOTween.Sequence()
                    .SetAutoKill(true)
                    .Append(_externalNoTagsNameCanvasGroup.DOFade(0f, d).SetEase(_nameHideEase))
                    .AppendCallback(() =>
                    {
                        if (_externalNoTagsNameCanvasGroup != null)
                            _externalNoTagsNameCanvasGroup.gameObject.SetActive(false);
                    })
                    .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
                    .Play();

                return;
            }

            if (!_externalNoTagsNameText.gameObject.activeSelf) return;

            _nameSeq = DOTween.Sequence()
                .SetAutoKill(true)
                .Append(_externalNoTagsNameText.DOFade(0f, d).SetEase(_nameHideEase))
                .AppendCallback(() =>
                {
                    if (_externalNoTagsNameText != null)
                        _externalNoTagsNameText.gameObject.SetActive(false);
                })
                .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
                .Play();

            return;
        }

        if (_noTagsNameRect == null) return;

        _nameSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_noTagsNameRect.DOScaleY(0f, d).SetEase(_nameHideEase))
            .AppendCallback(() =>
            {
                if (_noTagsNameRect != null)
                    _noTagsNameRect.gameObject.SetActive(false);
            })
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    private bool CanShowThumbBorder()
    {
        if (_thumbBorderRect == null) return false;
        // The border frames the thumbnail, so it is allowed only while the thumbnail rect is
        // active in the hierarchy.
        if (_thumbRect == null || !_thumbRect.gameObject.activeInHierarchy) return false;
        return true;
    }

    private void CacheBorderBaseScale()
    {
        if (_thumbBorderRect == null) return;
        if (_borderScaleCached) return;

        // Taken from the rect's current scale on first use, so the value must be the resting size
        // at that moment.
        _borderBaseScale = _thumbBorderRect.localScale;
        _borderScaleCached = true;
    }

    private void ForceBorderHiddenInstant()
    {
        _borderShowHideSeq?.Kill();
        _borderShowHideSeq = null;

        _borderPulseTween?.Kill();
        _borderPulseTween = null;

        if (_thumbBorderRect == null) return;

        CacheBorderBaseScale();
        // The cached scale is restored before deactivation so a later show starts from the right
        // base.
        _thumbBorderRect.localScale = _borderBaseScale;
        _thumbBorderRect.gameObject.SetActive(false);
    }

    private void ShowThumbBorderIfPossible()
    {
        if (!CanShowThumbBorder()) return;
        // Returns if the border is already active, which includes the span of a running hide
        // tween; EnsureHoverVisualsCoherent shows it again once the hide has deactivated it.
        if (_thumbBorderRect.gameObject.activeSelf) return;

        CacheBorderBaseScale();

        _borderShowHideSeq?.Kill();
        _borderPulseTween?.Kill();
        _borderPulseTween = null;

        _thumbBorderRect.gameObject.SetActive(true);
        // Example with base scale 1: the border appears at 0.92, grows to 1 in 0.08 s, then the
        // loop begins.
        _thumbBorderRect.localScale = _borderBaseScale * 0.92f;

        float d = Mathf.Max(0.01f, _borderShowDuration);

        _borderShowHideSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_thumbBorderRect.DOScale(_borderBaseScale, d).SetEase(_borderShowEase))
            .AppendCallback(() => StartBorderPulse())
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    private void HideThumbBorder()
    {
        if (_thumbBorderRect == null) return;
        if (!_thumbBorderRect.gameObject.activeSelf) return;

        CacheBorderBaseScale();

        // Both the show sequence and the looping pulse must be killed, otherwise the pulse would
        // keep overriding the shrink.
        _borderShowHideSeq?.Kill();
        _borderPulseTween?.Kill();
        _borderPulseTween = null;

        float d = Mathf.Max(0.01f, _borderHideDuration);

        _borderShowHideSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_thumbBorderRect.DOScale(_borderBaseScale * 0.92f, d).SetEase(_borderHideEase))
            .AppendCallback(() =>
            {
                if (_thumbBorderRect == null) return;
                // Restores the base scale before deactivating, leaving the rect ready for the next
                // show.
                _thumbBorderRect.localScale = _borderBaseScale;
                _thumbBorderRect.gameObject.SetActive(false);
            })
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    private void StartBorderPulse()
    {
        if (_thumbBorderRect == null) return;
        // Guards against the callback firing after the border was hidden by another path.
        if (!_thumbBorderRect.gameObject.activeSelf) return;

        CacheBorderBaseScale();

        _borderPulseTween?.Kill();

        float d = Mathf.Max(0.05f, _borderPulseDuration);

        _thumbBorderRect.localScale = _borderBaseScale;

        _borderPulseTween = DOTween.Sequence()
            .SetAutoKill(false)
            .Append(_thumbBorderRect.DOScale(_borderBaseScale * _borderPulseScale, d).SetEase(_borderPulseEase))
            .Append(_thumbBorderRect.DOScale(_borderBaseScale, d).SetEase(_borderPulseEase))
            .SetLoops(-1, LoopType.Restart)
            .SetLink(gameObject, LinkBehaviour.KillOnDestroy)
            .Play();
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the bound description from calling back into a destroyed component;
        // the tweens are killed as well as being linked to the object's destruction.
        UnbindNoTags();

        _hoverExitSeq?.Kill();
        _appearSeq?.Kill();
        _labelTween?.Kill();
        _nameSeq?.Kill();

        _borderShowHideSeq?.Kill();
        _borderPulseTween?.Kill();
    }
}
