/*
 * Runs a 2D focus view for a selected project mark. When a mark is selected on the Projects tab,
 * it waits for the navigator to frame the card, then fades in an overlay showing the project's
 * thumbnail, title, tags and room marks, and then hides the graph and fades the black background
 * out. While the view is active, three link lines run from the card to the screen edges: a back
 * line that pops a history stack, and two lines to randomly picked candidate marks. The flags
 * _isActive2D and _isTransitioning and the _enterVersion counter gate every entry point, so stale
 * async waits and overlapping fades are ignored. Exit comes from the exit button, Escape, right
 * click, movement input or leaving the Projects tab, and the exit paths reset the overlay, lines,
 * tags and navigator input suppression.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebModels;

public class Graph2DModeController : MonoBehaviour
{
    /// <summary>
    /// How far the exit button slides left while the main card is hovered. SetExitButtonFolded
    /// clamps negative values to zero, so with the default the folded position is the cached base
    /// position minus 26 on x.
    /// </summary>
    [SerializeField] private float _exitButtonHoverLeftPx = 26f;
    [SerializeField, Min(0.01f)] private float _exitButtonFoldDuration = 0.1f;
    [SerializeField] private Ease _exitButtonFoldEase = Ease.InOutCubic;

    /// <summary>
    /// Background panel timings. After the overlay has faded in, the graph root is hidden after a
    /// 0.03 s delay, and then the panel fades from black to transparent over 0.18 s. On exit the
    /// panel returns to opaque over 0.08 s before the graph is reactivated.
    /// </summary>
    [SerializeField] private float _bgFadeToSkyDuration = 0.18f;
    [SerializeField] private float _bgFadeBackToBlackDuration = 0.08f;
    [SerializeField] private float _hideGraphDelayAfterFadeIn = 0.03f;

    /// <summary>
    /// Border hover timings. Show scales the border from 0.92 of its base scale up to its base
    /// scale, hide scales it back down to 0.92, and the pulse then loops between base and base
    /// times _mainBorderPulseScale, for example 1.0 to 1.045 and back, each half taking 0.55 s.
    /// </summary>
    [SerializeField, Min(0.01f)] private float _mainBorderShowDuration = 0.10f;
    [SerializeField, Min(0.01f)] private float _mainBorderHideDuration = 0.10f;
    [SerializeField, Min(1.0f)] private float _mainBorderPulseScale = 1.045f;
    [SerializeField, Min(0.05f)] private float _mainBorderPulseDuration = 0.55f;

    [SerializeField] private Ease _mainBorderShowEase = Ease.OutCubic;
    [SerializeField] private Ease _mainBorderHideEase = Ease.InCubic;
    [SerializeField] private Ease _mainBorderPulseEase = Ease.InOutSine;

    /// <summary>
    /// Inspector value for a hover-exit debounce; _mainHoverExitSeq is only ever killed and cleared
    /// in this class.
    /// </summary>
    [Header("Main Hover Exit Debounce")]
    [SerializeField, Min(0f)] private float _mainHoverExitDebounceSec = 0.02f;

    /// <summary>
    /// Chooses between tag rows (TagsMode) and the lines' own title-only layout (NoTagsMode). It
    /// also replaces the back line label with the arrow glyph when false.
    /// </summary>
    [Header("2D Tags")]
    [SerializeField] private bool _showTags = true;

    /// <summary>
    /// Only _fadeDuration is read in this class; it times both the overlay fade-in and the overlay
    /// fade-out on exit, with a floor of 0.01 s.
    /// </summary>
    [Header("Transition")]
    [SerializeField] private float _fadeDuration = 0.22f;
    [SerializeField] private float _fadeStartDistance = 11.5f;
    [SerializeField] private float _maxWaitBeforeFadeStart = 0.9f;

    /// <summary>
    /// Idle drift of the card. Speeds are turned into a base step interval of one over speed (0.9
    /// gives about 1.11 s), and each wander step moves up to the amplitude in x, 0.85 of it in y,
    /// and rotates up to _rotAmplitudeDeg about z.
    /// </summary>
    [Header("Card Float Wander")]
    [SerializeField] private float _floatAmplitudePx = 10f;
    [SerializeField] private float _floatSpeed = 0.9f;
    [SerializeField] private float _rotAmplitudeDeg = 2.5f;
    [SerializeField] private float _rotSpeed = 0.7f;
    [SerializeField, Min(3)] private int _floatWanderSteps = 7;
    [SerializeField] private Ease _floatWanderEase = Ease.InOutSine;

    /// <summary>
    /// Random punch applied to the card when switching projects. Each value is scaled by a random
    /// factor (scale 0.75 to 1.35, rotation 0.70 to 1.45 with a random sign, position anywhere
    /// inside a circle of this radius).
    /// </summary>
    [Header("Switch Animation")]
    [SerializeField] private float _switchAnimDuration = 0.18f;
    [SerializeField] private float _switchScalePunch = 0.05f;
    [SerializeField] private float _switchRotPunchDeg = 6.0f;
    [SerializeField] private float _switchPosPunchPx = 10f;

    [SerializeField] private Color _backLineColor = new Color(0.85f, 0.15f, 0.15f, 1f);
    [SerializeField] private Color _rightLineAColor = new Color(0.95f, 0.85f, 0.15f, 1f);
    [SerializeField] private Color _rightLineBColor = new Color(0.95f, 0.85f, 0.15f, 1f);

    /// <summary>
    /// Visual thickness versus hit thickness handed to each line in SetupLine; the hit area is
    /// wider than the drawn stroke so the lines are easier to click.
    /// </summary>
    [SerializeField] private float _lineVisualThicknessPx = 6f;
    [SerializeField] private float _lineHitThicknessPx = 34f;

    /// <summary>
    /// Screen-edge padding moves the outer end of each line inward from the canvas rect's left or
    /// right edge; card inset moves the inner end inward from the card's side.
    /// </summary>
    [SerializeField] private float _screenEdgePaddingPx = 28f;
    [SerializeField] private float _cardEdgeInsetPx = 10f;

    /// <summary>
    /// Passed straight to SetEndpointsUsingDefaults on every frame; this class does not interpret
    /// it further.
    /// </summary>
    [Header("Line Length Multiplier")]
    [SerializeField] private float _lineLengthMultiplier = 1.18f;

    [Header("Line Appear")]
    [SerializeField] private float _lineAppearDuration = 0.14f;

    /// <summary>
    /// Fractions of the card's height measured down from its top edge. In UpdateLines, 0.33 on a
    /// 300-unit-tall card puts the anchor 99 units below the top.
    /// </summary>
    [Header("Card anchor Y from top (0..1)")]
    [Range(0f, 1f)] [SerializeField] private float _backAnchorFromTop01 = 0.33f;
    [Range(0f, 1f)] [SerializeField] private float _rightAnchorAFromTop01 = 0.33f;
    [Range(0f, 1f)] [SerializeField] private float _rightAnchorBFromTop01 = 0.66f;

    /// <summary>
    /// The screen end of each line bobs vertically by sin(unscaledTime * speed + seed) * amplitude.
    /// It uses unscaled time, so it keeps moving when Time.timeScale is zero.
    /// </summary>
    [Header("Screen-edge wiggle")]
    [SerializeField] private float _wiggleAmplitudePx = 10f;
    [SerializeField] private float _wiggleSpeed = 1.25f;

    /// <summary>
    /// Project IDs that currently have at least one room, rebuilt in full on every RoomsUpdated
    /// event. The lookup ignores case, so IDs differing only in letter case count as the same
    /// project.
    /// </summary>
    private readonly HashSet<string> _projectsWithRooms = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Marks visited before the current one inside a single 2D session. The top is the target of
    /// the back line. It is cleared on every enter and exit, so history never spans sessions.
    /// </summary>
    private readonly Stack<ProjectMark> _history = new(16);
    /// <summary>
    /// Reused buffers for UpdateLines, so reading the card corners each LateUpdate allocates
    /// nothing.
    /// </summary>
    private readonly Vector3[] _cardWorldCorners = new Vector3[4];
    private readonly Vector2[] _cardLocalCorners = new Vector2[4];

    [Header("Overlay")]
    [SerializeField] private CanvasGroup _overlay;
    [SerializeField] private RectTransform _canvasRect;

    [Header("2D Exit Button (UI)")]
    [SerializeField] private Button _exit2DButton;

    [Header("Exit Button Hover Fold")]
    [SerializeField] private RectTransform _exit2DButtonRect;

    [Header("Background Panel (black -> skybox)")]
    [SerializeField] private Image _backgroundPanel;

    [Header("Graph Root (visual disable in 2D)")]
    [SerializeField] private Transform _graphRoot;

    [Header("Outline Fade (optional)")]
    [SerializeField] private CanvasGroup _outlineCanvasGroup;
    /// <summary>
    /// Target alpha for the outline group while in 2D; the exit and cancel paths always restore it
    /// to 1.
    /// </summary>
    [SerializeField] private float _outlineFadeAlphaIn2D;

    [Header("Card UI")]
    [SerializeField] private RectTransform _cardFloatRoot;
    [SerializeField] private RectTransform _cardAnimRoot;
    [SerializeField] private Image _cardImage;
    [SerializeField] private TMP_Text _cardTitle;

    [Header("Main Thumbnail Border")]
    [SerializeField] private RectTransform _mainThumbBorderRect;

    [Header("2D Rooms Marks")]
    [SerializeField] private GameObject _selectedPlayersHereMark2D;
    [SerializeField] private GameObject _ageRestrcitedMark;
    [SerializeField] private GameObject _candidateAPlayersHereMark2D;
    [SerializeField] private GameObject _candidateBPlayersHereMark2D;

    [Header("2D Tags (Selected Card)")]
    [SerializeField] private RectTransform _tagsZone1;
    [SerializeField] private TMP_Text _selectedTag1;
    [SerializeField] private TMP_Text _selectedTag2;

    [Header("2D Tags (Right A)")]
    [SerializeField] private RectTransform _tagsZone2;
    [SerializeField] private TMP_Text _rightATag1;
    [SerializeField] private TMP_Text _rightATag2;

    [Header("2D Tags (Right B)")]
    [SerializeField] private RectTransform _tagsZone3;
    [SerializeField] private TMP_Text _rightBTag1;
    [SerializeField] private TMP_Text _rightBTag2;

    [Header("Lines")]
    [SerializeField] private Graph2DLinkLineUI _leftBackLine;
    [SerializeField] private Graph2DLinkLineUI _rightLineA;
    [SerializeField] private Graph2DLinkLineUI _rightLineB;

    private Navigator _navigator;
    private ProjectsHubManager _hub;
    private HubTabsController _tabs;
    private UserSettings _userSettings;
    private RoomsService _roomsService;

    private Canvas _rootCanvas;
    private Camera _uiCamera;

    /// <summary>
    /// The mark shown on the card, and the two marks offered on the right lines. The candidates are
    /// re-picked on every enter, retarget and switch, and all three are nulled by every exit path.
    /// </summary>
    private ProjectMark _currentMark;
    private ProjectMark _candidateA;
    private ProjectMark _candidateB;

    /// <summary>
    /// Per-controller copy of the card image's material, created once so that toggling the blur
    /// parameter does not change the shared material asset.
    /// </summary>
    private Material _instancedAdultMat;

    /// <summary>
    /// _isTransitioning is true both while waiting or fading in (with _isActive2D false) and while
    /// fading out (with _isActive2D still true). OnProjectSelected tells the two apart by checking
    /// _isActive2D.
    /// </summary>
    private bool _isActive2D;
    private bool _isTransitioning;

    /// <summary>
    /// Phase offsets for the line wiggle. They fall in 0 to 10, 20 to 30 and 40 to 50, so the three
    /// lines never share a phase.
    /// </summary>
    private float _seedBack;
    private float _seedA;
    private float _seedB;

    private Sequence _fadeSeq;
    private Sequence _switchSeq;
    private Sequence _bgSeq;
    private Sequence _cardFloatSeq;

    /// <summary>
    /// Rest pose of the card float root, captured once by CacheCardBase. Every wander step is an
    /// offset from it, and RestartCardFloatWander snaps back to it.
    /// </summary>
    private Vector2 _cardBasePos;
    private Quaternion _cardBaseRot;
    private bool _cardBaseCached;

    /// <summary>
    /// Incremented by each enter or retarget. A WaitForCardArrival loop keeps its own copy and
    /// quits as soon as the two differ, so only the newest wait can start the fade-in.
    /// </summary>
    private int _enterVersion;

    /// <summary>
    /// True while the border is shown or showing. ForceMainHoverRefresh and
    /// ForceMainBorderHiddenInstant clear it so the next poll starts fresh.
    /// </summary>
    private bool _mainHoverVisualActive;

    private Sequence _mainHoverExitSeq;
    private Sequence _mainBorderShowHideSeq;
    private Sequence _mainBorderPulseSeq;

    private bool _mainBorderScaleCached;
    private Vector3 _mainBorderBaseScale;

    /// <summary>
    /// Exit button rest position and scale, captured once. Folding only moves between that position
    /// and a shifted copy of it, and hiding the button resets it there.
    /// </summary>
    private bool _exitBtnBaseCached;
    private Vector2 _exitBtnBasePos;
    private Tween _exitBtnMoveTween;
    private Vector3 _exitBtnBaseScale;
    private bool _exitBtnFolded;

    /// <summary>
    /// One-shot flag set by the back action just before reselecting. SwitchTargetImmediate reads
    /// and clears it, so the mark being left is not pushed onto history during a back step.
    /// </summary>
    private bool _suppressNextHistoryPush;

    /// <summary>
    /// Resolves services, fills in missing references, and puts every 2D element into its hidden
    /// state before subscribing. Calling OnTabSelected and OnRoomsUpdated right away applies the
    /// current tab and room list without waiting for the first event.
    /// </summary>
    private void Start()
    {
        _navigator = ServiceLocator.Resolve<Navigator>();
        _hub = ServiceLocator.Resolve<ProjectsHubManager>();
        _tabs = ServiceLocator.Resolve<HubTabsController>();
        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _roomsService = ServiceLocator.Resolve<RoomsService>();

        if (_graphRoot == null && _hub != null)
        {
            _graphRoot = _hub.MarksRoot;
        }

        // Seeds for the three line wiggles, kept apart by the fixed offsets.
        _seedBack = UnityEngine.Random.value * 10f;
        _seedA = UnityEngine.Random.value * 10f + 20f;
        _seedB = UnityEngine.Random.value * 10f + 40f;

        // Fallback chain for the card roots. Float root uses the anim root, otherwise the card
        // image rect; the anim root then mirrors the float root if it was unset. Both can end up
        // null when no card image is assigned.
        if (_cardFloatRoot == null)
        {
            _cardFloatRoot = _cardAnimRoot != null ? _cardAnimRoot : (_cardImage != null ? _cardImage.rectTransform : null);
        }

        if (_cardAnimRoot == null)
        {
            _cardAnimRoot = _cardFloatRoot;
        }

        CacheCanvas();
        CacheExitButtonBase();

        if (_overlay != null)
        {
            _overlay.alpha = 0f;
            _overlay.interactable = false;
            _overlay.blocksRaycasts = false;
            _overlay.gameObject.SetActive(false);
        }

        if (_backgroundPanel != null)
        {
            _backgroundPanel.color = Color.black;
        }

        SetupLines();
        ApplyLineActiveStates(false);

        ApplyTagsFlagToZones();
        ForceMainBorderHiddenInstant();
        SetExitButtonVisible(false);

        if (_tabs != null)
        {
            _tabs.OnTabSelected += OnTabSelected;
            OnTabSelected(_tabs.CurrentTab);
        }

        if (_userSettings != null)
        {
            _userSettings.SettingsLanguageButtonChanged += OnLanguageChanged;
        }

        if (_roomsService != null)
        {
            _roomsService.RoomsUpdated += OnRoomsUpdated;
            // A null room list is treated as empty, so room marks start off rather than stale.
            OnRoomsUpdated(_roomsService.CurrentRooms ?? Array.Empty<RoomModel>());
        }

        if (_exit2DButton != null)
        {
            _exit2DButton.onClick.AddListener(Exit2DMode);
        }
    }

    /// <summary>
    /// Finds the parent canvas once. A camera is kept only for Screen Space Camera canvases,
    /// because the screen-point tests take a null camera for overlay canvases.
    /// </summary>
    private void CacheCanvas()
    {
        if (_rootCanvas != null)
        {
            return;
        }

        _rootCanvas = GetComponentInParent<Canvas>();
        _uiCamera = (_rootCanvas != null && _rootCanvas.renderMode == RenderMode.ScreenSpaceCamera)
            ? _rootCanvas.worldCamera
            : null;
    }

    /// <summary>
    /// Captures the exit button's rest pose once, taking the rect from the button if none was
    /// assigned. Until this succeeds, fold and reset calls do nothing.
    /// </summary>
    private void CacheExitButtonBase()
    {
        if (_exitBtnBaseCached)
        {
            return;
        }

        if (_exit2DButtonRect == null && _exit2DButton != null)
        {
            _exit2DButtonRect = _exit2DButton.GetComponent<RectTransform>();
        }

        if (_exit2DButtonRect != null)
        {
            _exitBtnBasePos = _exit2DButtonRect.anchoredPosition;
            _exitBtnBaseScale = _exit2DButtonRect.localScale;
            _exitBtnBaseCached = true;
        }
    }

    /// <summary>
    /// The mark selection event is accessed through the type, not an instance, so it is static.
    /// Pairing the subscription with OnDisable stops a disabled controller from reacting to
    /// selections.
    /// </summary>
    private void OnEnable()
    {
        ProjectMark.AnyProjectMarkSelected += OnProjectSelected;
    }

    private void OnDisable()
    {
        ProjectMark.AnyProjectMarkSelected -= OnProjectSelected;
    }

    /// <summary>
    /// Public toggle for tag display. It is a no-op when the value is unchanged. The tag zones are
    /// switched at once, but labels are only rebuilt while the 2D view is active; otherwise they
    /// are filled on the next entry.
    /// </summary>
    public void SetShowTags(bool showTags)
    {
        if (_showTags == showTags)
        {
            return;
        }

        _showTags = showTags;

        ApplyTagsFlagToZones();

        if (_isActive2D)
        {
            UpdateTagsUI();
        }
    }

    private void ApplyTagsFlagToZones()
    {
        if (_tagsZone1 != null)
        {
            _tagsZone1.gameObject.SetActive(_showTags);
        }

        if (_tagsZone2 != null)
        {
            _tagsZone2.gameObject.SetActive(_showTags);
        }

        if (_tagsZone3 != null)
        {
            _tagsZone3.gameObject.SetActive(_showTags);
        }
    }

    /// <summary>
    /// Re-applies every text that depends on language: the card title, candidate labels without a
    /// pulse, tags and the back label. The argument is ignored, and the language is read from the
    /// settings inside GetProjectTitle and SetTwoTags.
    /// </summary>
    private void OnLanguageChanged(string a)
    {
        if (_currentMark != null && _currentMark.Data != null)
        {
            ApplyCardUI(_currentMark);
        }

        UpdateCandidatesUI(false);

        UpdateTagsUI();
        UpdateBackLineUI();
    }

    /// <summary>
    /// Rebuilds the set of project IDs with rooms, skipping null rooms and blank IDs, then
    /// refreshes the three room marks.
    /// </summary>
    private void OnRoomsUpdated(RoomModel[] rooms)
    {
        _projectsWithRooms.Clear();

        if (rooms != null)
        {
            for (int i = 0; i < rooms.Length; i++)
            {
                string pid = rooms[i]?.projectId;

                if (!string.IsNullOrWhiteSpace(pid))
                {
                    _projectsWithRooms.Add(pid);
                }
            }
        }

        Update2DRoomMarks();
    }

    /// <summary>
    /// A mark counts as having rooms only when it, its data and a non-blank project ID are present
    /// and the ID is in the set; null candidates therefore read as false.
    /// </summary>
    private bool HasRooms(ProjectMark m)
    {
        if (m == null || m.Data == null || string.IsNullOrWhiteSpace(m.Data.ProjectID))
        {
            return false;
        }

        return _projectsWithRooms.Contains(m.Data.ProjectID);
    }

    /// <summary>
    /// Each mark is shown only while the 2D view is fully active, so room updates that arrive
    /// during a fade or outside 2D leave all three hidden.
    /// </summary>
    private void Update2DRoomMarks()
    {
        if (_selectedPlayersHereMark2D != null)
        {
            _selectedPlayersHereMark2D.SetActive(_isActive2D && HasRooms(_currentMark));
        }

        if (_candidateAPlayersHereMark2D != null)
        {
            _candidateAPlayersHereMark2D.SetActive(_isActive2D && HasRooms(_candidateA));
        }

        if (_candidateBPlayersHereMark2D != null)
        {
            _candidateBPlayersHereMark2D.SetActive(_isActive2D && HasRooms(_candidateB));
        }
    }

    /// <summary>
    /// Leaving the Projects tab while in 2D, mid-transition or with the overlay still up drops out
    /// at once, with no fade, and hides the graph root.
    /// </summary>
    private void OnTabSelected(TabSelected tab)
    {
        if (tab == TabSelected.Projects)
        {
            return;
        }

        if (_isActive2D || _isTransitioning || (_overlay != null && _overlay.gameObject.activeSelf))
        {
            ForceExitImmediate(true);
        }
    }

    /// <summary>
    /// Wires each line's color, thickness and click action once. Back pops history, and A or B
    /// picks the matching candidate; the actions check state at click time, not at setup.
    /// </summary>
    private void SetupLines()
    {
        SetupLine(_leftBackLine, _backLineColor, () => GoBackToPreviousProject());
        SetupLine(_rightLineA, _rightLineAColor, () => SelectCandidate(true));
        SetupLine(_rightLineB, _rightLineBColor, () => SelectCandidate(false));
    }

    private void SetupLine(Graph2DLinkLineUI line, Color color, UnityEngine.Events.UnityAction onClick)
    {
        if (line == null)
        {
            return;
        }

        line.SetColor(color);
        line.SetThickness(_lineVisualThicknessPx, _lineHitThicknessPx);
        line.SetOnClick(onClick);
    }

    /// <summary>
    /// Shows or hides the exit button. Hiding also kills any fold tween and snaps the button back
    /// to its cached rest pose, so the next show starts unfolded.
    /// </summary>
    private void SetExitButtonVisible(bool visible)
    {
        if (_exit2DButton == null)
        {
            return;
        }

        _exit2DButton.gameObject.SetActive(visible);
        _exit2DButton.interactable = visible;

        CacheExitButtonBase();

        if (!visible && _exit2DButtonRect != null && _exitBtnBaseCached)
        {
            _exitBtnMoveTween?.Kill();
            _exitBtnMoveTween = null;

            _exitBtnFolded = false;

            _exit2DButtonRect.anchoredPosition = _exitBtnBasePos;
            _exit2DButtonRect.localScale = _exitBtnBaseScale;
        }
    }

    /// <summary>
    /// Slides the exit button left when folded and back when not. It returns early when the pose is
    /// not cached, the button is inactive, or it is already in the requested state, so calling it
    /// every frame starts no new tweens. The scale is reset first because only position is tweened.
    /// </summary>
    private void SetExitButtonFolded(bool folded)
    {
        if (_exit2DButtonRect == null || !_exitBtnBaseCached)
        {
            return;
        }

        if (!_exit2DButtonRect.gameObject.activeInHierarchy)
        {
            return;
        }

        if (_exitBtnFolded == folded)
        {
            return;
        }

        _exitBtnFolded = folded;

        _exitBtnMoveTween?.Kill();
        _exitBtnMoveTween = null;

        Vector2 targetPos = folded
            ? _exitBtnBasePos + (Vector2.left * Mathf.Max(0f, _exitButtonHoverLeftPx))
            : _exitBtnBasePos;

        float dur = Mathf.Max(0.01f, _exitButtonFoldDuration);

        _exit2DButtonRect.localScale = _exitBtnBaseScale;

        _exitBtnMoveTween = _exit2DButtonRect
            .DOAnchorPos(targetPos, dur, false)
            .SetEase(_exitButtonFoldEase)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Enables each line only when the view is active and it has a target: back needs non-empty
    /// history, and A or B needs a candidate. Passing false hides all three.
    /// </summary>
    private void ApplyLineActiveStates(bool active)
    {
        bool backActive = active && _history.Count > 0;

        SetLineActive(_leftBackLine, backActive, true);

        SetLineActive(
            _rightLineA,
            active && _candidateA != null,
            true
        );

        SetLineActive(
            _rightLineB,
            active && _candidateB != null,
            true
        );
    }

    /// <summary>
    /// Activates or deactivates a line, playing the appear animation only when the line turns on
    /// from inactive while the view is fully active. During a fade-in the lines are switched on
    /// without animation, and OnFadeInComplete turns them on again after setting the flags.
    /// </summary>
    private void SetLineActive(Graph2DLinkLineUI line, bool active, bool playAppearOnEnable)
    {
        if (line == null)
        {
            return;
        }

        bool wasActive = line.gameObject.activeSelf;

        if (active)
        {
            if (!wasActive)
            {
                line.gameObject.SetActive(true);
            }

            line.SetVisibility(true);

            if (_isActive2D && !_isTransitioning && playAppearOnEnable && !wasActive)
            {
                line.PlayAppear(_lineAppearDuration);
            }

            line.RequestHoverRefresh();
            return;
        }

        line.SetVisibility(false);

        if (wasActive)
        {
            line.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the hide animation only for lines that are currently active; inactive lines are left
    /// alone.
    /// </summary>
    private void PlayHideIfActive(Graph2DLinkLineUI line, float duration)
    {
        if (line == null)
        {
            return;
        }

        if (!line.gameObject.activeSelf)
        {
            return;
        }

        line.PlayHide(duration);
    }

    /// <summary>
    /// Sets the back line label from the top of history without popping it. Outside 2D or with
    /// empty history the label is emptied. With tags hidden the label is an arrow glyph instead of
    /// the previous project's title.
    /// </summary>
    private void UpdateBackLineUI()
    {
        if (_leftBackLine == null)
        {
            return;
        }

        if (!_isActive2D || _history.Count == 0)
        {
            _leftBackLine.SetLabel("");
            return;
        }

        ProjectMark prev = _history.Peek();

        string label = "◀";
        if (_showTags && prev != null && prev.Data != null)
        {
            label = GetProjectTitle(prev.Data);
        }

        _leftBackLine.ApplyTagsMode();
        _leftBackLine.SetLabel(label);
        _leftBackLine.RequestHoverRefresh();
    }

    /// <summary>
    /// Routes a mark selection by state. Selections off the Projects tab are ignored. During an
    /// exit fade they are ignored; during an entry they retarget unless it is the same mark. In the
    /// active view they switch unless it is the same mark, and otherwise they start entering.
    /// </summary>
    private void OnProjectSelected(ProjectMark mark)
    {
        if (mark == null)
        {
            return;
        }

        if (_tabs != null && _tabs.CurrentTab != TabSelected.Projects)
        {
            return;
        }

        if (_isTransitioning)
        {
            if (_isActive2D)
            {
                return;
            }

            if (_currentMark == mark)
            {
                return;
            }

            RetargetEnter(mark);
            return;
        }

        if (_isActive2D)
        {
            if (_currentMark == mark)
            {
                return;
            }

            SwitchTargetImmediate(mark, true);
            return;
        }

        Enter2DMode(mark);
    }

    /// <summary>
    /// Starts entering 2D for a mark. A new version is taken, history is reset, stale tweens are
    /// killed and the overlay is enabled at zero alpha with input blocked. The card data and
    /// candidates are filled now so the view is ready when the fade starts. The async wait then
    /// decides whether to fade in or cancel.
    /// </summary>
    private void Enter2DMode(ProjectMark mark)
    {
        if (_isTransitioning)
        {
            return;
        }

        _enterVersion++;

        _isTransitioning = true;
        _history.Clear();
        _suppressNextHistoryPush = false;

        _fadeSeq?.Kill();
        _bgSeq?.Kill();

        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        ForceMainBorderHiddenInstant();
        SetExitButtonVisible(false);

        // The graph root must be visible while the navigator flies to the card, since a previous
        // session may have left it inactive.
        if (_graphRoot == null && _hub != null)
        {
            _graphRoot = _hub.MarksRoot;
        }

        if (_graphRoot != null && !_graphRoot.gameObject.activeSelf)
        {
            _graphRoot.gameObject.SetActive(true);
        }

        if (_overlay != null)
        {
            _overlay.gameObject.SetActive(true);
            _overlay.alpha = 0f;
            _overlay.interactable = false;
            _overlay.blocksRaycasts = false;
        }

        if (_backgroundPanel != null)
        {
            _backgroundPanel.color = Color.black;
        }

        ApplyLineActiveStates(false);

        // A different mark that was shown before gets its 3D card back before it is replaced.
        if (_currentMark != null && _currentMark != mark)
        {
            _currentMark.Set3DCardVisible(true);
        }

        _currentMark = mark;
        ApplyCardUI(mark);

        PickCandidates();
        UpdateCandidatesUI(false);
        UpdateBackLineUI();

        CacheCardBase();

        WaitForCardArrival(_enterVersion).Forget();
    }

    /// <summary>
    /// Polls once per frame until the navigator reports the card framed. A stale version makes it
    /// quit silently. A tab change, losing the card focus or a cleared mark cancels the entry.
    /// After about 3 s of accumulated frame time (roughly 180 frames at 60 fps) it proceeds anyway,
    /// rechecking the version and focus before starting the fade.
    /// </summary>
    private async UniTaskVoid WaitForCardArrival(int version)
    {
        float safety = 0f;

        while (true)
        {
            if (version != _enterVersion)
            {
                return;
            }

            if (_tabs != null && _tabs.CurrentTab != TabSelected.Projects)
            {
                CancelPendingEnter();
                return;
            }

            if (_navigator == null || !_navigator.IsLookingAtProjectCard)
            {
                CancelPendingEnter();
                return;
            }

            if (_currentMark == null)
            {
                CancelPendingEnter();
                return;
            }

            if (_navigator.IsCardFramingReached)
            {
                break;
            }

            safety += Time.deltaTime;

            if (safety >= 3f)
            {
                break;
            }

            await UniTask.Yield();
        }

        if (version != _enterVersion)
        {
            return;
        }

        if (_navigator != null && !_navigator.IsLookingAtProjectCard)
        {
            CancelPendingEnter();
            return;
        }

        BeginFadeInSequence();
    }

    /// <summary>
    /// Switches the pending entry to another mark mid-transition. Unlike Enter2DMode it keeps
    /// history and the background sequence, and it lifts navigator input suppression in case a fade
    /// had already begun. Bumping the version makes the old wait exit, and a fresh wait is started
    /// for the new mark.
    /// </summary>
    private void RetargetEnter(ProjectMark mark)
    {
        _enterVersion++;

        _fadeSeq?.Kill();
        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        ForceMainBorderHiddenInstant();
        SetExitButtonVisible(false);

        if (_overlay != null)
        {
            if (!_overlay.gameObject.activeSelf)
            {
                _overlay.gameObject.SetActive(true);
            }

            _overlay.alpha = 0f;
            _overlay.interactable = false;
            _overlay.blocksRaycasts = false;
        }

        if (_backgroundPanel != null)
        {
            _backgroundPanel.color = Color.black;
        }

        ApplyLineActiveStates(false);

        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(false);
        }

        if (_currentMark != null && _currentMark != mark)
        {
            _currentMark.Set3DCardVisible(true);
        }

        _currentMark = mark;
        ApplyCardUI(mark);

        PickCandidates();
        UpdateCandidatesUI(false);
        UpdateBackLineUI();

        CacheCardBase();

        WaitForCardArrival(_enterVersion).Forget();
    }

    /// <summary>
    /// Fades the overlay in, and the outline group toward its 2D alpha, over the same duration.
    /// Without an overlay the transition flag is cleared and the view never becomes active.
    /// Navigator input is suppressed from the start of the fade.
    /// </summary>
    private void BeginFadeInSequence()
    {
        if (_overlay == null)
        {
            _isTransitioning = false;
            return;
        }

        if (_navigator != null && !_navigator.IsLookingAtProjectCard)
        {
            CancelPendingEnter();
            return;
        }

        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(true);
        }

        _fadeSeq?.Kill();

        float fadeDur = Mathf.Max(0.01f, _fadeDuration);

        _fadeSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_overlay.DOFade(1f, fadeDur))
            .Join(_outlineCanvasGroup != null ? _outlineCanvasGroup.DOFade(_outlineFadeAlphaIn2D, fadeDur) : null)
            .OnComplete(OnFadeInComplete)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Commits the 2D view once the overlay is opaque, unless the navigator lost the card during
    /// the fade. The flags are set before the line, tag and room updates because those check
    /// _isActive2D and _isTransitioning; setting them afterward would skip the line appear
    /// animation and leave the room marks hidden.
    /// </summary>
    private void OnFadeInComplete()
    {
        if (_navigator != null && !_navigator.IsLookingAtProjectCard)
        {
            CancelPendingEnter();
            return;
        }

        if (_overlay != null)
        {
            _overlay.interactable = true;
            _overlay.blocksRaycasts = true;
        }

        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(true);
            _navigator.CommitCardFocus();
        }

        if (_currentMark != null)
        {
            _currentMark.Set3DCardVisible(false);
        }

        _isActive2D = true;
        _isTransitioning = false;

        SetExitButtonVisible(true);

        ApplyLineActiveStates(true);
        UpdateBackLineUI();
        UpdateTagsUI();
        UpdateAgeRestrictionUI();
        Update2DRoomMarks();

        RestartCardFloatWander();

        StartHideGraphAndRevealSkybox();

        ForceMainHoverRefresh();
        _leftBackLine?.RequestHoverRefresh();
        _rightLineA?.RequestHoverRefresh();
        _rightLineB?.RequestHoverRefresh();
    }

    /// <summary>
    /// After a short delay, hides the graph root and fades the background panel to transparent,
    /// revealing what lies behind it.
    /// </summary>
    private void StartHideGraphAndRevealSkybox()
    {
        _bgSeq?.Kill();

        float dur = Mathf.Max(0.01f, _bgFadeToSkyDuration);

        _bgSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .AppendInterval(Mathf.Max(0f, _hideGraphDelayAfterFadeIn))
            .AppendCallback(() =>
            {
                if (_graphRoot != null)
                {
                    _graphRoot.gameObject.SetActive(false);
                }
            })
            .Append(_backgroundPanel != null ? _backgroundPanel.DOFade(0f, dur) : null)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Builds an endless random drift for the card. Each of the 3 to 16 steps lasts the larger of a
    /// random position time and rotation time, at least 0.2 s. With default speeds, position times
    /// run from about 0.72 to 1.72 s and rotation times from 1.0 to 2.36 s. A final step returns to
    /// the rest pose, so each loop restart has no jump.
    /// </summary>
    private void RestartCardFloatWander()
    {
        if (_cardFloatRoot == null)
        {
            return;
        }

        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        float posInterval = 1f / Mathf.Max(0.05f, _floatSpeed);
        float rotInterval = 1f / Mathf.Max(0.05f, _rotSpeed);

        int steps = Mathf.Clamp(_floatWanderSteps, 3, 16);

        // Snapping to the rest pose first matters because a killed sequence can leave the card
        // mid-offset.
        _cardFloatRoot.anchoredPosition = _cardBasePos;
        _cardFloatRoot.localRotation = _cardBaseRot;

        Sequence seq = DOTween.Sequence()
            .SetAutoKill(true)
            .SetLink(gameObject);

        for (int i = 0; i < steps; i++)
        {
            float posDur = UnityEngine.Random.Range(posInterval * 0.65f, posInterval * 1.55f);
            float rotDur = UnityEngine.Random.Range(rotInterval * 0.70f, rotInterval * 1.65f);
            float stepDur = Mathf.Max(0.20f, Mathf.Max(posDur, rotDur));

            float xOff = UnityEngine.Random.Range(-_floatAmplitudePx, _floatAmplitudePx);
            float yOff = UnityEngine.Random.Range(-_floatAmplitudePx * 0.85f, _floatAmplitudePx * 0.85f);
            float zRot = UnityEngine.Random.Range(-_rotAmplitudeDeg, _rotAmplitudeDeg);

            seq.Append(
                    _cardFloatRoot.DOAnchorPos(_cardBasePos + new Vector2(xOff, yOff), stepDur)
                        .SetEase(_floatWanderEase)
                )
                .Join(
                    _cardFloatRoot.DOLocalRotateQuaternion(_cardBaseRot * Quaternion.Euler(0f, 0f, zRot), stepDur)
                        .SetEase(_floatWanderEase)
                );
        }

        seq.Append(
                _cardFloatRoot.DOAnchorPos(_cardBasePos, UnityEngine.Random.Range(posInterval * 0.6f, posInterval * 1.2f))
                    .SetEase(_floatWanderEase)
            )
            .Join(
                _cardFloatRoot.DOLocalRotateQuaternion(_cardBaseRot, UnityEngine.Random.Range(rotInterval * 0.6f, rotInterval * 1.2f))
                    .SetEase(_floatWanderEase)
            );

        seq.SetLoops(-1, LoopType.Restart).Play();
        _cardFloatSeq = seq;
    }

    /// <summary>
    /// Moves the active view to another mark. The old mark is pushed to history unless the back
    /// flag was set, its thumbnail handler is removed and its 3D card is restored. Then the card,
    /// candidates, tags, room marks and lines are rebuilt around the new mark, whose 3D card is
    /// hidden.
    /// </summary>
    private void SwitchTargetImmediate(ProjectMark next, bool playFancy)
    {
        if (next == null)
        {
            return;
        }

        ForceMainBorderHiddenInstant();

        bool suppress = _suppressNextHistoryPush;
        _suppressNextHistoryPush = false;

        if (!suppress && _currentMark != null && _currentMark != next)
        {
            _history.Push(_currentMark);
        }

        if (_currentMark != null && _currentMark != next)
        {
            _currentMark.Data.ThumbnailLoaded -= OnThumbLoaded;
            _currentMark.Set3DCardVisible(true);
        }

        _currentMark = next;
        ApplyCardUI(next);

        PickCandidates();
        UpdateCandidatesUI(playFancy);

        if (playFancy)
        {
            PlaySwitchAnimationRandomized();
        }

        next.Set3DCardVisible(false);

        CacheCardBase();
        RestartCardFloatWander();

        UpdateTagsUI();
        UpdateBackLineUI();
        UpdateAgeRestrictionUI();
        Update2DRoomMarks();

        ApplyLineActiveStates(_isActive2D);

        ForceMainHoverRefresh();
        _leftBackLine?.RequestHoverRefresh();
        _rightLineA?.RequestHoverRefresh();
        _rightLineB?.RequestHoverRefresh();
    }

    /// <summary>
    /// Plays a short randomized punch on the anim root. With defaults, scale ranges from 0.0375 to
    /// 0.0675, rotation from 4.2 to 8.7 degrees with a random sign, and offset anywhere inside a
    /// 10-pixel circle. Scale and rotation are reset to identity first so a killed punch does not
    /// leave the card distorted.
    /// </summary>
    private void PlaySwitchAnimationRandomized()
    {
        _switchSeq?.Kill();

        if (_cardAnimRoot != null)
        {
            _cardAnimRoot.localScale = Vector3.one;
            _cardAnimRoot.localRotation = Quaternion.identity;
        }

        float dur = Mathf.Max(0.01f, _switchAnimDuration);

        float scale = UnityEngine.Random.Range(_switchScalePunch * 0.75f, _switchScalePunch * 1.35f);
        float rot = UnityEngine.Random.Range(_switchRotPunchDeg * 0.70f, _switchRotPunchDeg * 1.45f)
                    * (UnityEngine.Random.value < 0.5f ? -1f : 1f);

        Vector2 pos = UnityEngine.Random.insideUnitCircle * Mathf.Max(0f, _switchPosPunchPx);

        _switchSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Join(_cardAnimRoot != null ? _cardAnimRoot.DOPunchAnchorPos(pos, dur, 8, 0.72f, false) : null)
            .Join(_cardAnimRoot != null ? _cardAnimRoot.DOPunchScale(Vector3.one * scale, dur, 6, 0.85f) : null)
            .Join(_cardAnimRoot != null ? _cardAnimRoot.DOPunchRotation(new Vector3(0f, 0f, rot), dur, 6, 0.85f) : null)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Shows the title and thumbnail of a mark. A missing sprite makes the image fully transparent
    /// instead of drawing a blank white box. Removing the thumbnail handler before adding it keeps
    /// repeated calls for the same mark from subscribing twice.
    /// </summary>
    private void ApplyCardUI(ProjectMark mark)
    {
        if (mark == null || mark.Data == null)
        {
            return;
        }

        if (_cardTitle != null)
        {
            _cardTitle.text = GetProjectTitle(mark.Data);
        }

        if (_cardImage != null)
        {
            var sp = mark.Data.Thumbnail;
            _cardImage.sprite = sp;
            _cardImage.color = (sp != null) ? Color.white : new Color(1f, 1f, 1f, 0f);
        }

        mark.Data.ThumbnailLoaded -= OnThumbLoaded;
        mark.Data.ThumbnailLoaded += OnThumbLoaded;
    }

    /// <summary>
    /// Thumbnail loads can arrive for marks that were shown earlier; only the current mark's data
    /// updates the image.
    /// </summary>
    private void OnThumbLoaded(ProjectDescription d)
    {
        if (_currentMark == null || _currentMark.Data != d)
        {
            return;
        }

        if (_cardImage != null)
        {
            var sp = d.Thumbnail;
            _cardImage.sprite = sp;
            _cardImage.color = (sp != null) ? Color.white : new Color(1f, 1f, 1f, 0f);
        }

        ForceMainHoverRefresh();
    }

    /// <summary>
    /// Prefers the title in the current language, then English, then Russian, then the project ID,
    /// then an empty string. For example, English selected with a blank English title returns the
    /// Russian title. Callers pass non-null data.
    /// </summary>
    private string GetProjectTitle(ProjectDescription d)
    {
        string title = (_userSettings != null && _userSettings.IsEnglish())
            ? d.ProjectTitleEn
            : d.ProjectTitleRu;

        if (string.IsNullOrWhiteSpace(title))
        {
            title = !string.IsNullOrWhiteSpace(d.ProjectTitleEn)
                ? d.ProjectTitleEn
                : d.ProjectTitleRu;
        }

        if (string.IsNullOrWhiteSpace(title))
        {
            title = d.ProjectID ?? "";
        }

        return title;
    }

    /// <summary>
    /// Asks the hub for two random marks, giving candidate A as an extra argument when asking for
    /// B. Either can remain null, and a null candidate keeps its line inactive.
    /// </summary>
    private void PickCandidates()
    {
        _candidateA = null;
        _candidateB = null;

        if (_hub == null || _currentMark == null)
        {
            return;
        }

        _hub.TryGetRandomProjectMark(_currentMark, null, null, out _candidateA);
        _hub.TryGetRandomProjectMark(_currentMark, _candidateA, null, out _candidateB);
    }

    /// <summary>
    /// Writes candidate titles onto the right lines, or empty labels when there is no candidate.
    /// The label pulse plays only for a visible switch with tags shown and the line active.
    /// </summary>
    private void UpdateCandidatesUI(bool playFancy)
    {
        if (_rightLineA != null)
        {
            _rightLineA.SetLabel(_candidateA != null && _candidateA.Data != null ? GetProjectTitle(_candidateA.Data) : "");
        }

        if (_rightLineB != null)
        {
            _rightLineB.SetLabel(_candidateB != null && _candidateB.Data != null ? GetProjectTitle(_candidateB.Data) : "");
        }

        if (playFancy && _showTags)
        {
            if (_rightLineA != null && _rightLineA.gameObject.activeSelf)
            {
                _rightLineA.PlayLabelPulse(0.18f, 1.08f);
            }

            if (_rightLineB != null && _rightLineB.gameObject.activeSelf)
            {
                _rightLineB.PlayLabelPulse(0.18f, 1.08f);
            }
        }
    }

    /// <summary>
    /// Click handler for the right lines. It is ignored outside the settled 2D view or without a
    /// candidate, and is not recorded as a back step, so the current mark goes onto history.
    /// </summary>
    private void SelectCandidate(bool first)
    {
        if (!_isActive2D || _isTransitioning)
        {
            return;
        }

        var target = first ? _candidateA : _candidateB;

        if (target == null)
        {
            return;
        }

        SelectProjectFrom2D(target, false);
    }

    /// <summary>
    /// Click handler for the back line. It pops the previous mark and reselects it with the history
    /// push suppressed, so stepping back shrinks history instead of growing it. The back label and
    /// line states are then refreshed from the remaining stack.
    /// </summary>
    private void GoBackToPreviousProject()
    {
        if (!_isActive2D || _isTransitioning)
        {
            return;
        }

        if (_history.Count == 0)
        {
            return;
        }

        ProjectMark prev = _history.Pop();

        if (prev == null)
        {
            return;
        }

        SelectProjectFrom2D(prev, true);

        UpdateBackLineUI();
        ApplyLineActiveStates(true);
    }

    /// <summary>
    /// Reselects a mark from inside the 2D view. The graph root is active only during the Select
    /// call and hidden again right after. The navigator is asked for an instant next target
    /// beforehand, and the history flag is set before Select so it is in place for the next switch.
    /// </summary>
    private void SelectProjectFrom2D(ProjectMark target, bool suppressHistoryPush)
    {
        if (target == null)
        {
            return;
        }

        if (_graphRoot != null && !_graphRoot.gameObject.activeSelf)
        {
            _graphRoot.gameObject.SetActive(true);
        }

        if (_navigator != null)
        {
            _navigator.RequestInstantNextTarget();
        }

        _suppressNextHistoryPush = suppressHistoryPush;
        target.Select(false);

        if (_graphRoot != null)
        {
            _graphRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Captures the card's rest pose only on the first call. Later calls keep that pose even if the
    /// card was left mid-drift.
    /// </summary>
    private void CacheCardBase()
    {
        if (_cardFloatRoot == null || _cardBaseCached)
        {
            return;
        }

        _cardBasePos = _cardFloatRoot.anchoredPosition;
        _cardBaseRot = _cardFloatRoot.localRotation;
        _cardBaseCached = true;
    }

    /// <summary>
    /// In 2D, Escape (when the guard hands it over), right click or any movement axis input leaves
    /// the view. The 0.01 threshold ignores tiny axis noise.
    /// </summary>
    private void Update()
    {
        if (!_isActive2D)
        {
            return;
        }

        if ((Input.GetKeyDown(KeyCode.Escape) && EscapeKeyGuard.TryConsume()) ||
            Input.GetMouseButtonDown(1))
        {
            Exit2DMode();
            return;
        }

        float ax = Mathf.Abs(Input.GetAxisRaw("Horizontal"));
        float ay = Mathf.Abs(Input.GetAxisRaw("Vertical"));

        if (ax > 0.01f || ay > 0.01f)
        {
            Exit2DMode();
            return;
        }
    }

    /// <summary>
    /// Runs after other Update calls, so hover and line geometry follow the card's pose from this
    /// frame's tweens.
    /// </summary>
    private void LateUpdate()
    {
        if (!_isActive2D)
        {
            return;
        }

        PollMainHoverAndApply();

        UpdateLines();
    }

    /// <summary>
    /// Connects the lines to the card's current screen-space bounds. The card's world corners are
    /// converted into canvas-local points and an axis-aligned box is taken. For a box from (-200,
    /// -150) to (200, 150), height is 300: the back line starts at (-190, 51), line A at (190, 51)
    /// and line B at (190, -48). The outer end sits at the padded canvas edge.
    /// </summary>
    private void UpdateLines()
    {
        if (_canvasRect == null || _cardAnimRoot == null)
        {
            return;
        }

        _cardAnimRoot.GetWorldCorners(_cardWorldCorners);

        for (int i = 0; i < 4; i++)
        {
            _cardLocalCorners[i] = (Vector2)_canvasRect.InverseTransformPoint(_cardWorldCorners[i]);
        }

        float minX = _cardLocalCorners[0].x;
        float maxX = _cardLocalCorners[0].x;
        float minY = _cardLocalCorners[0].y;
        float maxY = _cardLocalCorners[0].y;

        for (int i = 1; i < 4; i++)
        {
            var p = _cardLocalCorners[i];
            minX = Mathf.Min(minX, p.x);
            maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxY = Mathf.Max(maxY, p.y);
        }

        // Height is kept above zero so anchor math stays finite for a collapsed card.
        float h = Mathf.Max(0.001f, (maxY - minY));

        Vector2 backFrom = new Vector2(minX + _cardEdgeInsetPx, maxY - (h * _backAnchorFromTop01));
        Vector2 rightFromA = new Vector2(maxX - _cardEdgeInsetPx, maxY - (h * _rightAnchorAFromTop01));
        Vector2 rightFromB = new Vector2(maxX - _cardEdgeInsetPx, maxY - (h * _rightAnchorBFromTop01));

        float leftEdge = _canvasRect.rect.xMin + _screenEdgePaddingPx;
        float rightEdge = _canvasRect.rect.xMax - _screenEdgePaddingPx;

        UpdateLineToScreenEdge(_leftBackLine, backFrom, leftEdge, _seedBack);
        UpdateLineToScreenEdge(_rightLineA, rightFromA, rightEdge, _seedA);
        UpdateLineToScreenEdge(_rightLineB, rightFromB, rightEdge, _seedB);
    }

    /// <summary>
    /// Skips inactive lines. Otherwise it keeps the card end fixed and moves the screen end
    /// vertically with the sine wiggle before handing both points to the line.
    /// </summary>
    private void UpdateLineToScreenEdge(Graph2DLinkLineUI line, Vector2 from, float edgeX, float seed)
    {
        if (line == null || !line.gameObject.activeSelf)
        {
            return;
        }

        float wiggle = Mathf.Sin(Time.unscaledTime * _wiggleSpeed + seed) * _wiggleAmplitudePx;
        Vector2 to = new Vector2(edgeX, from.y + wiggle);

        line.SetEndpointsUsingDefaults(from, to, _lineLengthMultiplier);
    }

    /// <summary>
    /// Shows the age mark and sets the blur parameter on the card's material for adult projects.
    /// The material is copied and assigned to the image the first time this runs with a material
    /// present; after that only the copy's float is changed.
    /// </summary>
    private void UpdateAgeRestrictionUI()
    {
        bool adult = false;

        if (_currentMark != null)
        {
            if (_currentMark.Data.IsAdultProject)
            {
                adult = true;
            }
        }

        _ageRestrcitedMark.SetActive(adult);

        if (_instancedAdultMat == null && _cardImage.material != null)
        {
            _instancedAdultMat = Instantiate(_cardImage.material);
            _cardImage.material = _instancedAdultMat;
        }

        if (_instancedAdultMat != null)
        {
            _instancedAdultMat.SetFloat("_BlurEnabled", adult ? 1f : 0f);
        }
    }

    /// <summary>
    /// In tags mode, fills two tag labels for the card and each candidate, then forces a layout
    /// rebuild so the zones have their new sizes before the lines refresh hover. In no-tags mode,
    /// clears the tag labels and lets each right line show the candidate's data and title itself.
    /// </summary>
    private void UpdateTagsUI()
    {

        ApplyTagsFlagToZones();

        if (_showTags)
        {
            if (_rightLineA != null) _rightLineA.ApplyTagsMode();
            if (_rightLineB != null) _rightLineB.ApplyTagsMode();

            ProjectDescription selectedDesc = _currentMark != null ? _currentMark.Data : null;
            ProjectDescription candidateADesc = _candidateA != null ? _candidateA.Data : null;
            ProjectDescription candidateBDesc = _candidateB != null ? _candidateB.Data : null;

            SetTwoTags(selectedDesc, _selectedTag1, _selectedTag2);
            SetTwoTags(candidateADesc, _rightATag1, _rightATag2);
            SetTwoTags(candidateBDesc, _rightBTag1, _rightBTag2);

            if (_tagsZone1 != null) LayoutRebuilder.ForceRebuildLayoutImmediate(_tagsZone1);
            if (_tagsZone2 != null) LayoutRebuilder.ForceRebuildLayoutImmediate(_tagsZone2);
            if (_tagsZone3 != null) LayoutRebuilder.ForceRebuildLayoutImmediate(_tagsZone3);

            _rightLineA?.RequestHoverRefresh();
            _rightLineB?.RequestHoverRefresh();

            return;
        }

        ClearTagsUI();

        if (_rightLineA != null)
        {
            if (_candidateA != null && _candidateA.Data != null)
            {
                _rightLineA.ApplyNoTagsMode(_candidateA.Data, GetProjectTitle(_candidateA.Data));
            }
            else
            {
                _rightLineA.ClearNoTags();
            }
        }

        if (_rightLineB != null)
        {
            if (_candidateB != null && _candidateB.Data != null)
            {
                _rightLineB.ApplyNoTagsMode(_candidateB.Data, GetProjectTitle(_candidateB.Data));
            }
            else
            {
                _rightLineB.ClearNoTags();
            }
        }

        _rightLineA?.RequestHoverRefresh();
        _rightLineB?.RequestHoverRefresh();
    }

    /// <summary>
    /// Empties all six tag labels; the zones' active state is left to ApplyTagsFlagToZones.
    /// </summary>
    private void ClearTagsUI()
    {
        if (_selectedTag1 != null) _selectedTag1.text = "";
        if (_selectedTag2 != null) _selectedTag2.text = "";

        if (_rightATag1 != null) _rightATag1.text = "";
        if (_rightATag2 != null) _rightATag2.text = "";

        if (_rightBTag1 != null) _rightBTag1.text = "";
        if (_rightBTag2 != null) _rightBTag2.text = "";
    }

    /// <summary>
    /// Picks up to two distinct tags, in the current language with the other as fallback when that
    /// list is empty. Blank entries are skipped and values are trimmed. The second tag is the first
    /// one that differs from the first, ignoring case. For example, [" Puzzle", "puzzle", "",
    /// "Coop"] gives "Puzzle" and "Coop".
    /// </summary>
    private void SetTwoTags(ProjectDescription description, TMP_Text upperTag, TMP_Text lowerTag)
    {
        if (upperTag == null && lowerTag == null)
        {
            return;
        }

        if (description == null)
        {
            if (upperTag != null) upperTag.text = "";
            if (lowerTag != null) lowerTag.text = "";
            return;
        }

        bool en = _userSettings != null && _userSettings.IsEnglish();

        var list = en ? description.TagsEn : description.TagsRu;

        if (list == null || list.Count == 0)
        {
            list = en ? description.TagsRu : description.TagsEn;
        }

        string a = "";
        string b = "";

        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                string t = list[i];

                if (string.IsNullOrWhiteSpace(t))
                {
                    continue;
                }

                t = t.Trim();

                if (a.Length == 0)
                {
                    a = t;
                    continue;
                }

                if (!string.Equals(a, t, StringComparison.OrdinalIgnoreCase))
                {
                    b = t;
                    break;
                }
            }
        }

        if (upperTag != null)
        {
            upperTag.text = a;
        }

        if (lowerTag != null)
        {
            lowerTag.text = b;
        }
    }

    /// <summary>
    /// Decides the main hover state every frame. If the pointer is over any line's interactive
    /// area, the border and fold are ended. In every other case, including when no pointer position
    /// exists, the border is shown and the exit button folds.
    /// </summary>
    private void PollMainHoverAndApply()
    {
        if (_cardImage == null)
        {
            return;
        }

        if (TryGetPointerPosition(out Vector2 sp))
        {
            bool linkHover = IsOverAnyLinkInteractive(sp);
            if (linkHover)
            {
                _mainHoverExitSeq?.Kill();
                _mainHoverExitSeq = null;

                EndMainHoverVisuals();
                return;
            }
        }

        _mainHoverExitSeq?.Kill();
        _mainHoverExitSeq = null;

        if (!_mainHoverVisualActive)
        {
            _mainHoverVisualActive = true;
            ShowMainBorder();
        }
        else
        {
            EnsureMainHoverVisualsCoherent();
        }

        SetExitButtonFolded(true);
    }

    /// <summary>
    /// Hides the border only if it was marked active, but always unfolds the button, since the
    /// button can be folded while the flag is already clear.
    /// </summary>
    private void EndMainHoverVisuals()
    {
        if (!_mainHoverVisualActive)
        {
            SetExitButtonFolded(false);
            return;
        }

        _mainHoverVisualActive = false;

        HideMainBorder();
        SetExitButtonFolded(false);
    }

    /// <summary>
    /// Clears the hover flag and unfolds the button, then polls again so the border is re-shown
    /// from a clean state. It is called after content changes that replace the card or its image.
    /// </summary>
    private void ForceMainHoverRefresh()
    {
        _mainHoverVisualActive = false;

        _mainHoverExitSeq?.Kill();
        _mainHoverExitSeq = null;

        SetExitButtonFolded(false);

        PollMainHoverAndApply();
    }

    /// <summary>
    /// Uses the first touch on mobile, with no position when nothing is touching. On other
    /// platforms the mouse position is always reported.
    /// </summary>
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

    /// <summary>
    /// Screen-point test against the card image and the border rects, using the cached UI camera;
    /// inactive rects never count.
    /// </summary>
    private bool IsOverMain(Vector2 screenPos)
    {
        RectTransform mainRt = (_cardImage != null) ? _cardImage.rectTransform : null;

        if (mainRt != null && mainRt.gameObject.activeInHierarchy)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(mainRt, screenPos, _uiCamera))
            {
                return true;
            }
        }

        if (_mainThumbBorderRect != null && _mainThumbBorderRect.gameObject.activeInHierarchy)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(_mainThumbBorderRect, screenPos, _uiCamera))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsOverAnyLinkInteractive(Vector2 screenPos)
    {
        if (_leftBackLine != null && _leftBackLine.IsPointerOverInteractive(screenPos))
        {
            return true;
        }

        if (_rightLineA != null && _rightLineA.IsPointerOverInteractive(screenPos))
        {
            return true;
        }

        if (_rightLineB != null && _rightLineB.IsPointerOverInteractive(screenPos))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Re-shows the border if something deactivated it while the hover flag stayed set, and keeps
    /// the button folded.
    /// </summary>
    private void EnsureMainHoverVisualsCoherent()
    {
        if (_mainThumbBorderRect != null && !_mainThumbBorderRect.gameObject.activeSelf)
        {
            ShowMainBorder();
        }

        SetExitButtonFolded(true);
    }

    /// <summary>
    /// Stores the border's authored scale on first use; all show, hide and pulse targets are
    /// multiples of it.
    /// </summary>
    private void CacheMainBorderBaseScale()
    {
        if (_mainThumbBorderRect == null || _mainBorderScaleCached)
        {
            return;
        }

        _mainBorderBaseScale = _mainThumbBorderRect.localScale;
        _mainBorderScaleCached = true;
    }

    /// <summary>
    /// Stops every border tween, hides the border at its base scale and unfolds the button. It is
    /// used before any change of card so no hover animation carries over.
    /// </summary>
    private void ForceMainBorderHiddenInstant()
    {
        _mainHoverExitSeq?.Kill();
        _mainHoverExitSeq = null;

        _mainBorderShowHideSeq?.Kill();
        _mainBorderShowHideSeq = null;

        _mainBorderPulseSeq?.Kill();
        _mainBorderPulseSeq = null;

        _mainHoverVisualActive = false;

        if (_mainThumbBorderRect == null)
        {
            return;
        }

        CacheMainBorderBaseScale();

        _mainThumbBorderRect.localScale = _mainBorderBaseScale;
        _mainThumbBorderRect.gameObject.SetActive(false);

        SetExitButtonFolded(false);
    }

    /// <summary>
    /// Pops the border in from 0.92 of its base scale and starts the looping pulse when the pop
    /// ends. It does nothing if the border is already active, so repeated polling does not restart
    /// it.
    /// </summary>
    private void ShowMainBorder()
    {
        if (_mainThumbBorderRect == null)
        {
            return;
        }

        if (_mainThumbBorderRect.gameObject.activeSelf)
        {
            return;
        }

        CacheMainBorderBaseScale();

        _mainBorderShowHideSeq?.Kill();
        _mainBorderPulseSeq?.Kill();
        _mainBorderPulseSeq = null;

        _mainThumbBorderRect.gameObject.SetActive(true);
        _mainThumbBorderRect.localScale = _mainBorderBaseScale * 0.92f;

        float dur = Mathf.Max(0.01f, _mainBorderShowDuration);

        _mainBorderShowHideSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_mainThumbBorderRect.DOScale(_mainBorderBaseScale, dur)
                .SetEase(_mainBorderShowEase))
            .AppendCallback(StartMainBorderPulse)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Shrinks the border to 0.92 of its base scale, then restores the base scale and deactivates
    /// it. The restore means a later show starts from a known pose.
    /// </summary>
    private void HideMainBorder()
    {
        if (_mainThumbBorderRect == null)
        {
            return;
        }

        if (!_mainThumbBorderRect.gameObject.activeSelf)
        {
            return;
        }

        CacheMainBorderBaseScale();

        _mainBorderShowHideSeq?.Kill();
        _mainBorderPulseSeq?.Kill();
        _mainBorderPulseSeq = null;

        float dur = Mathf.Max(0.01f, _mainBorderHideDuration);

        _mainBorderShowHideSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_mainThumbBorderRect.DOScale(_mainBorderBaseScale * 0.92f, dur)
                .SetEase(_mainBorderHideEase))
            .AppendCallback(() =>
            {
                if (_mainThumbBorderRect == null)
                {
                    return;
                }

                _mainThumbBorderRect.localScale = _mainBorderBaseScale;
                _mainThumbBorderRect.gameObject.SetActive(false);
            })
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Loops the border between base scale and base times the pulse factor forever. Auto-kill is
    /// off, so the sequence lives until it is killed explicitly by show, hide or the forced hide.
    /// </summary>
    private void StartMainBorderPulse()
    {
        if (_mainThumbBorderRect == null || !_mainThumbBorderRect.gameObject.activeSelf)
        {
            return;
        }

        CacheMainBorderBaseScale();

        _mainBorderPulseSeq?.Kill();

        float dur = Mathf.Max(0.05f, _mainBorderPulseDuration);

        _mainThumbBorderRect.localScale = _mainBorderBaseScale;

        _mainBorderPulseSeq = DOTween.Sequence()
            .SetAutoKill(false)
            .Append(_mainThumbBorderRect.DOScale(_mainBorderBaseScale * _mainBorderPulseScale, dur)
                .SetEase(_mainBorderPulseEase))
            .Append(_mainThumbBorderRect.DOScale(_mainBorderBaseScale, dur)
                .SetEase(_mainBorderPulseEase))
            .SetLoops(-1, LoopType.Restart)
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Final step of a normal exit, called once the navigator finishes returning to the graph. It
    /// releases input, clears the flags and marks, empties tags and hides room marks.
    /// </summary>
    private void FinalizeExit()
    {
        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(false);
        }

        _isActive2D = false;
        _isTransitioning = false;

        _currentMark = null;
        _candidateA = null;
        _candidateB = null;

        ClearTagsUI();

        if (_selectedPlayersHereMark2D != null)
        {
            _selectedPlayersHereMark2D.SetActive(false);
        }

        if (_candidateAPlayersHereMark2D != null)
        {
            _candidateAPlayersHereMark2D.SetActive(false);
        }

        if (_candidateBPlayersHereMark2D != null)
        {
            _candidateBPlayersHereMark2D.SetActive(false);
        }

        SetExitButtonFolded(false);
    }

    /// <summary>
    /// Animated exit, ignored while any transition runs. The card is deselected and its 3D card
    /// restored at once. The background returns to black, then the graph reappears and the lines
    /// are hidden, then the overlay fades out while the outline fades back in. _isActive2D stays
    /// true until FinalizeExit runs.
    /// </summary>
    public void Exit2DMode()
    {
        if (_isTransitioning)
        {
            return;
        }

        _isTransitioning = true;

        _fadeSeq?.Kill();
        _switchSeq?.Kill();
        _bgSeq?.Kill();
        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        ForceMainBorderHiddenInstant();
        SetExitButtonVisible(false);

        _history.Clear();
        _suppressNextHistoryPush = false;

        if (_currentMark != null)
        {
            _currentMark.Data.ThumbnailLoaded -= OnThumbLoaded;
            _currentMark.Set3DCardVisible(true);
            _currentMark.Deselect();
        }

        if (_rightLineA != null)
        {
            _rightLineA.ClearNoTags();
        }

        if (_rightLineB != null)
        {
            _rightLineB.ClearNoTags();
        }

        PlayHideIfActive(_leftBackLine, 0.10f);
        PlayHideIfActive(_rightLineA, 0.10f);
        PlayHideIfActive(_rightLineB, 0.10f);

        float fadeDur = Mathf.Max(0.01f, _fadeDuration);

        _fadeSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_backgroundPanel != null ? _backgroundPanel.DOFade(1f, Mathf.Max(0.01f, _bgFadeBackToBlackDuration)) : null)
            .AppendCallback(() =>
            {
                if (_graphRoot != null)
                {
                    _graphRoot.gameObject.SetActive(true);
                }

                ApplyLineActiveStates(false);
            })
            .Append(_overlay != null ? _overlay.DOFade(0f, fadeDur) : null)
            .Join(_outlineCanvasGroup != null ? _outlineCanvasGroup.DOFade(1f, fadeDur) : null)
            .OnComplete(() =>
            {
                if (_overlay != null)
                {
                    _overlay.interactable = false;
                    _overlay.blocksRaycasts = false;
                    _overlay.gameObject.SetActive(false);
                }

                if (_navigator != null)
                {
                    _navigator.BeginExitToGraph(FinalizeExit);
                }
                else
                {
                    FinalizeExit();
                }
            })
            .SetLink(gameObject)
            .Play();
    }

    /// <summary>
    /// Undoes a pending entry without animation when the navigator or tab state invalidates it.
    /// Unlike ForceExitImmediate it does not deselect the mark and leaves the graph root as it is.
    /// </summary>
    private void CancelPendingEnter()
    {
        _fadeSeq?.Kill();
        _bgSeq?.Kill();
        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        ForceMainBorderHiddenInstant();

        SetExitButtonVisible(false);

        _history.Clear();
        _suppressNextHistoryPush = false;

        if (_rightLineA != null)
        {
            _rightLineA.ClearNoTags();
        }

        if (_rightLineB != null)
        {
            _rightLineB.ClearNoTags();
        }

        if (_outlineCanvasGroup != null)
        {
            _outlineCanvasGroup.alpha = 1f;
        }

        if (_backgroundPanel != null)
        {
            _backgroundPanel.color = Color.black;
        }

        ApplyLineActiveStates(false);

        if (_overlay != null)
        {
            _overlay.alpha = 0f;
            _overlay.interactable = false;
            _overlay.blocksRaycasts = false;
            _overlay.gameObject.SetActive(false);
        }

        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(false);
        }

        if (_currentMark != null)
        {
            _currentMark.Data.ThumbnailLoaded -= OnThumbLoaded;
            _currentMark.Set3DCardVisible(true);
        }

        _isActive2D = false;
        _isTransitioning = false;

        _currentMark = null;
        _candidateA = null;
        _candidateB = null;

        ClearTagsUI();
        SetExitButtonFolded(false);
    }

    /// <summary>
    /// Instant teardown from any state, used when the Projects tab is left. It deselects the
    /// current mark, restores its 3D card and all overlay state, and hides the graph root when
    /// asked.
    /// </summary>
    private void ForceExitImmediate(bool hideGraphRoot)
    {
        _fadeSeq?.Kill();
        _switchSeq?.Kill();
        _bgSeq?.Kill();
        _cardFloatSeq?.Kill();
        _cardFloatSeq = null;

        ForceMainBorderHiddenInstant();
        SetExitButtonVisible(false);

        _history.Clear();
        _suppressNextHistoryPush = false;

        if (_currentMark != null)
        {
            _currentMark.Data.ThumbnailLoaded -= OnThumbLoaded;
            _currentMark.Set3DCardVisible(true);
            _currentMark.Deselect();
        }

        if (_rightLineA != null)
        {
            _rightLineA.ClearNoTags();
        }

        if (_rightLineB != null)
        {
            _rightLineB.ClearNoTags();
        }

        ApplyLineActiveStates(false);

        if (_outlineCanvasGroup != null)
        {
            _outlineCanvasGroup.alpha = 1f;
        }

        if (_backgroundPanel != null)
        {
            _backgroundPanel.color = Color.black;
        }

        if (_overlay != null)
        {
            _overlay.alpha = 0f;
            _overlay.interactable = false;
            _overlay.blocksRaycasts = false;
            _overlay.gameObject.SetActive(false);
        }

        if (_navigator != null)
        {
            _navigator.SetInputSuppressed(false);
        }

        if (hideGraphRoot && _graphRoot != null)
        {
            _graphRoot.gameObject.SetActive(false);
        }

        _isActive2D = false;
        _isTransitioning = false;

        _currentMark = null;
        _candidateA = null;
        _candidateB = null;

        ClearTagsUI();
        SetExitButtonFolded(false);
    }

    /// <summary>
    /// Kills every tween this controller owns and removes its event and button subscriptions. The
    /// static selection event is removed separately in OnDisable.
    /// </summary>
    private void OnDestroy()
    {
        _fadeSeq?.Kill();
        _switchSeq?.Kill();
        _bgSeq?.Kill();
        _cardFloatSeq?.Kill();

        _mainHoverExitSeq?.Kill();
        _mainBorderShowHideSeq?.Kill();
        _mainBorderPulseSeq?.Kill();
        _exitBtnMoveTween?.Kill();

        if (_tabs != null)
        {
            _tabs.OnTabSelected -= OnTabSelected;
        }

        if (_userSettings != null)
        {
            _userSettings.SettingsLanguageButtonChanged -= OnLanguageChanged;
        }

        if (_roomsService != null)
        {
            _roomsService.RoomsUpdated -= OnRoomsUpdated;
        }

        if (_exit2DButton != null)
        {
            _exit2DButton.onClick.RemoveListener(Exit2DMode);
        }
    }
}
