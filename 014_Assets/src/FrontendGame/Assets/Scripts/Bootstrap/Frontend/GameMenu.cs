/*
 * Drives the in-game HUD and pause menu, and keeps one shared record of whether any UI overlay is
 * open. Init resolves services, binds the localized like and view counters, shows the current
 * project card and registers FrontendHUDSystem in the client world. After short delays it closes
 * the pause panel, enables Update and hides the loading screen once the game world is ready.
 * Update reads Escape and Tab and polls relay player names every two seconds. Pause, emote and
 * chat changes go through EvaluateUiOverlayStateAfterPanels, which sets IsUiOverlayOpen and the
 * cursor lock, while player input is granted or revoked by creating or destroying an
 * EnablePlayerInput entity.
 */
using UnityEngine;
using Unity.Entities;
using UnityEngine.UI;
using System;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using Unity.NetCode;
using DORVILIN.Chat;
using DORVILIN.Components;
using DORVILIN.RelaySupport;
using DORVILIN.Helpers;

namespace DORVILIN.Bootstrap.Frontend
{
    public class GameMenu : MonoBehaviour
    {
        [SerializeField]
        EventSystem m_EventSystem;

        [Header("Chat")]
        [SerializeField] ChatController _chatController;

        [Header("Pause")]
        [SerializeField] GameObject _pauseMenuGO;
        [SerializeField] Image _backgroundFadePanel;

        [Header("Player UI")]
        [SerializeField] TextMeshProUGUI _playersListText;
        [SerializeField] TextMeshProUGUI _playersCountText;
        [SerializeField] Text m_ConnectionLabel;

        [SerializeField] Button _settingsButton;
        [SerializeField] Button _toHubButton;
        [SerializeField] Button _resumeButton;

        [SerializeField] PlayerNameList _playerNameList;

        [Header("Emotes")]
        [SerializeField] EmoteRadialMenu _emoteMenu;
        [SerializeField] EmoteGridMenu _emoteGridMenu;

        [Header("Mobile Controls")]
        [SerializeField] GameObject _mobileControlsRoot;
        [SerializeField] Button _mobilePauseButton;
        [SerializeField] Button _mobileEmoteButton;

        [Header("PC Controls")]
        [SerializeField] GameObject _pcControlsRoot;

        [Header("Joystick")]
        [SerializeField] JoystickActivator _joystickActivator;

        [SerializeField] LocalizedString _disconnectMainDescriptionLS;
        [SerializeField] LocalizedString _disconnectAdditionalDescriptionLS;
        [SerializeField] LocalizedString _disconnectOkButtonLS;

        [SerializeField] LocalizedString _transferCardSelectMainDescriptionLS;
        [SerializeField] LocalizedString _transferCardSelectAdditionalDescriptionLS;
        [SerializeField] LocalizedString _transferCardSelectYesButtonLS;
        [SerializeField] LocalizedString _transferCardSelectNoButtonLS;

        [SerializeField] GameObject _projectPanelParentGO;
        [SerializeField] TextMeshProUGUI _authorNameText;
        [SerializeField] TextMeshProUGUI _projectNameText;

        [Header("Localized counters")]
        [SerializeField] TextMeshProUGUI _likesText;
        [SerializeField] TextMeshProUGUI _viewsText;
        [SerializeField] LocalizedString _likesFormatLS;
        [SerializeField] LocalizedString _viewsFormatLS;

        [SerializeField] Button _toProjectPageButton;

        [SerializeField] VerticalLayoutGroup _selectedProjectMainGroup;
        RectTransform _selectedProjectMainGroupRectTransform;
        [SerializeField] VerticalLayoutGroup _selectedProjectSubGroup;
        RectTransform _selectedProjectSubGroupRectTransform;

        LoadingCanvas _loadingCanvas;
        SettingsCanvas _settingsCanvas;
        UserSettings _userSettings;
        AppState _appState;
        PanelService _panelService;
        CustomCursorHandler _cursorHandler;

        string[] _playerNames;
        bool _isInited;
        /// <summary>
        /// Both add Time.deltaTime in Update. _updateTime resets after each two-second player poll,
        /// while _sessionTime keeps growing for the 15-second disconnect check.
        /// </summary>
        float _updateTime, _sessionTime;
        /// <summary>
        /// Starts true so polling runs. It becomes false once an empty player list is seen, which
        /// stops further polling and keeps the disconnect panel from opening a second time.
        /// </summary>
        bool _isHostConnected = true;

        ProjectDescription _selectedProject;

        /// <summary>
        /// Static so other code can read it without a reference; only SetUiOverlayState writes it.
        /// </summary>
        public static bool IsUiOverlayOpen { get; private set; }

        public bool showConnectionDebugInfo;
        /// <summary>
        /// Static; Init sets it from a Camera on this same GameObject, so it is null if none is
        /// attached.
        /// </summary>
        public static Camera cameraInstance;

        /// <summary>
        /// FrontendHUDSystem writes this each update while connection debug info is shown.
        /// </summary>
        public string ConnectionStatus
        {
            get
            {
                return m_ConnectionLabel.text;
            }
            set
            {
                m_ConnectionLabel.text = value;
            }
        }

        private static bool IsMobileBuild
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the grid menu when IsMobileBuild is true and the radial menu otherwise; an
        /// unassigned menu counts as closed.
        /// </summary>
        private bool IsEmotesOpen()
        {
            if (IsMobileBuild)
            {
                return _emoteGridMenu != null && _emoteGridMenu.IsOpen;
            }

            return _emoteMenu != null && _emoteMenu.IsOpen;
        }

        /// <summary>
        /// Chat is blocked while the pause menu or the emote menu is open; open panels and chat's
        /// own state are not part of this check.
        /// </summary>
        private void RefreshChatBlockingState()
        {
            if (_chatController == null)
            {
                return;
            }

            bool pauseOpen = _pauseMenuGO != null && _pauseMenuGO.activeSelf;
            _chatController.SetBlockedByOverlay(pauseOpen || IsEmotesOpen());
        }

        private void CloseEmotes()
        {
            if (IsMobileBuild)
            {
                if (_emoteGridMenu != null && _emoteGridMenu.IsOpen)
                {
                    _emoteGridMenu.CloseMenu();
                }
            }
            else
            {
                if (_emoteMenu != null && _emoteMenu.IsOpen)
                {
                    _emoteMenu.CloseMenu();
                }
            }
            RefreshChatBlockingState();
        }

        /// <summary>
        /// Opens or closes whichever emote menu matches the build, then refreshes chat blocking.
        /// Callers still run EvaluateUiOverlayStateAfterPanels to update the cursor and the overlay
        /// flag.
        /// </summary>
        private void ToggleEmotes()
        {
            if (IsMobileBuild)
            {
                if (_emoteGridMenu == null)
                {
                    return;
                }

                if (_emoteGridMenu.IsOpen)
                {
                    _emoteGridMenu.CloseMenu();
                }
                else
                {
                    _emoteGridMenu.OpenMenu();
                }
            }
            else
            {
                if (_emoteMenu == null)
                {
                    return;
                }

                if (_emoteMenu.IsOpen)
                {
                    _emoteMenu.CloseMenu();
                }
                else
                {
                    _emoteMenu.OpenMenu();
                }
            }
            RefreshChatBlockingState();
        }

        /// <summary>
        /// Needs AppState, UserSettings, LoadingCanvas, SettingsCanvas, PanelService and
        /// CustomCursorHandler registered in ServiceLocator, since each is resolved below. It is
        /// async void, so the caller does not wait for the delayed steps.
        /// </summary>
        public async void Init()
        {
            // The static flag outlives this instance and would otherwise keep Update idle, so it
            // is reset here.
            isReturningToHub = false;
            cameraInstance = GetComponent<Camera>();
            _appState = ServiceLocator.Resolve<AppState>();
            _userSettings = ServiceLocator.Resolve<UserSettings>();
            _loadingCanvas = ServiceLocator.Resolve<LoadingCanvas>();
            _settingsCanvas = ServiceLocator.Resolve<SettingsCanvas>();
            _panelService = ServiceLocator.Resolve<PanelService>();
            _cursorHandler = ServiceLocator.Resolve<CustomCursorHandler>();
            // Cached for the forced layout rebuilds in SelectProject.
            _selectedProjectMainGroupRectTransform = _selectedProjectMainGroup.gameObject.GetComponent<RectTransform>();
            _selectedProjectSubGroupRectTransform = _selectedProjectSubGroup.gameObject.GetComponent<RectTransform>();
            // Subscribes before SelectProject so that the first RefreshLikesViews result reaches
            // the StringChanged handlers.
            BindCounterLocalization();

            if (ClientServerBootstrap.ClientWorld != null)
            {
                // FrontendHUDSystem is marked DisableAutoCreation, so it is created and added to
                // the update list here. UIBehaviour must be set first, because OnStartRunning
                // reads showConnectionDebugInfo from it.
                var frontendHudSystem = ClientServerBootstrap.ClientWorld.GetOrCreateSystemManaged<FrontendHUDSystem>();
                frontendHudSystem.UIBehaviour = this;
                ClientServerBootstrap.ClientWorld.GetExistingSystemManaged<SimulationSystemGroup>().AddSystemToUpdateList(frontendHudSystem);
            }

            // The bundled EventSystem is switched on only when the scene has none, so two never
            // run at once.
            if (FindFirstObjectByType<EventSystem>() == null)
            {
                m_EventSystem.gameObject.SetActive(true);
            }

            // Initializes the emote menu that matches the build type and closes the other one.
            if (IsMobileBuild)
            {
                if (_emoteGridMenu != null)
                {
                    _emoteGridMenu.Init();
                }

                if (_emoteMenu != null)
                {
                    _emoteMenu.CloseMenu();
                }
            }
            else
            {
                if (_emoteMenu != null)
                {
                    _emoteMenu.Init();
                }

                if (_emoteGridMenu != null)
                {
                    _emoteGridMenu.CloseMenu();
                }
            }

            // With a null project, the counters are cleared and the project card is left as it is.
            SelectProject(_appState.СurrentProjectDescription);

            _resumeButton.onClick.AddListener(CloseSidePanel);
            _settingsButton.onClick.AddListener(OpenSettings);
            _toHubButton.onClick.AddListener(ReturnToFrontend);

            // Starts with PC controls shown and mobile controls hidden until a pause state is
            // applied.
            if (_mobileControlsRoot)
            {
                _mobileControlsRoot.SetActive(false);
            }

            if (_pcControlsRoot)
            {
                _pcControlsRoot.SetActive(true);
            }

            RefreshChatBlockingState();
            // This token is cancelled when the GameObject is destroyed, which ends the wait chain
            // below.
            var ct = this.GetCancellationTokenOnDestroy();
            try
            {
                // Startup is staged: after 150 ms the pause panel closes and input is enabled.
                // After 100 ms more Update starts acting, and 75 ms after the world is ready the
                // loading screen goes away.
                await UniTask.Delay(150, false, PlayerLoopTiming.Update, ct);
                CloseSidePanel();
                await UniTask.Delay(100, false, PlayerLoopTiming.Update, ct);
                _isInited = true;

                await GameWorldReady.WaitAsync(ct);
                await UniTask.Delay(75, false, PlayerLoopTiming.Update, ct);

                _loadingCanvas.StopLoadingScreen();
            }
            catch (OperationCanceledException)
            {
                // Игра закрылась до завершения инициализации (например, выход с миссии) — норма.
            }
        }

        /// <summary>
        /// Subscribes the counter texts to their LocalizedStrings, with a placeholder argument of 0
        /// so each format has a value before a project is known. Empty or unassigned formats are
        /// skipped, and ApplyFormat then writes plain numbers instead.
        /// </summary>
        private void BindCounterLocalization()
        {
            if (_likesFormatLS != null && !_likesFormatLS.IsEmpty)
            {
                _likesFormatLS.Arguments = new object[] { 0 };
                _likesFormatLS.StringChanged += OnLikesStringChanged;
            }

            if (_viewsFormatLS != null && !_viewsFormatLS.IsEmpty)
            {
                _viewsFormatLS.Arguments = new object[] { 0 };
                _viewsFormatLS.StringChanged += OnViewsStringChanged;
            }
        }

        private void UnbindCounterLocalization()
        {
            if (_likesFormatLS != null)
            {
                _likesFormatLS.StringChanged -= OnLikesStringChanged;
            }

            if (_viewsFormatLS != null)
            {
                _viewsFormatLS.StringChanged -= OnViewsStringChanged;
            }
        }

        /// <summary>
        /// Receives the formatted string raised after RefreshString in ApplyFormat or on a locale
        /// change. It blanks the text while no project is selected.
        /// </summary>
        private void OnLikesStringChanged(string value)
        {
            if (_likesText == null)
            {
                return;
            }

            if (_selectedProject == null)
            {
                _likesText.text = "";
                return;
            }

            _likesText.text = value ?? "";
        }

        private void OnViewsStringChanged(string value)
        {
            if (_viewsText == null)
            {
                return;
            }

            if (_selectedProject == null)
            {
                _viewsText.text = "";
                return;
            }

            _viewsText.text = value ?? "";
        }

        /// <summary>
        /// Clears both counters when no project is selected; otherwise passes LikeCount and
        /// ViewsCount through their formats.
        /// </summary>
        private void RefreshLikesViews()
        {
            if (_selectedProject == null)
            {
                if (_likesText != null)
                {
                    _likesText.text = "";
                }

                if (_viewsText != null)
                {
                    _viewsText.text = "";
                }

                return;
            }

            ApplyFormat(_likesFormatLS, _likesText, _selectedProject.LikeCount);
            ApplyFormat(_viewsFormatLS, _viewsText, _selectedProject.ViewsCount);
        }

        /// <summary>
        /// Writes the text directly only when there is no usable format: for example, value 42 with
        /// an empty format shows "42". With a format, the StringChanged handler sets the text after
        /// RefreshString.
        /// </summary>
        private void ApplyFormat(LocalizedString formatLS, TextMeshProUGUI target, int value)
        {
            if (target == null)
            {
                return;
            }

            if (formatLS == null || formatLS.IsEmpty)
            {
                target.text = value.ToString();
                return;
            }

            // Arguments are replaced before RefreshString, so the string is formatted with the new
            // value and not the previous one.
            formatLS.Arguments = new object[] { value };
            formatLS.RefreshString();
        }

        /// <summary>
        /// async void, so button and panel callbacks can invoke it without awaiting.
        /// </summary>
        public async void ReturnToFrontend()
        {
            await GameHubReturner.ReturnToHubFromGame();
        }

        public void OpenSettings()
        {
            _settingsCanvas.OpenSettings(false);
        }


        /// <summary>
        /// The count label is English when the user setting says so and Russian otherwise; for
        /// example, three names give "3 player(s)".
        /// </summary>
        public void UpdateText(string[] playerNames)
        {
            _playerNameList.UpdateUserNames(playerNames);
            _playersCountText.text = _userSettings.IsEnglish() ? $"{playerNames.Length} player(s)" : $"{playerNames.Length} игрок(ов)";
        }

        /// <summary>
        /// Moves the Changed subscription from the old project to the new one, so only updates to
        /// the selected project refresh the counters.
        /// </summary>
        private void SelectProject(ProjectDescription projectInfo)
        {
            if (_selectedProject != null)
            {
                _selectedProject.Changed -= OnSelectedProjectChanged;
            }

            _selectedProject = projectInfo;
            if (_selectedProject != null)
            {
                _selectedProject.Changed += OnSelectedProjectChanged;
            }

            // Runs before the null check so that a null project still clears the counters.
            RefreshLikesViews();

            if (projectInfo == null)
            {
                return;
            }

            _authorNameText.text = projectInfo.GetAllAuthorsDisplayName(_userSettings.IsEnglish());
            _projectNameText.text = _userSettings.IsEnglish() ? projectInfo.ProjectTitleEn : projectInfo.ProjectTitleRu;

            // The lambda captures projectInfo, so the button opens that project's portfolio link.
            _toProjectPageButton.onClick.AddListener(()=>
            {
                Application.OpenURL(projectInfo.PortfolioLink);
            });
            _projectPanelParentGO.SetActive(true);

            // Marks both layout groups, then forces an immediate rebuild, sub group first, so the
            // panel is sized for the new author and title text in this frame.
            LayoutRebuilder.MarkLayoutForRebuild(_selectedProjectSubGroupRectTransform);
            LayoutRebuilder.MarkLayoutForRebuild(_selectedProjectMainGroupRectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedProjectSubGroupRectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedProjectMainGroupRectTransform);
        }

        /// <summary>
        /// Ignores events from any project other than the one currently selected.
        /// </summary>
        private void OnSelectedProjectChanged(ProjectDescription project)
        {
            if (project == null || _selectedProject == null || project != _selectedProject)
            {
                return;
            }

            RefreshLikesViews();
        }

        /// <summary>
        /// Frees the cursor and opens an info panel whose OK button runs ReturnToFrontend.
        /// </summary>
        private void ShowDisconnectionUI()
        {
            SetUiOverlayState(true);
            var disconnectionRequest = new PanelRequest
            {
                PrimaryMessageLS = _disconnectMainDescriptionLS,
                AdditionalMessageLS = _disconnectAdditionalDescriptionLS,
                IconType = PanelIconType.Info,
                OkCallback = ReturnToFrontend,
                OkLocalizationLS = _disconnectOkButtonLS,
                OverrideOkCallback = true,
            };
            _panelService.OpenPanel(disconnectionRequest);
        }

        /// <summary>
        /// Asks whether to return to the hub. No runs ClosePopUp, which recomputes the overlay
        /// state from whatever is still open.
        /// </summary>
        public void TransferToProjectPopUp()
        {
            SetUiOverlayState(true);
            var transferToProject = new PanelRequest()
            {
                PrimaryMessageLS = _transferCardSelectMainDescriptionLS,
                AdditionalMessageLS = _transferCardSelectAdditionalDescriptionLS,
                IconType = PanelIconType.Question,
                YesCallback = ReturnToFrontend,
                YesLocalizationLS = _transferCardSelectYesButtonLS,
                NoCallback = ClosePopUp,
                NoLocalizationLS = _transferCardSelectNoButtonLS,
            };
            _panelService.OpenPanel(transferToProject);
        }

        public void ClosePopUp()
        {
            EvaluateUiOverlayStateAfterPanels();
        }

        /// <summary>
        /// The only writer of IsUiOverlayOpen. An open overlay unlocks the cursor and a closed one
        /// locks it, and the same flag goes to the cursor handler.
        /// </summary>
        private void SetUiOverlayState(bool anyUiOpen)
        {
            IsUiOverlayOpen = anyUiOpen;
            Cursor.lockState = anyUiOpen ? CursorLockMode.None : CursorLockMode.Locked;
            _cursorHandler.ToggleCursor(anyUiOpen);
        }

        /// <summary>
        /// Derives the overlay state from the pause menu, the panel service, the emote menu and
        /// chat. While any of them is open the cursor stays unlocked, so closing one overlay while
        /// another is up does not lock it.
        /// </summary>
        public void EvaluateUiOverlayStateAfterPanels()
        {
            bool pauseOpen = _pauseMenuGO.activeSelf;
            bool panelOpen = _panelService.IsOpen;
            bool emotesOpen = IsEmotesOpen();
            bool chatOpen = _chatController != null && _chatController.IsOpen;
            bool anyUiOpen = pauseOpen || panelOpen || emotesOpen || chatOpen;
            SetUiOverlayState(anyUiOpen);
            RefreshChatBlockingState();
        }

        /// <summary>
        /// The order of steps matters. Open chat swallows every key except Escape, which closes it.
        /// Then the pending scene-transfer popup is shown once, player names are polled, and only
        /// then are Tab and Escape handled.
        /// </summary>
        private void Update()
        {
            if (!_isInited)
                return;

            if (isReturningToHub)
                return;

            bool pausePressed = Input.GetKeyDown(KeyCode.Escape);
            bool emotePressed = Input.GetKeyDown(KeyCode.Tab);
            bool chatOpen = _chatController != null && _chatController.IsOpen;

            // While chat is focused: only ESC closes chat; ignore all other gameplay toggles.
            if (chatOpen)
            {
                if (pausePressed)
                {
                    _chatController.CloseFromExternal();
                    EvaluateUiOverlayStateAfterPanels();
                }
                return;
            }

            // The flag is set before the popup opens, so the popup appears only once.
            if (!_appState.isSceneTransferProcessed)
            {
                _appState.isSceneTransferProcessed = true;
                TransferToProjectPopUp();
            }

            _sessionTime += Time.deltaTime;
            _updateTime += Time.deltaTime;
            // Polls every two seconds while the host is counted as connected. For example, at 15.2
            // s of session time a poll that returns no names marks the host disconnected and opens
            // the disconnect panel, and polling stops from then on.
            if (_updateTime >= 2f && _isHostConnected)
            {
                _playerNames = RelayHelper.GetPlayerNames();
                _updateTime = 0;
                if (_sessionTime >= 15f && _playerNames.Length == 0)
                {
                    _isHostConnected = false;
                    ShowDisconnectionUI();
                }

                UpdateText(_playerNames);
            }

            if (emotePressed)
            {
                ToggleEmotes();
                EvaluateUiOverlayStateAfterPanels();
            }

            // Escape first closes an open emote menu and returns without touching pause; only a
            // later Escape toggles the pause panel.
            if (pausePressed)
            {
                if (IsEmotesOpen())
                {
                    CloseEmotes();
                    EvaluateUiOverlayStateAfterPanels();
                    return;
                }

                if (isOpened) CloseSidePanel();
                else ShowSidePanel();
            }
        }

        /// <summary>
        /// Pause hides both control roots; otherwise only the root for the current build type is
        /// shown.
        /// </summary>
        private void ApplyControlRootsForPauseState(bool pauseOpen)
        {
            if (pauseOpen)
            {
                if (_mobileControlsRoot)
                {
                    _mobileControlsRoot.SetActive(false);
                }

                if (_pcControlsRoot)
                {
                    _pcControlsRoot.SetActive(false);
                }

                return;
            }

            if (IsMobileBuild)
            {
                if (_mobileControlsRoot)
                {
                    _mobileControlsRoot.SetActive(true);
                }

                if (_pcControlsRoot)
                {
                    _pcControlsRoot.SetActive(false);
                }
                return;
            }

            if (_mobileControlsRoot)
            {
                _mobileControlsRoot.SetActive(false);
            }

            if (_pcControlsRoot)
            {
                _pcControlsRoot.SetActive(true);
            }
        }

        /// <summary>
        /// Closes chat and emotes first, then destroys the EnablePlayerInput entity so player input
        /// stops while paused.
        /// </summary>
        private void ShowSidePanel()
        {
            if (_chatController != null && _chatController.IsOpen)
            {
                _chatController.CloseFromExternal();
            }

            isOpened = true;
            CloseEmotes();
            _pauseMenuGO.SetActive(true);
            _backgroundFadePanel.gameObject.SetActive(true);

            ApplyControlRootsForPauseState(true);

            SetUiOverlayState(true);
            RefreshChatBlockingState();
            MonoEcsBridge.DestroyComponentInClientWorld<EnablePlayerInput>(_entityEnablePlayer);
        }

        /// <summary>
        /// Recomputes the overlay state rather than forcing it closed, since a panel may still be
        /// open. It then creates a new EnablePlayerInput entity and stores it for the next
        /// ShowSidePanel.
        /// </summary>
        private void CloseSidePanel()
        {
            isOpened = false;
            _pauseMenuGO.SetActive(false);
            _backgroundFadePanel.gameObject.SetActive(false);

            ApplyControlRootsForPauseState(false);

            EvaluateUiOverlayStateAfterPanels();
            _entityEnablePlayer = MonoEcsBridge.ThrowComponentIntoClientWorld(new EnablePlayerInput());
        }

        /// <summary>
        /// Chat may open only when the pause menu, every panel and the emote menu are closed.
        /// </summary>
        public bool CanOpenChatNow()
        {
            bool pauseOpen = _pauseMenuGO.activeSelf;
            bool panelOpen = _panelService.IsOpen;
            bool emotesOpen = IsEmotesOpen();

            return !pauseOpen && !panelOpen && !emotesOpen;
        }

        /// <summary>
        /// Opening chat revokes input and clears the stored entity. Closing restores input only
        /// when no pause menu, panel or emote menu is open and no hub return is in progress.
        /// </summary>
        public void NotifyChatOverlayChanged(bool open)
        {
            if (open)
            {
                SetUiOverlayState(true);
                MonoEcsBridge.DestroyComponentInClientWorld<EnablePlayerInput>(_entityEnablePlayer);
                _entityEnablePlayer = Entity.Null;
                return;
            }

            EvaluateUiOverlayStateAfterPanels();

            bool gameplayBlockedByPause = _pauseMenuGO.activeSelf;
            if (!gameplayBlockedByPause && !isReturningToHub && !_panelService.IsOpen && !IsEmotesOpen())
            {
                _entityEnablePlayer = MonoEcsBridge.ThrowComponentIntoClientWorld(new EnablePlayerInput());
            }
        }

        private void TogglePauseByButton()
        {
            if (_chatController != null && _chatController.IsOpen)
            {
                _chatController.CloseFromExternal();
            }

            if (isOpened) CloseSidePanel();
            else ShowSidePanel();
        }

        /// <summary>
        /// Closes pause and chat before toggling emotes, so neither stays open alongside the emote
        /// menu.
        /// </summary>
        private void ToggleEmotesByButton()
        {
            if (isOpened)
            {
                CloseSidePanel();
            }

            if (_chatController != null && _chatController.IsOpen)
            {
                _chatController.CloseFromExternal();
            }

            ToggleEmotes();
            EvaluateUiOverlayStateAfterPanels();
        }

        /// <summary>
        /// Removes the localization and project subscriptions and clears the button listeners.
        /// </summary>
        private void OnDestroy()
        {
            UnbindCounterLocalization();
            if (_selectedProject != null)
            {
                _selectedProject.Changed -= OnSelectedProjectChanged;
            }

            _resumeButton.onClick.RemoveAllListeners();
            _settingsButton.onClick.RemoveAllListeners();
            _toHubButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Starts true; the delayed CloseSidePanel call in Init sets it to false.
        /// </summary>
        public bool isOpened = true;
        /// <summary>
        /// Static; while it is true, Update does nothing. Init resets it.
        /// </summary>
        public static bool isReturningToHub;

        /// <summary>
        /// Entity carrying EnablePlayerInput while gameplay input is allowed; it is Entity.Null
        /// after chat opens.
        /// </summary>
        Entity _entityEnablePlayer;
    }

    [DisableAutoCreation]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
    [UpdateInGroup(typeof(LateSimulationSystemGroup))]
    public partial class FrontendHUDSystem : SystemBase
    {
        /// <summary>
        /// GameMenu.Init sets this before the system is added to the update list.
        /// </summary>
        public GameMenu UIBehaviour;
        /// <summary>
        /// Copied once in OnStartRunning, so later changes to showConnectionDebugInfo have no
        /// effect here.
        /// </summary>
        bool showDebugInfo;
        string m_PingText;

        [UnityEngine.Scripting.Preserve]
        protected override void OnStartRunning()
        {
            showDebugInfo = UIBehaviour.showConnectionDebugInfo;
        }

        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            // Completes pending jobs before connection components are read through EntityManager.
            CompleteDependency();

            // With no connection entity, the label shows a not-connected message and the ping text
            // is cleared.
            if (!SystemAPI.TryGetSingletonEntity<NetworkStreamConnection>(out var connectionEntity))
            {
                if (showDebugInfo)
                {
                    UIBehaviour.ConnectionStatus = "Not connected!";
                    m_PingText = null;
                }
                return;
            }
            var networkStreamConnection = EntityManager.GetComponentData<NetworkStreamConnection>(connectionEntity);
            string address;
            {
                var driver = SystemAPI.GetSingletonRW<NetworkStreamDriver>();
                address = driver.ValueRO.GetRemoteEndPoint(networkStreamConnection).Address;
                // A NetworkId means the connection is established; without one it is still
                // connecting.
                if (EntityManager.HasComponent<NetworkId>(connectionEntity))
                {
                    // Ping is re-read when it is empty or on every 30th frame. For example, an
                    // EstimatedRTT of 48.7 shows "48ms", and a zero RTT shows "Connected".
                    if (String.IsNullOrEmpty(m_PingText) || UnityEngine.Time.frameCount % 30 == 0)
                    {
                        var ack = EntityManager.GetComponentData<NetworkSnapshotAck>(connectionEntity);
                        if (showDebugInfo)
                        {
                            m_PingText = (ack.EstimatedRTT > 0) ? $"{(int) ack.EstimatedRTT}ms" : "Connected";
                        }
                    }

                    if (showDebugInfo)
                    {
                        UIBehaviour.ConnectionStatus = address + " | " + m_PingText;
                    }
                }
                else
                {
                    if (showDebugInfo)
                    {
                        UIBehaviour.ConnectionStatus = address + " | " + "Connecting";
                    }
                }
            }
        }
    }
}
