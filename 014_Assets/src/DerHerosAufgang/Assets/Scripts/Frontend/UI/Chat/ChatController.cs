/*
 * Runs an in-game text chat panel with three display states: hidden, a short-lived preview that
 * shows recent lines after a message arrives, and an opened view with text input. Incoming
 * messages arrive through ChatEvents.MessageReceived. They are trimmed and length-capped, kept in
 * a bounded history, and drawn as pooled line views under the active layout's content root.
 * Changes to the display state (keys, buttons, overlay blocking, timer expiry, new messages)
 * update a few flags and then call RefreshVisualState, which derives what is shown and starts
 * DOTween fades. Outgoing text goes to PlayerMonoCommandSender, and entering or leaving the opened
 * view is reported to GameMenu through NotifyChatOverlayChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.RelaySupport;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace DORVILIN.Chat
{
    /// <summary>
    /// Lifecycle order matters: Awake picks the view and binds its buttons once, OnEnable
    /// subscribes to incoming messages, OnDisable unsubscribes, and OnDestroy kills tweens and
    /// removes the listeners added in Awake.
    /// </summary>
    public class ChatController : MonoBehaviour
    {
        [Header("Refs")]
        [SerializeField] private GameMenu _gameMenu;
        /// <summary>
        /// When left unassigned it is looked up with FindFirstObjectByType on the first send.
        /// </summary>
        [SerializeField] private PlayerMonoCommandSender _sender;

        [Header("Views")]
        [SerializeField] private ChatViewRefs _pcView;
        [SerializeField] private ChatViewRefs _mobileView;
        [SerializeField] private bool _forceMobileViewInEditor;

        [Header("States")]
        [SerializeField, Min(0.01f)] private float _appearedVisibleSeconds = 3f;
        [SerializeField, Min(0.01f)] private float _fadeDuration = 0.18f;

        [Header("Chat State Icon")]
        [SerializeField] private Sprite _shownNoMessagesIcon;
        [SerializeField] private Sprite _shownWithMessagesIcon;
        [SerializeField] private Sprite _hiddenNoMessagesIcon;
        [SerializeField] private Sprite _hiddenWithMessagesIcon;

        [Header("Limits")]
        [SerializeField] private int _historyLimit = 300;
        /// <summary>
        /// Longer messages and nicknames are cut to their first N characters, both when sending and
        /// when receiving.
        /// </summary>
        [SerializeField] private int _maxMessageChars = 240;
        [SerializeField] private int _maxNicknameChars = 24;

        [Header("Local Identity")]
        [SerializeField] private string _localNicknameOverride = "";

        [Header("Mobile Keyboard")]
        [SerializeField] private bool _enableMobileKeyboardLift = true;
        [SerializeField] private bool _simulateMobileKeyboardInEditor;
        [SerializeField, Min(0f)] private float _editorKeyboardHeight = 520f;
        /// <summary>
        /// Extra gap in canvas units added above the keyboard height when the mobile root is
        /// lifted.
        /// </summary>
        [SerializeField, Min(0f)] private float _mobileKeyboardPadding = 16f;
        [SerializeField, Min(0.01f)] private float _mobileKeyboardMoveDuration = 0.18f;

        /// <summary>
        /// The platform view in use; every view accessor property below reads through it.
        /// </summary>
        private ChatViewRefs _view;
        /// <summary>
        /// Set by the H toggle or the hide button; while true the panel content is hidden and only
        /// the state icon shows.
        /// </summary>
        private bool _userHidden;
        /// <summary>
        /// Set from outside through SetBlockedByOverlay; while true both the panel and the state
        /// icon are hidden.
        /// </summary>
        private bool _blockedByOverlay;
        /// <summary>
        /// Selects the with-messages icon; set by messages that arrive while the opened view is not
        /// showing, and cleared on opening and on closing to preview.
        /// </summary>
        private bool _hasUnreadMessages;

        /// <summary>
        /// Oldest message sits at index 0 and is dropped first once the limit is passed.
        /// </summary>
        private readonly List<ChatMessage> _history = new List<ChatMessage>(512);
        /// <summary>
        /// Recycled line views, kept inactive under this object and reused before a new prefab
        /// instance is made.
        /// </summary>
        private readonly Stack<ChatLineView> _linePool = new Stack<ChatLineView>(128);
        /// <summary>
        /// Line views currently under the content root, in message order, so the oldest can be
        /// recycled first.
        /// </summary>
        private readonly List<ChatLineView> _activeLines = new List<ChatLineView>(256);

        /// <summary>
        /// Each slot holds the running tween of one target so a new fade or move can kill the
        /// previous one first; Kill(false) does not run OnComplete, so a stale hide callback cannot
        /// deactivate a root that is being shown again.
        /// </summary>
        private Tween _chatFadeTween;
        private Tween _previewFadeTween;
        private Tween _openedFadeTween;
        private Tween _keyboardMoveTween;
        /// <summary>
        /// Cancels pending deferred scrolls when this object is destroyed.
        /// </summary>
        private CancellationToken _destroyToken;

        /// <summary>
        /// True while the user is at the bottom of the list; new messages then scroll down instead
        /// of showing the new-messages indicator.
        /// </summary>
        private bool _stickToBottom = true;
        /// <summary>
        /// Marks that the line views no longer match _history; RefreshVisualState rebuilds them
        /// whenever the state is not NotShown.
        /// </summary>
        private bool _listDirty = true;

        private Vector2 _keyboardMoveRootInitialAnchoredPosition;
        private bool _keyboardMoveRootInitialized;
        /// <summary>
        /// Last Y the keyboard root was sent to; it stays at MinValue until the resting position is
        /// cached.
        /// </summary>
        private float _lastKeyboardLiftY = float.MinValue;
        private ChatDisplayState _displayState = ChatDisplayState.Appeared;
        /// <summary>
        /// Unscaled time at which the preview ends; -1 means no timer is running.
        /// </summary>
        private float _appearedHideAt = -1f;

        /// <summary>
        /// True only while the opened view is actually on screen, not merely in the Opened state.
        /// </summary>
        public bool IsOpen => !_userHidden && !_blockedByOverlay && _displayState == ChatDisplayState.Opened;

        /// <summary>
        /// Returns false, so UseMobileView is false and every UseMobileView check takes its PC
        /// branch.
        /// </summary>
        private static bool IsMobileRuntime => false;

        private bool UseMobileView => IsMobileRuntime;

        /// <summary>
        /// Each accessor yields null when no view is selected, so callers only null-check the
        /// result.
        /// </summary>
        private GameObject AllChatRoot => _view != null ? _view.AllChatRoot : null;
        private CanvasGroup ChatCanvasGroup => _view != null ? _view.ChatCanvasGroup : null;
        private GameObject EmptyChatInfoRoot => _view != null ? _view.EmptyChatInfoRoot : null;
        private GameObject ChatStateIconRoot => _view != null ? _view.ChatStateIconRoot : null;
        private Image ChatStateIconImage => _view != null ? _view.ChatStateIconImage : null;
        private Button ChatStateIconButton => _view != null ? _view.ChatStateIconButton : null;
        private Button OpenButton => _view != null ? _view.OpenButton : null;
        private Button CloseButton => _view != null ? _view.CloseButton : null;
        private Button HideButton => _view != null ? _view.HideButton : null;
        /// <summary>
        /// Falls back to the hide button's target graphic or its Image when no image is assigned.
        /// </summary>
        private Image HideButtonImage => _view != null ? ResolveHideButtonImage(_view) : null;
        private Button SendButton => _view != null ? _view.SendButton : null;
        private TMP_InputField InputField => _view != null ? _view.InputField : null;
        private GameObject ScrollToNewMessagesRoot => _view != null ? _view.ScrollToNewMessagesRoot : null;
        private Button JumpToBottomButton => _view != null ? _view.JumpToBottomButton : null;
        private ChatLineView LinePrefab => _view != null ? _view.LinePrefab : null;
        private RectTransform MobileKeyboardMoveRoot => _view != null ? _view.MobileKeyboardMoveRoot : null;

        /// <summary>
        /// NotShown means the panel is hidden and the state icon is shown; Appeared is the timed
        /// preview; Opened is the full view with input.
        /// </summary>
        private enum ChatDisplayState
        {
            NotShown,
            Appeared,
            Opened
        }

        /// <summary>
        /// One layout variant: its root, its fade group, its scroll view and the parent for line
        /// views.
        /// </summary>
        [Serializable]
        private class ChatLayoutRefs
        {
            public GameObject Root;
            public CanvasGroup CanvasGroup;
            public ScrollRect ScrollRect;
            public RectTransform ContentRoot;
        }

        /// <summary>
        /// Inspector references for one platform's chat UI; PreviewLayout and OpenedLayout may
        /// point at the same objects.
        /// </summary>
        [Serializable]
        private class ChatViewRefs
        {
            public GameObject AllChatRoot;
            public CanvasGroup ChatCanvasGroup;
            public GameObject EmptyChatInfoRoot;
            public GameObject ChatStateIconRoot;
            public Image ChatStateIconImage;
            public Button ChatStateIconButton;
            public Button OpenButton;
            public Button CloseButton;
            public Button HideButton;
            public Image HideButtonImage;
            public Button SendButton;
            public TMP_InputField InputField;
            public GameObject ScrollToNewMessagesRoot;
            public Button JumpToBottomButton;
            public ChatLineView LinePrefab;
            public RectTransform MobileKeyboardMoveRoot;
            public ChatLayoutRefs PreviewLayout = new ChatLayoutRefs();
            public ChatLayoutRefs OpenedLayout = new ChatLayoutRefs();
        }

        private void Awake()
        {
            _destroyToken = this.GetCancellationTokenOnDestroy();

            // The view must be chosen before binding and before caching the keyboard root, because
            // both read through _view.
            SelectActiveView();
            BindActiveView();

            CacheKeyboardMoveRootInitialPosition();

            _userHidden = false;
            _blockedByOverlay = false;
            _hasUnreadMessages = false;
            // Starts as a preview with a running timer, so the panel shows briefly at startup and
            // then hides.
            _displayState = ChatDisplayState.Appeared;
            StartAppearedTimer();

            if (ChatCanvasGroup != null)
            {
                ChatCanvasGroup.alpha = 1f;
                ChatCanvasGroup.interactable = true;
                ChatCanvasGroup.blocksRaycasts = true;
            }

            // The preview layout takes clicks only on the mobile view; on PC it is display-only.
            var preview = GetPreviewLayout();
            if (preview != null && preview.CanvasGroup != null)
            {
                preview.CanvasGroup.alpha = 1f;
                preview.CanvasGroup.interactable = UseMobileView;
                preview.CanvasGroup.blocksRaycasts = UseMobileView;
            }

            // The opened layout starts fully transparent and non-interactive until Open fades it
            // in.
            var opened = GetOpenedLayout();
            if (opened != null && opened.CanvasGroup != null)
            {
                opened.CanvasGroup.alpha = 0f;
                opened.CanvasGroup.interactable = false;
                opened.CanvasGroup.blocksRaycasts = false;
            }

            SetNewMessagesIndicator(false);
            UpdateEmptyChatInfoVisibility();
            // immediate=true applies alphas and active states without tweens; since _listDirty
            // starts true, this first refresh also builds the list.
            RefreshVisualState(true);

            // Send stays disabled until OnInputValueChanged sees non-blank text.
            if (SendButton)
                SendButton.interactable = false;
        }

        private void OnEnable()
        {
            ChatEvents.MessageReceived += OnChatReceived;
            // Runs on every enable but returns at once after a nickname has been set.
            TryInitNickname();
            RefreshVisualState(true);
        }

        private void OnDisable()
        {
            // Pairs with the subscription in OnEnable, so re-enabling does not add a second
            // handler.
            ChatEvents.MessageReceived -= OnChatReceived;
        }

        private void Update()
        {
            HandleAppearedTimer();
            HandleMobileKeyboardLift();

            // H toggles hiding on PC, except while the opened input field has focus, so typing the
            // letter does not hide the chat.
            if (!UseMobileView && Input.GetKeyDown(KeyCode.H) && !IsTypingNow())
                ToggleUserHidden();

            if (UseMobileView)
                return;

            // Enter opens the chat and focuses the input, or sends when the chat is already open;
            // it is ignored when the game menu forbids chat or an overlay blocks it.
            if (!WasEnterPressedThisFrame())
                return;

            if (_gameMenu != null && !_gameMenu.CanOpenChatNow())
                return;

            if (_blockedByOverlay)
                return;

            if (_displayState == ChatDisplayState.Opened)
                TrySendMessage();
            else
                Open(true);
        }

        public void SetBlockedByOverlay(bool blocked)
        {
            // Calling with the current value still refreshes, so this also resyncs the visuals.
            if (_blockedByOverlay == blocked)
            {
                RefreshVisualState();
                return;
            }

            // Blocking while open drops straight to NotShown with the same cleanup as Close,
            // except clearing the UI selection. A preview in Appeared keeps its state and its
            // deadline; HandleAppearedTimer skips while blocked, so an expired preview hides on
            // the first Update after unblocking.
            if (blocked && _displayState == ChatDisplayState.Opened)
            {
                if (_gameMenu != null)
                    _gameMenu.NotifyChatOverlayChanged(false);

                if (InputField != null)
                    InputField.DeactivateInputField();

                ResetMobileKeyboardLift(false);
                _displayState = ChatDisplayState.NotShown;
                _appearedHideAt = -1f;
                _stickToBottom = true;
                SetNewMessagesIndicator(false);
                _listDirty = true;
            }

            _blockedByOverlay = blocked;
            RefreshVisualState();
        }

        /// <summary>
        /// Opens without focusing the input; the state icon and open buttons route here.
        /// </summary>
        public void OpenFromButton()
        {
            if (_gameMenu != null && !_gameMenu.CanOpenChatNow())
                return;

            if (_blockedByOverlay)
                return;

            Open(false);
        }

        public void OpenForTypingFromButton()
        {
            if (_gameMenu != null && !_gameMenu.CanOpenChatNow())
                return;

            if (_blockedByOverlay)
                return;

            Open(true);
        }

        /// <summary>
        /// Returns to a fresh timed preview instead of hiding: with the default 3 s it hides 3 s
        /// after this call. Does nothing while the user has hidden the chat.
        /// </summary>
        public void CloseToPreviewFromButton()
        {
            if (_userHidden)
                return;

            var wasOpen = _displayState == ChatDisplayState.Opened;

            _displayState = ChatDisplayState.Appeared;
            StartAppearedTimer();
            _stickToBottom = true;
            _hasUnreadMessages = false;
            _listDirty = true;

            if (wasOpen && _gameMenu != null)
                _gameMenu.NotifyChatOverlayChanged(false);

            if (InputField != null)
                InputField.DeactivateInputField();

            ClearSelectedUiIfNeeded(wasOpen);
            ResetMobileKeyboardLift(false);
            SetNewMessagesIndicator(false);
            RefreshVisualState();
            ScrollToBottomDeferred().Forget();
        }

        public void HideFromButton()
        {
            HideChat();
        }

        /// <summary>
        /// Activates the chosen platform view's roots and deactivates the other view's roots.
        /// </summary>
        private void SelectActiveView()
        {
            _view = UseMobileView ? _mobileView : _pcView;

            SetPlatformViewEnabled(_pcView, !UseMobileView);
            SetPlatformViewEnabled(_mobileView, UseMobileView);
        }

        private void SetPlatformViewEnabled(ChatViewRefs view, bool enabled)
        {
            if (view == null)
                return;

            if (view.AllChatRoot != null)
                view.AllChatRoot.SetActive(enabled);

            // The state icon may live outside AllChatRoot, so its root (or the image's own object)
            // is toggled separately, skipping it when it is AllChatRoot itself.
            var stateIconRoot = view.ChatStateIconRoot != null
                ? view.ChatStateIconRoot
                : view.ChatStateIconImage != null
                    ? view.ChatStateIconImage.gameObject
                    : null;

            if (stateIconRoot != null && stateIconRoot != view.AllChatRoot)
                stateIconRoot.SetActive(enabled);
        }

        /// <summary>
        /// Called once from Awake; OnDestroy removes the same handlers.
        /// </summary>
        private void BindActiveView()
        {
            if (ChatStateIconButton)
                ChatStateIconButton.onClick.AddListener(OpenFromButton);

            if (OpenButton)
                OpenButton.onClick.AddListener(OpenFromButton);

            if (CloseButton)
                CloseButton.onClick.AddListener(CloseToPreviewFromButton);

            if (HideButton)
                HideButton.onClick.AddListener(HideFromButton);

            if (SendButton)
                SendButton.onClick.AddListener(SendFromButton);

            if (JumpToBottomButton)
                JumpToBottomButton.onClick.AddListener(JumpToBottom);

            if (InputField)
                InputField.onValueChanged.AddListener(OnInputValueChanged);

            BindScrollRectListeners();
        }

        /// <summary>
        /// RemoveAllListeners clears earlier runtime listeners before one is added; when both
        /// layouts share a ScrollRect it is bound only once.
        /// </summary>
        private void BindScrollRectListeners()
        {
            var preview = GetPreviewLayout();
            var opened = GetOpenedLayout();

            if (preview != null && preview.ScrollRect != null)
            {
                preview.ScrollRect.onValueChanged.RemoveAllListeners();
                preview.ScrollRect.onValueChanged.AddListener(_ => OnScrollChanged());
            }

            if (opened != null && opened.ScrollRect != null)
            {
                if (opened.ScrollRect != preview?.ScrollRect)
                {
                    opened.ScrollRect.onValueChanged.RemoveAllListeners();
                    opened.ScrollRect.onValueChanged.AddListener(_ => OnScrollChanged());
                }
            }
        }

        /// <summary>
        /// Ends the preview once its deadline passes. Example: started at unscaled time 10 with 3 s
        /// visible, the state drops to NotShown on the first frame at or after 13. Unscaled time
        /// keeps it running while timeScale is 0.
        /// </summary>
        private void HandleAppearedTimer()
        {
            if (_blockedByOverlay)
                return;

            if (_userHidden)
                return;

            if (_displayState != ChatDisplayState.Appeared)
                return;

            if (_appearedHideAt < 0f)
                return;

            if (Time.unscaledTime < _appearedHideAt)
                return;

            _displayState = ChatDisplayState.NotShown;
            _appearedHideAt = -1f;
            _listDirty = true;
            RefreshVisualState();
        }

        private void ToggleUserHidden()
        {
            if (_userHidden)
            {
                // Unhiding returns to a timed preview, not to the opened view, even if the chat
                // was open before hiding.
                _userHidden = false;
                _displayState = ChatDisplayState.Appeared;
                StartAppearedTimer();
                _listDirty = true;
                RefreshVisualState();
                ScrollToBottomDeferred().Forget();
                return;
            }

            // The hiding branch performs the same steps as HideChat.
            var wasOpen = _displayState == ChatDisplayState.Opened;
            if (wasOpen && _gameMenu != null)
                _gameMenu.NotifyChatOverlayChanged(false);

            if (InputField != null)
                InputField.DeactivateInputField();

            ClearSelectedUiIfNeeded(wasOpen);
            ResetMobileKeyboardLift(false);

            _userHidden = true;
            _displayState = ChatDisplayState.NotShown;
            _appearedHideAt = -1f;
            _stickToBottom = true;
            _listDirty = true;
            SetNewMessagesIndicator(false);
            RefreshVisualState();
        }

        /// <summary>
        /// Hides by user choice: leaves the opened view, reports the closed overlay to GameMenu,
        /// drops input focus and keyboard lift, and leaves only the state icon.
        /// </summary>
        private void HideChat()
        {
            var wasOpen = _displayState == ChatDisplayState.Opened;
            if (wasOpen && _gameMenu != null)
                _gameMenu.NotifyChatOverlayChanged(false);

            if (InputField != null)
                InputField.DeactivateInputField();

            ClearSelectedUiIfNeeded(wasOpen);
            ResetMobileKeyboardLift(false);

            _userHidden = true;
            _displayState = ChatDisplayState.NotShown;
            _appearedHideAt = -1f;
            _stickToBottom = true;
            _listDirty = true;
            SetNewMessagesIndicator(false);
            RefreshVisualState();
        }

        /// <summary>
        /// Derives every visible part from _userHidden, _blockedByOverlay and _displayState.
        /// Example: in Appeared, neither hidden nor blocked, the preview shows, the opened layout
        /// and icon are hidden, and on PC the chat group is shown but not interactive.
        /// </summary>
        private void RefreshVisualState(bool immediate = false)
        {
            var displayedVisible = !_userHidden && !_blockedByOverlay;
            var stateIconVisible = !_blockedByOverlay && (_userHidden || _displayState == ChatDisplayState.NotShown);
            var previewVisible = displayedVisible && _displayState == ChatDisplayState.Appeared;
            var openedVisible = displayedVisible && _displayState == ChatDisplayState.Opened;
            var chatGroupVisible = displayedVisible && (_displayState == ChatDisplayState.Opened ||
                (UseMobileView && _displayState == ChatDisplayState.Appeared));

            // While a fade runs or any group is still visible, AllChatRoot stays active so
            // fade-outs can finish; immediate refreshes skip that.
            bool fading = !immediate && IsAnyFadeAlive();

            if (AllChatRoot != null)
                AllChatRoot.SetActive(displayedVisible || fading);

            var stateIconRoot = ChatStateIconRoot != null
                ? ChatStateIconRoot
                : ChatStateIconImage != null
                    ? ChatStateIconImage.gameObject
                    : null;

            SetRootVisible(stateIconRoot, stateIconVisible);

            var activeStateIconImage = ResolveStateIconImageForSpriteUpdates();
            if (activeStateIconImage != null)
                activeStateIconImage.sprite = GetCurrentStateIconSprite();

            // Lines are rebuilt only while something can show them; in NotShown they stay stale
            // until the next show.
            if (_displayState != ChatDisplayState.NotShown && _listDirty)
                RebuildList();

            UpdateLayoutVisibility(previewVisible, openedVisible, immediate);

            // The input field and send button exist only in the opened state.
            SetRootVisible(InputField != null ? InputField.gameObject : null, _displayState == ChatDisplayState.Opened);
            SetRootVisible(SendButton != null ? SendButton.gameObject : null, _displayState == ChatDisplayState.Opened);

            if (!displayedVisible)
            {
                FadeChat(false, false, immediate);
                UpdateEmptyChatInfoVisibility();
                return;
            }

            FadeChat(true, chatGroupVisible, immediate);
            UpdateEmptyChatInfoVisibility();
        }

        /// <summary>
        /// When both layouts resolve to one root, a single fade in the preview tween slot covers
        /// both states and is interactive when opened; otherwise each layout fades on its own.
        /// </summary>
        private void UpdateLayoutVisibility(bool previewVisible, bool openedVisible, bool immediate)
        {
            var previewLayout = GetPreviewLayout();
            var openedLayout = GetOpenedLayout();

            if (previewLayout != null && openedLayout != null && previewLayout.Root != null && previewLayout.Root == openedLayout.Root)
            {
                var anyVisible = previewVisible || openedVisible;
                var interactable = openedVisible || (UseMobileView && previewVisible);
                FadeLayout(previewLayout, anyVisible, interactable, true, immediate);
                return;
            }

            if (previewLayout != null)
                FadeLayout(previewLayout, previewVisible, UseMobileView && previewVisible, true, immediate);

            if (openedLayout != null)
                FadeLayout(openedLayout, openedVisible, openedVisible, false, immediate);
        }

        private Sprite GetCurrentStateIconSprite()
        {
            var displayIsHidden = _userHidden || _displayState == ChatDisplayState.NotShown;
            var hasMessages = _hasUnreadMessages;

            if (displayIsHidden)
            {
                if (hasMessages && _hiddenWithMessagesIcon != null)
                    return _hiddenWithMessagesIcon;

                return _hiddenNoMessagesIcon;
            }

            if (hasMessages && _shownWithMessagesIcon != null)
                return _shownWithMessagesIcon;

            return _shownNoMessagesIcon;
        }

        /// <summary>
        /// Fades the outer chat group. Without a group it can only deactivate the root, and only
        /// once no other fade or visible group remains.
        /// </summary>
        private void FadeChat(bool visible, bool interactive, bool immediate = false)
        {
            if (ChatCanvasGroup == null)
            {
                if (AllChatRoot != null && !visible && !IsAnyFadeAlive())
                    AllChatRoot.SetActive(false);

                return;
            }

            _chatFadeTween?.Kill(false);
            _chatFadeTween = null;

            float target = visible ? 1f : 0f;

            if (immediate)
            {
                ChatCanvasGroup.alpha = target;
                ChatCanvasGroup.interactable = interactive;
                ChatCanvasGroup.blocksRaycasts = interactive;

                if (!visible && AllChatRoot != null)
                    AllChatRoot.SetActive(false);

                return;
            }

            // The root must be active before fading in, or the fade would not be seen.
            if (visible && AllChatRoot != null && !AllChatRoot.activeSelf)
                AllChatRoot.SetActive(true);

            // Interactivity is set before fading in and removed before fading out, so clicks never
            // reach a panel that is on its way out.
            if (visible)
            {
                ChatCanvasGroup.interactable = interactive;
                ChatCanvasGroup.blocksRaycasts = interactive;

                // SetUpdate(true) runs the fade on unscaled time, so it also plays while timeScale
                // is 0.
                _chatFadeTween = ChatCanvasGroup
                    .DOFade(target, Mathf.Max(0.01f, _fadeDuration))
                    .SetUpdate(true)
                    .Play();
            }
            else
            {
                ChatCanvasGroup.interactable = false;
                ChatCanvasGroup.blocksRaycasts = false;

                _chatFadeTween = ChatCanvasGroup
                    .DOFade(target, Mathf.Max(0.01f, _fadeDuration))
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        // The state may change during the fade, so the root is deactivated only if
                        // the chat is still meant to be hidden and no other fade or visible group
                        // remains.
                        if (AllChatRoot != null && (_userHidden || _blockedByOverlay || _displayState == ChatDisplayState.NotShown))
                        {
                            if (!IsAnyFadeAlive())
                                AllChatRoot.SetActive(false);
                        }
                    })
                    .Play();
            }
        }

        /// <summary>
        /// Same pattern as FadeChat for one layout; isPreview picks which tween slot it owns.
        /// </summary>
        private void FadeLayout(ChatLayoutRefs layout, bool visible, bool interactive, bool isPreview, bool immediate)
        {
            if (layout == null || layout.Root == null)
                return;

            if (isPreview)
                _previewFadeTween?.Kill(false);
            else
                _openedFadeTween?.Kill(false);

            if (isPreview)
                _previewFadeTween = null;
            else
                _openedFadeTween = null;

            var cg = layout.CanvasGroup;

            // Without a CanvasGroup there is nothing to fade, so the root is switched at once.
            if (cg == null)
            {
                layout.Root.SetActive(visible);
                SetLayoutTween(isPreview, null);
                return;
            }

            float target = visible ? 1f : 0f;

            if (immediate)
            {
                layout.Root.SetActive(visible);
                cg.alpha = target;
                cg.interactable = interactive;
                cg.blocksRaycasts = interactive;
                SetLayoutTween(isPreview, null);
                return;
            }

            if (visible && !layout.Root.activeSelf)
                layout.Root.SetActive(true);

            Tween tween;

            if (visible)
            {
                cg.interactable = interactive;
                cg.blocksRaycasts = interactive;

                tween = cg
                    .DOFade(target, Mathf.Max(0.01f, _fadeDuration))
                    .SetUpdate(true)
                    .Play();
            }
            else
            {
                cg.interactable = false;
                cg.blocksRaycasts = false;

                tween = cg
                    .DOFade(target, Mathf.Max(0.01f, _fadeDuration))
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        if (layout.Root != null)
                            layout.Root.SetActive(false);
                    })
                    .Play();
            }

            SetLayoutTween(isPreview, tween);
        }

        private void SetLayoutTween(bool isPreview, Tween tween)
        {
            if (isPreview)
                _previewFadeTween = tween;
            else
                _openedFadeTween = tween;
        }

        /// <summary>
        /// True while any tween runs or any canvas group is above 0.001 alpha; callers use it to
        /// keep AllChatRoot active until everything is transparent.
        /// </summary>
        private bool IsAnyFadeAlive()
        {
            if (IsTweenAlive(_chatFadeTween)) return true;
            if (IsTweenAlive(_previewFadeTween)) return true;
            if (IsTweenAlive(_openedFadeTween)) return true;

            if (IsCanvasGroupVisible(ChatCanvasGroup)) return true;

            var previewLayout = GetPreviewLayout();
            if (previewLayout != null && IsCanvasGroupVisible(previewLayout.CanvasGroup)) return true;

            var openedLayout = GetOpenedLayout();
            if (openedLayout != null && IsCanvasGroupVisible(openedLayout.CanvasGroup)) return true;

            return false;
        }

        private bool IsTweenAlive(Tween tween)
        {
            return tween != null && tween.IsActive();
        }

        private bool IsCanvasGroupVisible(CanvasGroup cg)
        {
            return cg != null && cg.alpha > 0.001f;
        }

        /// <summary>
        /// Example: at unscaled time 10 with the default 3 s, _appearedHideAt becomes 13.
        /// </summary>
        private void StartAppearedTimer()
        {
            _appearedHideAt = Time.unscaledTime + Mathf.Max(0.01f, _appearedVisibleSeconds);
        }

        /// <summary>
        /// The empty-chat hint shows only when there is no history and the state is Appeared or
        /// Opened.
        /// </summary>
        private void UpdateEmptyChatInfoVisibility()
        {
            if (EmptyChatInfoRoot != null)
                EmptyChatInfoRoot.SetActive(_history.Count == 0 && _displayState != ChatDisplayState.NotShown);
        }

        /// <summary>
        /// A set nickname wins; otherwise the saved nickname is read from UserSettings through
        /// ServiceLocator. Any exception is swallowed, leaving the nickname blank so sending uses
        /// "Player".
        /// </summary>
        private void TryInitNickname()
        {
            if (!string.IsNullOrWhiteSpace(_localNicknameOverride))
                return;

            try
            {
                var us = ServiceLocator.Resolve<UserSettings>();
                var prefs = us != null ? us.GetNicknamePrefs() : "";
                if (!string.IsNullOrWhiteSpace(prefs))
                    _localNicknameOverride = prefs;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null becomes empty, which makes sending fall back to "Player".
        /// </summary>
        public void SetLocalNickname(string nickname)
        {
            _localNicknameOverride = nickname ?? "";
        }

        /// <summary>
        /// Does not check CanOpenChatNow or the overlay; the public callers do. It clears hiding
        /// and unread state, marks the list for rebuild, and reports the opened overlay to GameMenu
        /// before refreshing.
        /// </summary>
        private void Open(bool focusInput)
        {
            _userHidden = false;
            _hasUnreadMessages = false;
            _displayState = ChatDisplayState.Opened;
            _appearedHideAt = -1f;
            _stickToBottom = true;
            _listDirty = true;
            SetNewMessagesIndicator(false);

            if (_gameMenu != null)
                _gameMenu.NotifyChatOverlayChanged(true);

            RefreshVisualState();
            ScrollToBottomDeferred().Forget();

            // Focusing starts typing; otherwise any keyboard lift is reset.
            if (focusInput)
                FocusInputField();
            else
                ResetMobileKeyboardLift(false);
        }

        /// <summary>
        /// Goes straight to NotShown without a preview, unlike CloseToPreviewFromButton; GameMenu
        /// is notified only if the chat was open.
        /// </summary>
        public void Close()
        {
            var wasOpen = _displayState == ChatDisplayState.Opened;

            _displayState = ChatDisplayState.NotShown;
            _appearedHideAt = -1f;
            _stickToBottom = true;
            _listDirty = true;

            if (wasOpen && _gameMenu != null)
                _gameMenu.NotifyChatOverlayChanged(false);

            if (InputField)
                InputField.DeactivateInputField();

            ClearSelectedUiIfNeeded(wasOpen);
            ResetMobileKeyboardLift(false);
            SetNewMessagesIndicator(false);
            RefreshVisualState();
        }

        public void CloseFromExternal()
        {
            if (!IsOpen)
                return;

            Close();
        }

        public void CloseChatButton()
        {
            CloseToPreviewFromButton();
        }

        /// <summary>
        /// Select and then ActivateInputField, so the field both becomes selected and starts taking
        /// typed text.
        /// </summary>
        private void FocusInputField()
        {
            if (InputField == null)
                return;

            InputField.Select();
            InputField.ActivateInputField();
        }

        private void SendFromButton()
        {
            TrySendMessage();
        }

        private void OnInputValueChanged(string _)
        {
            if (SendButton == null || InputField == null)
                return;

            SendButton.interactable = !string.IsNullOrWhiteSpace(InputField.text);
        }

        /// <summary>
        /// Sends only from the opened view. Example: 300 typed characters with the default limit of
        /// 240 are cut to the first 240 after trimming. If no sender can be found it returns before
        /// clearing, so the text stays in the field.
        /// </summary>
        private void TrySendMessage()
        {
            if (_displayState != ChatDisplayState.Opened)
                return;

            if (InputField == null)
                return;

            var txt = (InputField.text ?? "").Trim();
            if (txt.Length == 0)
                return;

            if (txt.Length > _maxMessageChars)
                txt = txt.Substring(0, _maxMessageChars);

            var nick = GetCurrentPlayerNickname();

            if (_sender == null)
                _sender = FindFirstObjectByType<PlayerMonoCommandSender>();

            if (_sender == null)
                return;

            _sender.SendChat(nick, txt);

            // After sending, the field is cleared and refocused so the next line can be typed at
            // once.
            InputField.text = "";
            InputField.ActivateInputField();
            if (SendButton)
                SendButton.interactable = false;
        }

        /// <summary>
        /// Example: a 30-character override with the default limit of 24 returns its first 24
        /// characters.
        /// </summary>
        private string GetCurrentPlayerNickname()
        {
            var nick = (_localNicknameOverride ?? "").Trim();

            if (nick.Length == 0)
                nick = "Player";

            if (nick.Length > _maxNicknameChars)
                nick = nick.Substring(0, _maxNicknameChars);

            return nick;
        }

        /// <summary>
        /// Normalises and stores every incoming message, even when nothing can show it.
        /// </summary>
        private void OnChatReceived(int senderNetworkId, string nickname, string message)
        {
            if (nickname == null) nickname = "";
            if (message == null) message = "";

            nickname = nickname.Trim();
            message = message.Trim();

            if (nickname.Length > _maxNicknameChars)
                nickname = nickname.Substring(0, _maxNicknameChars);

            if (message.Length > _maxMessageChars)
                message = message.Substring(0, _maxMessageChars);

            var msg = new ChatMessage(senderNetworkId, nickname, message, Time.realtimeSinceStartupAsDouble);

            _history.Add(msg);

            // Example: with limit 300, the 301st message removes the oldest, keeping 300.
            if (_history.Count > Mathf.Max(1, _historyLimit))
                _history.RemoveAt(0);

            UpdateEmptyChatInfoVisibility();

            var visibleNow = !_userHidden && !_blockedByOverlay &&
                             (_displayState == ChatDisplayState.Appeared || _displayState == ChatDisplayState.Opened);

            if (visibleNow)
            {
                AddLineToUI(msg);

                // In the opened view the message is not counted as unread. If the user was at the
                // bottom the list scrolls down, otherwise the new-messages indicator appears;
                // either way the method returns early.
                if (_displayState == ChatDisplayState.Opened)
                {
                    if (_stickToBottom)
                    {
                        SetNewMessagesIndicator(false);
                        ScrollToBottomDeferred().Forget();
                    }
                    else
                    {
                        SetNewMessagesIndicator(true);
                    }

                    return;
                }

                ScrollToBottomDeferred().Forget();
            }
            else
            {
                // Nothing shows the list now, so it is rebuilt when it next becomes visible.
                _listDirty = true;
            }

            _hasUnreadMessages = true;

            // While the user has hidden the chat, only the icon updates to show unread messages;
            // the state does not change.
            if (_userHidden)
            {
                RefreshVisualState();
                return;
            }

            // Every other non-opened case restarts the preview, so each message extends it by the
            // full visible time; while blocked, the state changes but nothing shows until the
            // overlay clears.
            if (_displayState != ChatDisplayState.Opened)
            {
                _displayState = ChatDisplayState.Appeared;
                StartAppearedTimer();
                _listDirty = true;
                RefreshVisualState();
                ScrollToBottomDeferred().Forget();
            }
        }

        /// <summary>
        /// Recycles every line and re-adds all stored messages in order; AddLineToUI also trims the
        /// live lines to the history limit.
        /// </summary>
        private void RebuildList()
        {
            RecycleAllLines();

            for (int i = 0; i < _history.Count; i++)
            {
                AddLineToUI(_history[i]);
            }

            _listDirty = false;
        }

        /// <summary>
        /// Falls back to the opened layout when the preview layout has no references at all, and
        /// GetOpenedLayout does the reverse, so one configured layout serves both states.
        /// </summary>
        private ChatLayoutRefs GetPreviewLayout()
        {
            if (_view == null)
                return null;

            if (HasUsableLayout(_view.PreviewLayout))
                return _view.PreviewLayout;

            if (HasUsableLayout(_view.OpenedLayout))
                return _view.OpenedLayout;

            return _view.PreviewLayout;
        }

        private ChatLayoutRefs GetOpenedLayout()
        {
            if (_view == null)
                return null;

            if (HasUsableLayout(_view.OpenedLayout))
                return _view.OpenedLayout;

            if (HasUsableLayout(_view.PreviewLayout))
                return _view.PreviewLayout;

            return _view.OpenedLayout;
        }

        /// <summary>
        /// A layout counts as usable if any one of its four references is set.
        /// </summary>
        private bool HasUsableLayout(ChatLayoutRefs layout)
        {
            if (layout == null)
                return false;

            return layout.Root != null ||
                   layout.ContentRoot != null ||
                   layout.ScrollRect != null ||
                   layout.CanvasGroup != null;
        }

        private ChatLayoutRefs GetActiveLayout()
        {
            return _displayState == ChatDisplayState.Opened
                ? GetOpenedLayout()
                : GetPreviewLayout();
        }

        private ScrollRect GetActiveScrollRect()
        {
            var layout = GetActiveLayout();
            return layout?.ScrollRect;
        }

        /// <summary>
        /// On first use, caches ScrollRect.content into ContentRoot.
        /// </summary>
        private RectTransform GetContentRoot()
        {
            var layout = GetActiveLayout();
            if (layout == null)
                return null;

            if (layout.ContentRoot != null)
                return layout.ContentRoot;

            if (layout.ScrollRect != null && layout.ScrollRect.content != null)
            {
                layout.ContentRoot = layout.ScrollRect.content;
                return layout.ContentRoot;
            }

            return null;
        }

        /// <summary>
        /// Adds one message line under the active layout's content. With no content or prefab it
        /// only marks the list dirty, so a later rebuild tries again.
        /// </summary>
        private void AddLineToUI(ChatMessage msg)
        {
            var content = GetContentRoot();
            if (content == null || LinePrefab == null)
            {
                _listDirty = true;
                return;
            }

            var line = GetLine();
            // SetParent with worldPositionStays false keeps the prefab's local position, rotation
            // and scale under the new parent.
            line.transform.SetParent(content, false);
            line.gameObject.SetActive(true);

            line.Set(msg.Nickname, msg.Message);
            _activeLines.Add(line);

            // Live lines follow the same cap as history, recycling the oldest line.
            if (_activeLines.Count > Mathf.Max(1, _historyLimit))
            {
                var first = _activeLines[0];
                _activeLines.RemoveAt(0);
                RecycleLine(first);
            }

            // The new line's layout is rebuilt now so its size is known; the content is only
            // marked for the next layout pass.
            if (line.transform is RectTransform rt)
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

            LayoutRebuilder.MarkLayoutForRebuild(content);

            // A line whose nickname equals the local nickname also scrolls to the bottom, even
            // when the user had scrolled up.
            if (msg.Nickname == GetCurrentPlayerNickname())
                ScrollToBottomDeferred();

            _listDirty = false;
        }

        private ChatLineView GetLine()
        {
            if (_linePool.Count > 0)
                return _linePool.Pop();

            return Instantiate(LinePrefab);
        }

        /// <summary>
        /// Pooled lines go inactive under this object, outside the content root's layout.
        /// </summary>
        private void RecycleLine(ChatLineView line)
        {
            if (line == null)
                return;

            line.gameObject.SetActive(false);
            line.transform.SetParent(transform, false);
            _linePool.Push(line);
        }

        private void RecycleAllLines()
        {
            for (int i = 0; i < _activeLines.Count; i++)
            {
                RecycleLine(_activeLines[i]);
            }

            _activeLines.Clear();
        }

        /// <summary>
        /// Waits until the LastTimeUpdate stage of the player loop so layout changes made this
        /// frame are in place; the destroy token cancels the wait if this object is destroyed.
        /// </summary>
        private async UniTaskVoid ScrollToBottomDeferred()
        {
            await UniTask.Yield(PlayerLoopTiming.LastTimeUpdate, _destroyToken);
            ScrollToBottomImmediate();
        }

        /// <summary>
        /// Rebuilds the content layout and updates canvases so the content height is current, then
        /// sets position 0, which is the bottom of a vertical ScrollRect.
        /// </summary>
        private void ScrollToBottomImmediate()
        {
            var scrollRect = GetActiveScrollRect();
            if (scrollRect == null)
                return;

            var content = GetContentRoot();
            if (content != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 0f;
        }

        private void JumpToBottom()
        {
            _stickToBottom = true;
            SetNewMessagesIndicator(false);
            ScrollToBottomImmediate();
        }

        private void SetNewMessagesIndicator(bool on)
        {
            if (ScrollToNewMessagesRoot)
                ScrollToNewMessagesRoot.SetActive(on);
        }

        /// <summary>
        /// Each scroll recomputes whether new messages should follow the bottom.
        /// </summary>
        private void OnScrollChanged()
        {
            _stickToBottom = IsUserAtBottom();

            if (_stickToBottom)
                SetNewMessagesIndicator(false);
        }

        /// <summary>
        /// Counts as at the bottom when there is no scroll view, when the content fits the viewport
        /// (for example 500 high in a 600 viewport, with 1 unit of slack), or when the normalized
        /// position is within 0.001 of the bottom.
        /// </summary>
        private bool IsUserAtBottom()
        {
            var scrollRect = GetActiveScrollRect();
            if (scrollRect == null || scrollRect.content == null || scrollRect.viewport == null)
                return true;

            if (scrollRect.content.rect.height <= scrollRect.viewport.rect.height + 1f)
                return true;

            return scrollRect.verticalNormalizedPosition <= 0.001f;
        }

        /// <summary>
        /// Prefers the Input System keyboard and falls back to the legacy Input API when no
        /// keyboard device is current.
        /// </summary>
        private bool WasEnterPressedThisFrame()
        {
            var kb = Keyboard.current;
            if (kb != null)
                return kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame;

            return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        }

        private bool IsTypingNow()
        {
            if (_displayState != ChatDisplayState.Opened)
                return false;

            if (InputField == null)
                return false;

            if (!InputField.gameObject.activeInHierarchy)
                return false;

            return InputField.isFocused;
        }

        /// <summary>
        /// Deactivating this object or one of its ancestors would also deactivate this controller,
        /// stopping Update and unsubscribing in OnDisable. Such a root is kept active and hidden
        /// through its CanvasGroup instead; without a CanvasGroup it is left active.
        /// </summary>
        private void SetRootVisible(GameObject root, bool visible)
        {
            if (root == null)
                return;

            bool targetIsThis = root == gameObject || transform.IsChildOf(root.transform);

            if (!visible && targetIsThis)
            {
                if (!root.activeSelf)
                    root.SetActive(true);

                var cg = root.GetComponent<CanvasGroup>();
                if (cg != null)
                {
                    cg.alpha = 0f;
                    cg.interactable = false;
                    cg.blocksRaycasts = false;
                }
                return;
            }

            root.SetActive(visible);
        }

        /// <summary>
        /// Picks the image that shows the state sprite, skipping the hide button's image: first the
        /// configured icon image, then the open button's image, then the first Image under the icon
        /// root, inactive ones included.
        /// </summary>
        private Image ResolveStateIconImageForSpriteUpdates()
        {
            var configured = ChatStateIconImage;
            var hideImage = HideButtonImage;

            if (configured != null && configured != hideImage)
                return configured;

            var open = OpenButton != null
                ? (OpenButton.targetGraphic as Image ?? OpenButton.GetComponent<Image>())
                : null;

            if (open != null && open != hideImage)
                return open;

            if (ChatStateIconRoot == null)
                return null;

            var images = ChatStateIconRoot.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i] != null && images[i] != hideImage)
                    return images[i];
            }

            return null;
        }

        private Image ResolveHideButtonImage(ChatViewRefs view)
        {
            if (view == null)
                return null;

            if (view.HideButtonImage != null)
                return view.HideButtonImage;

            if (view.HideButton != null)
                return view.HideButton.targetGraphic as Image ?? view.HideButton.GetComponent<Image>();

            return null;
        }

        /// <summary>
        /// Clears the EventSystem selection only when the opened view was showing, so the input
        /// field or a chat button does not stay selected.
        /// </summary>
        private void ClearSelectedUiIfNeeded(bool wasOpen)
        {
            if (!wasOpen)
                return;

            var eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Stores the resting position that every lift is measured from.
        /// </summary>
        private void CacheKeyboardMoveRootInitialPosition()
        {
            if (MobileKeyboardMoveRoot == null)
                return;

            _keyboardMoveRootInitialAnchoredPosition = MobileKeyboardMoveRoot.anchoredPosition;
            _keyboardMoveRootInitialized = true;
            _lastKeyboardLiftY = _keyboardMoveRootInitialAnchoredPosition.y;
        }

        /// <summary>
        /// Does anything only on the mobile view. It lifts the root by the keyboard height while
        /// the opened input is in use and returns it to rest otherwise.
        /// </summary>
        private void HandleMobileKeyboardLift()
        {
            if (!UseMobileView)
                return;

            if (!_enableMobileKeyboardLift)
            {
                ResetMobileKeyboardLift(false);
                return;
            }

            if (MobileKeyboardMoveRoot == null)
                return;

            if (!_keyboardMoveRootInitialized)
                CacheKeyboardMoveRootInitialPosition();

            if (_displayState != ChatDisplayState.Opened ||
                InputField == null ||
                !InputField.gameObject.activeInHierarchy)
            {
                ResetMobileKeyboardLift(false);
                return;
            }

            var keyboardHeightPixels = GetKeyboardHeightPixels();
            // GetKeyboardHeightPixels already returns 0 unless the touch keyboard is visible, so a
            // positive height means the keyboard is up.
            var keyboardOpen = keyboardHeightPixels > 0f && (InputField.isFocused || IsTouchKeyboardVisible());
            var targetY = _keyboardMoveRootInitialAnchoredPosition.y;

            // Example: an 800 px keyboard on a canvas with scale factor 2 gives 400 units, plus
            // the 16 padding, so the root rises 416 above rest.
            if (keyboardOpen)
                targetY += PixelsToCanvasUnits(keyboardHeightPixels) + _mobileKeyboardPadding;

            // Targets within 0.5 units of the last one are skipped, so a running tween is not
            // restarted every frame.
            if (Mathf.Abs(_lastKeyboardLiftY - targetY) <= 0.5f)
                return;

            _lastKeyboardLiftY = targetY;
            MoveKeyboardRootToY(targetY, false);
        }

        private float GetKeyboardHeightPixels()
        {
            if (!IsTouchKeyboardVisible())
                return 0f;

            var area = TouchScreenKeyboard.area;
            if (area.height > 0f)
                return area.height;

            return 0f;
        }

        private bool IsTouchKeyboardVisible()
        {
            return TouchScreenKeyboard.visible;
        }

        /// <summary>
        /// Divides by the parent canvas scale factor; with no canvas or a near-zero factor, pixels
        /// are used unchanged.
        /// </summary>
        private float PixelsToCanvasUnits(float pixels)
        {
            var rect = MobileKeyboardMoveRoot;
            if (rect == null)
                return pixels;

            var canvas = rect.GetComponentInParent<Canvas>();
            if (canvas == null || canvas.scaleFactor <= 0.0001f)
                return pixels;

            return pixels / canvas.scaleFactor;
        }

        /// <summary>
        /// X always stays at the resting X; only Y moves.
        /// </summary>
        private void MoveKeyboardRootToY(float targetY, bool immediate)
        {
            var rect = MobileKeyboardMoveRoot;
            if (rect == null)
                return;

            _keyboardMoveTween?.Kill(false);
            _keyboardMoveTween = null;

            var target = new Vector2(_keyboardMoveRootInitialAnchoredPosition.x, targetY);

            if (immediate)
            {
                rect.anchoredPosition = target;
                return;
            }

            _keyboardMoveTween = rect
                .DOAnchorPos(target, Mathf.Max(0.01f, _mobileKeyboardMoveDuration))
                .SetUpdate(true)
                .Play();
        }

        private void ResetMobileKeyboardLift(bool immediate)
        {
            if (MobileKeyboardMoveRoot == null)
                return;

            if (!_keyboardMoveRootInitialized)
                CacheKeyboardMoveRootInitialPosition();

            _lastKeyboardLiftY = _keyboardMoveRootInitialAnchoredPosition.y;
            MoveKeyboardRootToY(_keyboardMoveRootInitialAnchoredPosition.y, immediate);
        }

        /// <summary>
        /// Kills tweens without completing them, so no OnComplete callback runs during teardown,
        /// then removes the listeners added in BindActiveView.
        /// </summary>
        private void OnDestroy()
        {
            _chatFadeTween?.Kill(false);
            _chatFadeTween = null;

            _previewFadeTween?.Kill(false);
            _previewFadeTween = null;

            _openedFadeTween?.Kill(false);
            _openedFadeTween = null;

            _keyboardMoveTween?.Kill(false);
            _keyboardMoveTween = null;

            if (ChatStateIconButton)
                ChatStateIconButton.onClick.RemoveListener(OpenFromButton);

            if (OpenButton)
                OpenButton.onClick.RemoveListener(OpenFromButton);

            if (CloseButton)
                CloseButton.onClick.RemoveListener(CloseToPreviewFromButton);

            if (HideButton)
                HideButton.onClick.RemoveListener(HideFromButton);

            if (SendButton)
                SendButton.onClick.RemoveListener(SendFromButton);

            if (JumpToBottomButton)
                JumpToBottomButton.onClick.RemoveListener(JumpToBottom);

            if (InputField)
                InputField.onValueChanged.RemoveListener(OnInputValueChanged);

            var preview = GetPreviewLayout();
            var opened = GetOpenedLayout();

            // Mirrors BindScrollRectListeners: a ScrollRect shared by both layouts is cleared only
            // once.
            if (preview != null && preview.ScrollRect != null)
                preview.ScrollRect.onValueChanged.RemoveAllListeners();

            if (opened != null && opened.ScrollRect != null)
            {
                if (opened.ScrollRect != preview?.ScrollRect)
                    opened.ScrollRect.onValueChanged.RemoveAllListeners();
            }
        }
    }
}
