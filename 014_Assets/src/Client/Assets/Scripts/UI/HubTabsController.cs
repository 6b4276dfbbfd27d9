/*
 * Runs the hub's tab bar, with four toggles for graph, projects, servers and profile, and per-tab
 * open flags so each open or close transition runs once. Init must be called once. It resolves
 * services, silently sets the default toggle, wires listeners, opens the matching tab, and
 * forwards room lists from RoomsService to the server list and selected-project controllers. The
 * projects and servers panels fade through DOTween sequences kept per panel, and a new fade kills
 * the running one. The graph tab plays a cover fade instead. Escape closes settings first, then
 * the navigator's pending action, then quits, with EscapeKeyGuard allowing one handler per frame.
 */
using System;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using DORVILIN.Relay.Bootstrap;

public class HubTabsController : SceneSingleton<HubTabsController>
{
    /// <summary>
    /// Holds the last tab opened; closing a tab does not change it.
    /// </summary>
    public TabSelected CurrentTab => _tabSelected;
    public event Action<TabSelected> OnTabSelected;

    /// <summary>
    /// Stays false until Init has resolved the settings canvas.
    /// </summary>
    public bool IsSettingsOpen => _settingsCanvas != null && _settingsCanvas.IsOpen;
    
    [Header("Default Tab")]
    [SerializeField] private TabSelected _defaultTab;

    [SerializeField] private CanvasGroup _graphHider;
    [SerializeField] private CanvasGroup _projectsGridCanvas;
    [SerializeField] private CanvasGroup _serversGridCanvas;

    [SerializeField] private Toggle _graphTabToggle;
    [SerializeField] private Toggle _projectsTabToggle;
    [SerializeField] private Toggle _serversTabToggle;
    [SerializeField] private Toggle _profileTabToggle;

    [SerializeField] private Button _settingsOpenButton;
    [SerializeField] private Button _reloadRoomsButton;

    [Header("Profile Tab Controller")]
    [SerializeField] private ProfileTabController _profileTabController;

    /// <summary>
    /// These controllers and services stay null until Init resolves them from ServiceLocator or
    /// SceneLinksHolder.
    /// </summary>
    private ProjectsGridController _projectsGridController;
    private ServersListController _serversListController;
    private SelectedProjectController _selectedProjectController;
    private RoomsService _roomService;
    private GameEnterController _gameEnterController;

    private SettingsCanvas _settingsCanvas;
    private PanelService _panelService;

    [SerializeField] private ApplicationQuitter _applicationQuitter;
    [SerializeField] private Navigator _navigator;
    
    /// <summary>
    /// Each toggle handler compares against its flag and returns when nothing changes, so repeated
    /// toggle events do not restart fades or re-raise OnTabSelected.
    /// </summary>
    private bool _isGraphTabOpen;
    private bool _isProjectsTabOpen;
    private bool _isServersTabOpen;
    private bool _isProfileTabOpen;
    
    private TabSelected _tabSelected;
    
    /// <summary>
    /// Kept so that FadeCanvasGroup and PlayGraphReveal can kill the running tween before starting
    /// a new one on the same panel.
    /// </summary>
    private Sequence _graphHiderSeq;
    private Sequence _projectsSeq;
    private Sequence _serversSeq;
    
    public void Init()
    {
        var links = ServiceLocator.Resolve<SceneLinksHolder>();

        _settingsCanvas = ServiceLocator.Resolve<SettingsCanvas>();
        _gameEnterController = ServiceLocator.Resolve<GameEnterController>();
        _projectsGridController = links.projectsGridController;
        _serversListController = links.serversListController;
        _selectedProjectController = links.selectedProjectController;
        
        _roomService = ServiceLocator.Resolve<RoomsService>();
        _panelService = ServiceLocator.Resolve<PanelService>();

        // These controllers are initialized before the first room list is pushed at the end of
        // Init.
        _serversListController.Init();
        _selectedProjectController.Init();

        // Unsubscribed in OnDestroy.
        _roomService.RoomsUpdated += AddRooms;

        _reloadRoomsButton.onClick.AddListener(_roomService.RefreshButtonClick);

        _settingsOpenButton.onClick.AddListener(() => _settingsCanvas.OpenSettings(true));

        // This runs before the listeners are added, and it uses SetIsOnWithoutNotify, so no
        // handler fires; ApplyInitialTabState then opens the chosen tab explicitly.
        ApplyDefaultToggleState();

        if (_graphTabToggle != null)
            _graphTabToggle.onValueChanged.AddListener(ToggleGraphCanvas);

        if (_projectsTabToggle != null)
            _projectsTabToggle.onValueChanged.AddListener(ToggleProjectsCanvas);

        if (_serversTabToggle != null)
            _serversTabToggle.onValueChanged.AddListener(ToggleServersCanvas);

        if (_profileTabToggle != null)
            _profileTabToggle.onValueChanged.AddListener(ToggleProfileCanvas);

        ApplyInitialTabState();

        // Pushes the rooms already known, so the lists fill before the next RoomsUpdated event;
        // null becomes an empty array.
        AddRooms(_roomService.CurrentRooms ?? Array.Empty<WebModels.RoomModel>());
    }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape)) return;
        if (EscapeKeyGuard.IsHandledThisFrame) return; // Уже закрыли что-то выше
        // While panels are animating, Escape is ignored for that frame rather than queued.
        if (_panelService != null && _panelService.IsBusy) return; // Панели делают анимации — ждём
        
        if (IsSettingsOpen) // Настройки открыты — закрыть их первыми
        {
            if (EscapeKeyGuard.TryConsume())
                _settingsCanvas.CloseSettings();
            return;
        }

        // The navigator only gets Escape while the graph tab is the current one.
        bool isGraphVisible = _tabSelected == TabSelected.Graph;

        if (isGraphVisible && _navigator != null && _navigator.CanHandleEscapeCancel())
        {
            if (EscapeKeyGuard.TryConsume())
                _navigator.HandleEscapeCancel();
            return;
        }

        // Выйти из игры
        if (_applicationQuitter != null)
        {
            if (EscapeKeyGuard.TryConsume())
                _applicationQuitter.QuitButton();
        }
    }
    
    /// <summary>
    /// Does nothing unless the graph, projects and servers toggles are all assigned; the profile
    /// toggle is optional. A Profile default without a profile toggle falls back to graph, and any
    /// value not listed, Graph included, selects graph.
    /// </summary>
    private void ApplyDefaultToggleState()
    {
        if (_graphTabToggle == null || _projectsTabToggle == null || _serversTabToggle == null)
            return;

        _graphTabToggle.SetIsOnWithoutNotify(false);
        _projectsTabToggle.SetIsOnWithoutNotify(false);
        _serversTabToggle.SetIsOnWithoutNotify(false);

        if (_profileTabToggle != null)
            _profileTabToggle.SetIsOnWithoutNotify(false);

        switch (_defaultTab)
        {
            case TabSelected.ProjectsGrid:
                _projectsTabToggle.SetIsOnWithoutNotify(true);
                break;
            case TabSelected.ServersList:
                _serversTabToggle.SetIsOnWithoutNotify(true);
                break;
            case TabSelected.Profile:
                if (_profileTabToggle != null)
                    _profileTabToggle.SetIsOnWithoutNotify(true);
                else
                    _graphTabToggle.SetIsOnWithoutNotify(true);
                break;
            default:
                _graphTabToggle.SetIsOnWithoutNotify(true);
                break;
        }

        if (!_graphTabToggle.isOn && !_projectsTabToggle.isOn && !_serversTabToggle.isOn)
        {
            if (_profileTabToggle == null || !_profileTabToggle.isOn)
                _graphTabToggle.SetIsOnWithoutNotify(true);
        }
    }

    /// <summary>
    /// Priority is profile, then graph, then projects. If no toggle is on, for example when toggles
    /// are missing and defaults were skipped, the servers list opens. Clearing the flags first
    /// turns ToggleProperCanvas's close calls into no-ops, so only the open call acts.
    /// </summary>
    private void ApplyInitialTabState()
    {
        bool graphOn = _graphTabToggle != null && _graphTabToggle.isOn;
        bool projectsOn = _projectsTabToggle != null && _projectsTabToggle.isOn;
        bool serversOn = _serversTabToggle != null && _serversTabToggle.isOn;
        bool profileOn = _profileTabToggle != null && _profileTabToggle.isOn;

        _isGraphTabOpen = false;
        _isProjectsTabOpen = false;
        _isServersTabOpen = false;
        _isProfileTabOpen = false;

        if (profileOn) { ToggleProperCanvas(TabSelected.Profile); return; }
        if (graphOn) { ToggleProperCanvas(TabSelected.Graph); return; }
        if (projectsOn) { ToggleProperCanvas(TabSelected.ProjectsGrid); return; }

        ToggleProperCanvas(TabSelected.ServersList);
    }
    
    /// <summary>
    /// Closes run before the open, so the last OnTabSelected raised is for the requested tab.
    /// Closing graph only clears its flag; closing profile calls the controller's Close.
    /// </summary>
    private void ToggleProperCanvas(TabSelected tab)
    {
        ToggleGraphCanvas(false);
        ToggleProjectsCanvas(false);
        ToggleServersCanvas(false);
        ToggleProfileCanvas(false);
        
        switch (tab)
        {
            case TabSelected.ProjectsGrid:
                ToggleProjectsCanvas(true);
                break;
            case TabSelected.Graph:
                ToggleGraphCanvas(true);
                break;
            case TabSelected.Profile:
                ToggleProfileCanvas(true);
                break;
            case TabSelected.ServersList:
                ToggleServersCanvas(true);
                break;
        }
    }

    public void SelectProject(ProjectDescription projectDescription)
    {
        _selectedProjectController.SelectProject(projectDescription);
    }

    public void DeselectProject()
    {
        _selectedProjectController.Deselect();
    }

    public void SelectProjectsGridTab()
    {
        // Setting isOn raises onValueChanged, which calls ToggleProjectsCanvas(true) through the
        // listener. The direct call covers an already-on or missing toggle.
        if (_projectsTabToggle != null && !_projectsTabToggle.isOn)
        {
            _projectsTabToggle.isOn = true;
            return;
        }

        ToggleProjectsCanvas(true);
    }

    public void SelectGraphTab()
    {
        if (_graphTabToggle != null && !_graphTabToggle.isOn)
        {
            _graphTabToggle.isOn = true;
            return;
        }

        ToggleGraphCanvas(true);
    }

    public void AddRooms(WebModels.RoomModel[] roomModels)
    {
        // Null becomes an empty array for both controllers, so they never receive null.
        _serversListController.UpdateRooms(roomModels ?? Array.Empty<WebModels.RoomModel>(), _gameEnterController);
        _selectedProjectController.UpdateRooms(roomModels ?? Array.Empty<WebModels.RoomModel>());
    }


    private void ToggleGraphCanvas(bool isOpening)
    {
        // Reopening an already open graph tab replays the reveal. Closing only clears the flag,
        // because the graph has no panel to hide here.
        if (_isGraphTabOpen == isOpening)
        {
            if (isOpening)
                PlayGraphReveal();
            return;
        }

        _isGraphTabOpen = isOpening;

        if (_isGraphTabOpen)
        {
            _tabSelected = TabSelected.Graph;
            OnTabSelected?.Invoke(TabSelected.Graph);
            PlayGraphReveal();
        }
    }

    private void ToggleProjectsCanvas(bool isOpening)
    {
        if (_isProjectsTabOpen == isOpening)
            return;

        _isProjectsTabOpen = isOpening;

        if (_isProjectsTabOpen)
        {
            _tabSelected = TabSelected.ProjectsGrid;
            OnTabSelected?.Invoke(TabSelected.ProjectsGrid);
            // Opening fades in over 0.18 s and closing fades out over 0.14 s; ToggleServersCanvas
            // uses the same timings.
            FadeCanvasGroup(_projectsGridCanvas, 1f, 0.18f, activeOnStart: true, ref _projectsSeq);
        }
        else
        {
            FadeCanvasGroup(_projectsGridCanvas, 0f, 0.14f, activeOnStart: false, ref _projectsSeq);
        }
    }

    private void ToggleServersCanvas(bool isOpening)
    {
        if (_isServersTabOpen == isOpening)
            return;

        _isServersTabOpen = isOpening;

        if (_isServersTabOpen)
        {
            _tabSelected = TabSelected.ServersList;
            OnTabSelected?.Invoke(TabSelected.ServersList);
            FadeCanvasGroup(_serversGridCanvas, 1f, 0.18f, activeOnStart: true, ref _serversSeq);
        }
        else
        {
            FadeCanvasGroup(_serversGridCanvas, 0f, 0.14f, activeOnStart: false, ref _serversSeq);
        }
    }

    private void ToggleProfileCanvas(bool isOpening)
    {
        if (_isProfileTabOpen == isOpening)
            return;

        _isProfileTabOpen = isOpening;

        if (_profileTabController != null)
        {
            if (_isProfileTabOpen)
                _profileTabController.Open();
            else
                _profileTabController.Close();
        }

        if (_isProfileTabOpen)
        {
            _tabSelected = TabSelected.Profile;
            OnTabSelected?.Invoke(TabSelected.Profile);

            // Opening profile fades out both grid panels over 0.12 s but leaves their open flags
            // unchanged.
            FadeCanvasGroup(_projectsGridCanvas, 0f, 0.12f, activeOnStart: false, ref _projectsSeq);
            FadeCanvasGroup(_serversGridCanvas, 0f, 0.12f, activeOnStart: false, ref _serversSeq);
        }
    }
    
    /// <summary>
    /// The graph appears as a full-alpha cover fades to 0 over 0.22 s and is then deactivated; a
    /// replay kills the running fade and starts again from alpha 1.
    /// </summary>
    private void PlayGraphReveal()
    {
        if (_graphHider == null) return;

        _graphHiderSeq?.Kill();
        _graphHider.gameObject.SetActive(true);
        _graphHider.alpha = 1f;

        _graphHiderSeq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(_graphHider.DOFade(0f, 0.22f))
            .OnComplete(() =>
            {
                if (_graphHider != null)
                    _graphHider.gameObject.SetActive(false);
            })
            .Play();
    }

    /// <summary>
    /// seq is passed by ref so the caller's field holds the new sequence for a later Kill. The
    /// panel is activated before fading in, and deactivated at the end only for a fade to 0 with
    /// activeOnStart false. A killed sequence skips OnComplete, so a fade out interrupted by a fade
    /// in leaves the panel active.
    /// </summary>
    private void FadeCanvasGroup(CanvasGroup cg, float endAlpha, float duration, bool activeOnStart, ref Sequence seq)
    {
        if (cg == null) return;

        seq?.Kill();
        
        if (activeOnStart) cg.gameObject.SetActive(true);
        
        seq = DOTween.Sequence()
            .SetAutoKill(true)
            .Append(cg.DOFade(endAlpha, duration))
            .OnComplete(() =>
            {
                // Unity's null check is also true for a destroyed CanvasGroup, for example when
                // the scene unloads mid-tween.
                if (cg == null) return;
                if (!activeOnStart && Mathf.Approximately(endAlpha, 0f))
                    cg.gameObject.SetActive(false);
            })
            .Play();
    }

    private void OnDestroy()
    {
        // Tweens are killed first so that no OnComplete runs against objects being destroyed.
        _graphHiderSeq?.Kill();
        _projectsSeq?.Kill();
        _serversSeq?.Kill();
     
        if (_graphTabToggle != null)
            _graphTabToggle.onValueChanged.RemoveAllListeners();

        if (_projectsTabToggle != null)
            _projectsTabToggle.onValueChanged.RemoveAllListeners();

        if (_serversTabToggle != null)
            _serversTabToggle.onValueChanged.RemoveAllListeners();

        if (_profileTabToggle != null)
            _profileTabToggle.onValueChanged.RemoveAllListeners();

        if (_roomService != null)
            _roomService.RoomsUpdated -= AddRooms;

        if (_settingsOpenButton != null)
            _settingsOpenButton.onClick.RemoveAllListeners();

        if (_reloadRoomsButton != null)
            _reloadRoomsButton.onClick.RemoveAllListeners();

        // Drops all external subscribers so this destroyed singleton keeps no references to them.
        OnTabSelected = null;
    }
}
