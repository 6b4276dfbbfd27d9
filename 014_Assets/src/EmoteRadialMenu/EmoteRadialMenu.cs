/*
 * Lays out emote buttons on a circle around a center point, with a cancel slot at index 0, and on
 * desktop picks an emote by the cursor's direction from that center. Init builds the slots and
 * forces the hidden state; OpenMenu and CloseMenu toggle a canvas group and notify the game menu.
 * While open on desktop, Update maps the cursor angle to a slot, highlights it and mirrors its
 * icon and localized name in the center, then a left-button release sends the hovered emote's
 * command or cancels, and a right click closes.
 */
using System;
using System.Collections.Generic;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.RelaySupport;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class EmoteRadialMenu : MonoBehaviour
{
    [Header("Setup")]
    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private RectTransform _center;

    [SerializeField]
    private EmoteUI _emotePrefab;

    [Header("Layout")]
    [SerializeField]
    private float _radius = 150;

    [SerializeField]
    private PlayerMonoCommandSender _playerMonoCommandSender;

    [SerializeField]
    private GameMenu _gameMenu;

    [Header("Center Display (PC only)")]
    [SerializeField]
    private Image _centerIcon;

    [SerializeField]
    private TMP_Text _centerText;

    [SerializeField]
    private Sprite _cancelSprite;

    [SerializeField]
    private LocalizedString _cancelLabelLS;

    [Header("Data")]
    [SerializeField]
    private List<EmoteInfo> _emotes = new();

    private bool _isOpen;
    private readonly List<EmoteUI> _slots = new();
    /// <summary>
    /// Chooses between slot buttons sending commands themselves and the cursor-direction path;
    /// Awake sets it to false.
    /// </summary>
    private bool _isMobile;

    /// <summary>
    /// -1 means nothing is hovered; opening resets it so the first Update afterwards repaints the
    /// highlight and center display.
    /// </summary>
    private int _hoveredIndex = -1;
    private int _cancelIndex = 0;

    private LocalizedString _centerBoundLabel;

    public bool IsOpen => _isOpen;

    private void Awake()
    {
        _isMobile = false;
    }

    public void Init()
    {
        BuildMenu();
        CloseMenuImmediate();
    }

    private void BuildMenu()
    {
        foreach (Transform child in _center)
            Destroy(child.gameObject);

        _slots.Clear();

        // One slot more than the emote list for the cancel entry at index 0, so list item i sits
        // at slot i + 1.
        int emoteCount = _emotes.Count + 1;
        float angleStep = 360f / emoteCount;
        float startAngle = 180f;

        for (int i = 0; i < emoteCount; i++)
        {
            // Angles run clockwise from straight up because x uses sine and y uses cosine;
            // starting at 180 puts the cancel slot straight down. Example with three emotes: four
            // slots 90 degrees apart at bottom, left, top and right, so with radius 150 slot 1
            // sits at (-150, 0).
            float angle = startAngle + (i * angleStep);
            float radians = angle * Mathf.Deg2Rad;

            Vector2 pos = new Vector2(Mathf.Sin(radians), Mathf.Cos(radians)) * _radius;

            var emote = Instantiate(_emotePrefab, _center);
            emote.GetComponent<RectTransform>().anchoredPosition = pos;

            if (i == _cancelIndex)
            {
                emote.Setup(_cancelSprite, _cancelLabelLS);
                emote.SetHighlighted(false);

                emote.SetClickCallback(() => { CloseMenu(); });
            }
            else
            {
                int emoteIndex = i - 1;
                var data = _emotes[emoteIndex];
                emote.Setup(data.Icon, data.NameLS);
                emote.SetHighlighted(false);

                if (_isMobile)
                {
                    PlayerCommandEnum cmd = data.Command;
                    emote.SetClickCallback(() =>
                    {
                        _playerMonoCommandSender.SendCommand(cmd);
                        CloseMenu();
                    });
                }
                else
                {
                    // On desktop the button does nothing; selection happens on mouse release in
                    // HandleInputPC.
                    emote.SetClickCallback(
                        () => { });
                }
            }

            _slots.Add(emote);
        }
    }

    public void OpenMenu()
    {
        if (_isOpen)
            return;

        if (_gameMenu != null && _gameMenu.isOpened)
            return;

        _isOpen = true;
        _canvasGroup.alpha = 1f;
        _canvasGroup.interactable = true;
        _canvasGroup.blocksRaycasts = true;

        if (!_isMobile && _centerIcon != null)
            _centerIcon.enabled = true;

        if (!_isMobile)
        {
            BindCenteredElementLabel(null);
            _hoveredIndex = -1;
        }

        if (_gameMenu != null)
            _gameMenu.EvaluateUiOverlayStateAfterPanels();
    }

    public void CloseMenu()
    {
        if (!_isOpen)
            return;

        _isOpen = false;
        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;

        if (!_isMobile)
        {
            if (_centerIcon != null)
                _centerIcon.enabled = false;

            BindCenteredElementLabel(null);
            _hoveredIndex = -1;
        }

        if (_gameMenu != null)
            _gameMenu.EvaluateUiOverlayStateAfterPanels();
    }

    private void CloseMenuImmediate()
    {
        // Unlike CloseMenu this ignores the open flag and skips the game menu notification, which
        // Init needs because the flag starts false.
        _isOpen = false;
        _canvasGroup.alpha = 0f;
        _canvasGroup.interactable = false;
        _canvasGroup.blocksRaycasts = false;

        if (!_isMobile && _centerIcon != null)
            _centerIcon.enabled = false;

        if (!_isMobile)
            BindCenteredElementLabel(null);
    }

    private void Update()
    {
        if (!_isOpen)
            return;

        if (_isMobile)
        {
            return;
        }

        UpdateHoverPC();
        HandleInputPC();
    }

    private void UpdateHoverPC()
    {
        if (_slots.Count == 0)
            return;

        Vector2 mousePos = Input.mousePosition;
        // With a null camera the world position is used as the screen point, which fits a
        // screen-space overlay canvas.
        Vector2 centerPos = RectTransformUtility.WorldToScreenPoint(null, _center.position);
        Vector2 direction = mousePos - centerPos;

        // A cursor almost exactly on the center has no usable direction, so the previous hover
        // stays.
        if (direction.sqrMagnitude < 0.1f)
            return;

        // Atan2(x, y) gives the same clockwise-from-up angle used for layout; it is then shifted
        // into the range 0 to 360.
        float mouseAngle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
        if (mouseAngle < 0)
            mouseAngle += 360f;

        float angleStep = 360f / _slots.Count;
        // Subtracting 180 aligns slot 0, adding half a step centers each slot's sector on the
        // slot, and the final modulo guards against rounding up to the slot count. Example with
        // four slots and the cursor to the left: angle 270, (270 - 180 + 45 + 360) % 360 = 135,
        // and 135 / 90 floors to 1, the left slot.
        int index = Mathf.FloorToInt(((mouseAngle - 180f + angleStep * 0.5f + 360f) % 360f) / angleStep) %
                    _slots.Count;

        if (index != _hoveredIndex)
        {
            _hoveredIndex = index;
            HighlightPC(index);

            UpdateCenteredEmotePC(index);
        }
    }

    private void HighlightPC(int index)
    {
        for (int i = 0; i < _slots.Count; i++)
            _slots[i].SetHighlighted(i == index);
    }

    private void UpdateCenteredEmotePC(int index)
    {
        if (_centerIcon == null || _centerText == null)
            return;

        // The center shows cancel both for the cancel slot and for any index that maps to no
        // emote.
        if (index == _cancelIndex)
        {
            _centerIcon.sprite = _cancelSprite;
            BindCenteredElementLabel(_cancelLabelLS);
            return;
        }

        int emoteIndex = index - 1;

        if (emoteIndex >= 0 && emoteIndex < _emotes.Count)
        {
            var data = _emotes[emoteIndex];
            _centerIcon.sprite = data.Icon;
            BindCenteredElementLabel(data.NameLS);
        }
        else
        {
            _centerIcon.sprite = _cancelSprite;
            BindCenteredElementLabel(_cancelLabelLS);
        }
    }

    private void HandleInputPC()
    {
        if (Input.GetMouseButtonUp(0))
        {
            var isCancel = _hoveredIndex == _cancelIndex || _hoveredIndex < 0;
            if (isCancel)
            {
                CloseMenu();
            }
            else
            {
                int emoteIndex = _hoveredIndex - 1;

                if (emoteIndex >= 0 && emoteIndex < _emotes.Count)
                    _playerMonoCommandSender.SendCommand(_emotes[emoteIndex].Command);

                CloseMenu();
            }
        }

        if (Input.GetMouseButtonDown(1))
        {
            CloseMenu();
        }
    }

    private void BindCenteredElementLabel(LocalizedString ls)
    {
        // Detaches from the previous string first so an old label cannot overwrite the center text
        // after a new one is bound.
        if (_centerBoundLabel != null)
            _centerBoundLabel.StringChanged -= OnCenterLabelChanged;

        _centerBoundLabel = ls;

        if (_centerText == null)
            return;

        if (_centerBoundLabel == null || _centerBoundLabel.IsEmpty)
        {
            _centerText.text = "";
            return;
        }

        // RefreshString pushes the current localized value through the handler right away instead
        // of waiting for a locale change.
        _centerBoundLabel.StringChanged += OnCenterLabelChanged;
        _centerBoundLabel.RefreshString();
    }

    private void OnCenterLabelChanged(string value)
    {
        if (_centerText == null)
            return;

        _centerText.text = value ?? "";
    }

    private void OnDestroy()
    {
        if (_centerBoundLabel != null)
            _centerBoundLabel.StringChanged -= OnCenterLabelChanged;
    }

    [Serializable]
    public class EmoteInfo
    {
        public PlayerCommandEnum Command;
        public LocalizedString NameLS;
        public Sprite Icon;
    }
}
