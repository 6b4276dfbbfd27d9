/*
 * Builds a clickable grid of emote buttons from serialized emote data and shows or hides it
 * through a canvas group. Init must run first: it rebuilds the slots, wires the close button and
 * forces the hidden state. Clicking a slot sends that emote's player command through the command
 * sender and closes the grid; opening is refused while the game menu is open, and both opening and
 * closing notify the game menu afterwards.
 */
using System;
using System.Collections.Generic;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.RelaySupport;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class EmoteGridMenu : MonoBehaviour
{
    [Header("Setup")]
    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private RectTransform _gridParent;

    [SerializeField]
    private EmoteUI _emotePrefab;

    [SerializeField]
    private Button _closeButton;

    [SerializeField]
    private PlayerMonoCommandSender _playerMonoCommandSender;

    [SerializeField]
    private GameMenu _gameMenu;

    [Header("Data")]
    [SerializeField]
    private List<EmoteInfo> _emotes = new();

    private readonly List<EmoteUI> _slots = new();

    private bool _isOpen;

    public bool IsOpen => _isOpen;

    public void Init()
    {
        BuildMenu();

        if (_closeButton != null)
        {
            // Clearing first keeps repeated Init calls from stacking duplicate close handlers.
            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(CloseMenu);
        }

        // CloseMenu would do nothing here because it returns when the menu is not marked open, so
        // the hidden state is applied directly.
        CloseMenuImmediate();
    }

    private void BuildMenu()
    {
        if (_gridParent == null || _emotePrefab == null)
            return;

        // Removes slots from any earlier build; iterating backwards keeps child indices valid
        // while children are queued for destruction.
        for (int i = _gridParent.childCount - 1; i >= 0; i--)
            Destroy(_gridParent.GetChild(i).gameObject);

        _slots.Clear();

        for (int i = 0; i < _emotes.Count; i++)
        {
            var data = _emotes[i];
            var emote = Instantiate(_emotePrefab, _gridParent);

            emote.Setup(data.Icon, data.NameLS);
            emote.SetHighlighted(false);

            // Copies the command at build time so the button keeps sending it even if the shared
            // list entry is edited later.
            var cmd = data.Command;
            emote.SetClickCallback(() =>
            {
                if (_playerMonoCommandSender != null)
                    _playerMonoCommandSender.SendCommand(cmd);

                CloseMenu();
            });

            _slots.Add(emote);
        }

        // Forces the layout now so slot positions are set in this frame rather than after the next
        // layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_gridParent);
    }

    public void OpenMenu()
    {
        if (_isOpen)
            return;

        if (_gameMenu != null && _gameMenu.isOpened)
            return;

        _isOpen = true;

        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        if (_gameMenu != null)
            _gameMenu.EvaluateUiOverlayStateAfterPanels();
    }

    public void CloseMenu()
    {
        if (!_isOpen)
            return;

        _isOpen = false;

        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }

        if (_gameMenu != null)
            _gameMenu.EvaluateUiOverlayStateAfterPanels();
    }

    private void CloseMenuImmediate()
    {
        _isOpen = false;

        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }
    }

    private void OnDestroy()
    {
        if (_closeButton != null)
            _closeButton.onClick.RemoveAllListeners();
    }

    [Serializable]
    public class EmoteInfo
    {
        public PlayerCommandEnum Command;
        public LocalizedString NameLS;
        public Sprite Icon;
    }
}
