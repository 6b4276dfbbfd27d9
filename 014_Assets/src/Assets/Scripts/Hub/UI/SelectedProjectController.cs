/*
 * Drives the hub's selected-project info box: it shows the title, authors, like and view counters,
 * tags and platforms, and wires the room, model and page buttons for the current
 * ProjectDescription. Init resolves services from ServiceLocator once and subscribes to tab,
 * language and room events. SelectProject and Deselect swap the current project and its Changed
 * subscription and rebuild the buttons, while an async fetch may replace the project with a fuller
 * instance and rerun the button setup. Each rooms update rebuilds one server line per joinable
 * room, pushes per-project room counts to marks and grid cards, and the server list panel filters
 * those lines to the selected project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Cysharp.Threading.Tasks;

using DG.Tweening;

using DORVILIN.Relay.Bootstrap;

using TMPro;

using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

using WebModels;

public class SelectedProjectController : MonoBehaviour
{
    /// <summary>
    /// Shown only while the Project or ProjectsGrid tab is active (see OnTabSelected).
    /// </summary>
    [SerializeField] private CanvasGroup _selectedProjectCanvas;
    /// <summary>
    /// Cloned once per joinable room by AddServerLine; each clone is parented under
    /// _serverPanelsParent.
    /// </summary>
    [SerializeField] private ServerPanelUI _serverLinePrefab;

    // Не выбрано
    [SerializeField] private List<GameObject> _selectedProjectGOList;
    /// <summary>
    /// ToggleSelectionZones sets this list and the one above to opposite active states, so exactly
    /// one of the two groups is visible.
    /// </summary>
    [SerializeField] private List<GameObject> _notSelectedProjectGOList;

    [Header("Info box")]
    [Tooltip("The platforms the project's rooms exist for, one per line, bottom-right of the info box. Empty for a model.")]
    [SerializeField] private TextMeshProUGUI _platformsText;
    /// <summary>
    /// Each tag's first TextMeshProUGUI child gets its label from SetTag, and the parent of
    /// _tagWorld is treated as the row that PlaceTagsUnderTitle moves.
    /// </summary>
    [Tooltip("The tags under the title: World / Model / 18+.")]
    [SerializeField] private GameObject _tagWorld;
    [SerializeField] private GameObject _tagModel;
    [SerializeField] private GameObject _tagAdult;

    // Big cards: the list tab's view, which "Visit random" picks from so the World / Model filter applies.
    [Tooltip("The list tab's view: \"Visit random\" picks from the cards it shows, so the World / Model filter applies.")]
    [SerializeField] private ProjectsGridView _gridView;

    // Название и автор проекта
    [SerializeField] private TextMeshProUGUI _authorNameText;
    [SerializeField] private TextMeshProUGUI _projectNameText;

    [Header("Localized counters")]
    [SerializeField] private TextMeshProUGUI _likesText;
    [SerializeField] private TextMeshProUGUI _viewsText;
    /// <summary>
    /// When a format is set, the counter text arrives through its StringChanged callback; when it
    /// is missing or empty, ApplyCountFormat writes the bare number.
    /// </summary>
    [SerializeField] private LocalizedString _likesFormatLS;
    [SerializeField] private LocalizedString _viewsFormatLS;
    /// <summary>
    /// Hidden in Init.
    /// </summary>
    [SerializeField] private TextMeshProUGUI _roomsOpened;

    /// <summary>
    /// Wired once in Init to SelectRandomProject, and cleared only in OnDestroy.
    /// </summary>
    [SerializeField] private Button _toRandomProject;
    /// <summary>
    /// Rebound on every selection to open the project's PortfolioLink.
    /// </summary>
    [SerializeField] private Button _toProjectPageButton;

    [SerializeField] private Button _openPrivateRoom;
    /// <summary>
    /// Hosts a public room for worlds, but ConfigurePrimaryButton reuses it as the View button for
    /// model-only projects.
    /// </summary>
    [SerializeField] private Button _openPublicRoom;
    /// <summary>
    /// Shown by ToggleSelectionZones on selection, then hidden again by ConfigureModelButton for
    /// model-only projects.
    /// </summary>
    [SerializeField] private GameObject _modelAndRoomsButtonRoot;
    [SerializeField] private Button _serversListOpenClose;
    [SerializeField] private Button _openModelsButton;

    /// <summary>
    /// Looked up lazily from the button's children when not assigned, then cached here.
    /// </summary>
    [SerializeField] private TextMeshProUGUI _serversListOpenCloseText;
    [SerializeField] private TextMeshProUGUI _openModelsButtonText;

    [Header("Localized model and room button text")]
    [SerializeField] private LocalizedString _modelsButtonFormatLS;
    /// <summary>
    /// Formats the room count on the server list button; its argument is the selected project's
    /// RoomsOpened.
    /// </summary>
    [SerializeField] private LocalizedString _roomsButtonFormatLS;

    // ServersList
    [SerializeField] private Transform _serverPanelsParent;
    /// <summary>
    /// Its active state follows _isServerListOpen through OpenServerList and CloseServerList.
    /// </summary>
    [SerializeField] private Transform _serversPanel;

    [SerializeField] private VerticalLayoutGroup _selectedProjectMainGroup; // Основная вертикальная группа выделенного проекта
    /// <summary>
    /// Cached in Init so SelectProject can rebuild layout without repeated GetComponent calls.
    /// </summary>
    private RectTransform _selectedProjectMainGroupRectTransform;
    [SerializeField] private VerticalLayoutGroup _selectedProjectSubGroup;  // Подгруппа выделенного проекта, состоящая из кнопок server list, visit, [private => play, server list => serverList, public => play, server list => serverList]
    private RectTransform _selectedProjectSubGroupRectTransform;

    /// <summary>
    /// Maps each RoomModel to its server line; UpdateRooms clears and refills it in full on every
    /// call.
    /// </summary>
    private readonly Dictionary<RoomModel, ServerPanelUI> _joinRoomButtons = new();
    /// <summary>
    /// Project ids whose detail fetch was started. An id stays here after a successful fetch, so
    /// each project is fetched at most once, and it is removed on failure or cancellation so a
    /// later selection retries.
    /// </summary>
    private readonly HashSet<string> _projectDetailsRefreshRequested = new(StringComparer.Ordinal);

    /// <summary>
    /// Null means nothing is selected; every refresh path checks this before touching project data.
    /// </summary>
    private ProjectDescription _selectedProject;

    private HubTabsController _hubTabsController;
    private GameEnterController _gameEnterController;
    private ModelEnterController _modelEnterController;
    private ModelSourceResolver _modelSourceResolver;
    private ProjectsQueryService _projectsQueryService;

    private UserSettings _userSettings;
    private RoomsService _roomsService;

    /// <summary>
    /// When true, UpdateRooms reapplies the per-project filter to the freshly built lines.
    /// </summary>
    private bool _isServerListOpen = false;
    private bool _isInited = false;

    /// <summary>
    /// Written by ConfigureModelButton and read by ConfigurePrimaryButton, so the model button must
    /// be configured first.
    /// </summary>
    private int _lastModelsCount;

    /// <summary>
    /// Each new detail fetch cancels the previous one through this source.
    /// </summary>
    private CancellationTokenSource _selectedProjectDetailsCts;

    // Gap between the title and the tag row under it.
    private const float TagsGap = 14f;

    /// <summary>
    /// Idempotent; SelectProject and SelectRandomProject call it lazily when it has not run yet.
    /// Services are resolved before any subscription so the handlers find them set.
    /// </summary>
    public void Init()
    {
        if (_isInited) return;

        _isInited = true;
        _hubTabsController = ServiceLocator.Resolve<HubTabsController>();
        _gameEnterController = ServiceLocator.Resolve<GameEnterController>();
        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _roomsService = ServiceLocator.Resolve<RoomsService>();
        _modelEnterController = ServiceLocator.Resolve<ModelEnterController>();
        _modelSourceResolver = ServiceLocator.Resolve<ModelSourceResolver>();
        _projectsQueryService = ServiceLocator.Resolve<ProjectsQueryService>();

        _hubTabsController.OnTabSelected += OnTabSelected;

        if (_toRandomProject != null) _toRandomProject.onClick.AddListener(SelectRandomProject);

        // Null when the group is unassigned; the layout rebuild calls in SelectProject skip nulls.
        _selectedProjectMainGroupRectTransform = _selectedProjectMainGroup != null ? _selectedProjectMainGroup.gameObject.GetComponent<RectTransform>() : null;
        _selectedProjectSubGroupRectTransform = _selectedProjectSubGroup != null ? _selectedProjectSubGroup.gameObject.GetComponent<RectTransform>() : null;

        BindCounterLocalization();
        if (_roomsOpened != null) _roomsOpened.gameObject.SetActive(false);

        if (_userSettings != null) _userSettings.SettingsLanguageButtonChanged += OnLanguageChanged;

        if (_roomsService != null)
        {
            _roomsService.RoomsUpdated += UpdateRooms;
            // Seeds the server lines and counts from the rooms already known, since RoomsUpdated
            // only reports later changes.
            UpdateRooms(_roomsService.CurrentRooms ?? Array.Empty<RoomModel>());
        }
    }

    /// <summary>
    /// Важно при смене языка, если в проекте указывалось несколько фамилий, они будут обновлены
    /// </summary>
    private void OnLanguageChanged(string language)
    {
        // With no selection the labels stay blank, as Deselect left them.
        if (_selectedProject == null) return;
        if (_authorNameText != null) _authorNameText.text = _selectedProject.GetAllAuthorsDisplayName(_userSettings.IsEnglish());
        if (_projectNameText != null) _projectNameText.text = _userSettings.IsEnglish() ? _selectedProject.ProjectTitleEn : _selectedProject.ProjectTitleRu;
        RefreshLikesViews();
        RefreshRoomsButtonLabel();
        RefreshModelsButtonLabel();
        // Rebuilds the tags and the Visit / View button text, because those strings come from
        // ModelViewLocalization at call time.
        RefreshProjectActions(_selectedProject);
    }

    // Lightweight screen: the counter formats only swap when the locale changes.
    private void BindCounterLocalization()
    {
        // Arguments get a placeholder 0 before subscribing, so the format has a value when the
        // string is first produced.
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

        if (_modelsButtonFormatLS != null && !_modelsButtonFormatLS.IsEmpty)
        {
            _modelsButtonFormatLS.Arguments = new object[] { 0 };
            _modelsButtonFormatLS.StringChanged += OnModelsButtonStringChanged;
        }

        if (_roomsButtonFormatLS != null && !_roomsButtonFormatLS.IsEmpty)
        {
            _roomsButtonFormatLS.Arguments = new object[] { 0 };
            _roomsButtonFormatLS.StringChanged += OnRoomsButtonStringChanged;
        }
    }

    /// <summary>
    /// Called from OnDestroy; removing a handler that was never added has no effect, so no IsEmpty
    /// checks are needed.
    /// </summary>
    private void UnbindCounterLocalization()
    {
        if (_likesFormatLS != null) _likesFormatLS.StringChanged -= OnLikesStringChanged;
        if (_viewsFormatLS != null) _viewsFormatLS.StringChanged -= OnViewsStringChanged;
        if (_modelsButtonFormatLS != null) _modelsButtonFormatLS.StringChanged -= OnModelsButtonStringChanged;
        if (_roomsButtonFormatLS != null) _roomsButtonFormatLS.StringChanged -= OnRoomsButtonStringChanged;
    }

    private void OnLikesStringChanged(string value)
    {
        if (_likesText == null) return;
        // Blanked with no selection, because Arguments still holds the last project's count and a
        // locale switch would otherwise show it.
        if (_selectedProject == null) { _likesText.text = ""; return; }
        _likesText.text = value ?? "";
    }

    private void OnViewsStringChanged(string value)
    {
        if (_viewsText == null) return;
        if (_selectedProject == null) { _viewsText.text = ""; return; }
        _viewsText.text = value ?? "";
    }

    // Language change - redo the models label only if a project is selected.
    private void OnModelsButtonStringChanged(string _)
    {
        // The label is rebuilt from ModelViewLocalization rather than from the callback value.
        if (_selectedProject != null) RefreshModelsButtonLabel();
    }

    private void OnRoomsButtonStringChanged(string value)
    {
        // A locale switch with no selection leaves the rooms label blank.
        SetRoomsButtonText(_selectedProject != null ? value : "");
    }

    /// <summary>
    /// With a format set, the text is written later by the StringChanged handlers; otherwise
    /// ApplyCountFormat writes it here.
    /// </summary>
    private void RefreshLikesViews()
    {
        if (_selectedProject == null)
        {
            if (_likesText != null) _likesText.text = "";
            if (_viewsText != null) _viewsText.text = "";
            return;
        }

        ApplyCountFormat(_likesFormatLS, _likesText, _selectedProject.LikeCount);
        ApplyCountFormat(_viewsFormatLS, _viewsText, _selectedProject.ViewsCount);
    }

    /// <summary>
    /// Example: LikeCount 42 with a format sets Arguments to {42}, and RefreshString makes
    /// StringChanged call OnLikesStringChanged with the formatted text; with no format the label
    /// becomes "42".
    /// </summary>
    private void ApplyCountFormat(LocalizedString formatLS, TextMeshProUGUI target, int value)
    {
        if (target == null) return;

        if (formatLS == null || formatLS.IsEmpty)
        {
            target.text = value.ToString();
            return;
        }

        formatLS.Arguments = new object[] { value };
        formatLS.RefreshString();
    }

    /// <summary>
    /// Rebuilds all server lines from scratch. Only rooms with a project id and a non-blank
    /// download URL for the current platform get a line and count toward their project.
    /// </summary>
    public void UpdateRooms(RoomModel[] roomModels)
    {
        if (roomModels == null) roomModels = Array.Empty<RoomModel>();

        RemoveAllRooms();

        // Counts are keyed case-insensitively: rooms for "abc", "ABC" and "xyz" give abc = 2 and
        // xyz = 1.
        Dictionary<string, int> roomByProject = new(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < roomModels.Length; i++)
        {
            var roomModel = roomModels[i];
            if (roomModel == null || string.IsNullOrWhiteSpace(roomModel.projectId)) continue;
            var downloadRoom = roomModel.GetDownloadURLForCurrentPlatform();
            // A room without a build for this platform is dropped entirely, so it neither gets a
            // join line nor raises the project's room count.
            if (downloadRoom == null || string.IsNullOrWhiteSpace(downloadRoom.downloadURL)) continue;

            var requestDTO = new RoomServerRequestDTO()
            {
                serverRequestEnum = ServerRequestEnum.JoinButton,
                projectId = roomModel.projectId,
                roomName = roomModel.playerName + " : " + roomModel.roomName,
                downloadUrl = downloadRoom.downloadURL,
                filesize = downloadRoom.fileSize,
                joinCode = roomModel.relayCode
            };
            // requestDTO is declared inside the loop, so each lambda captures its own room's
            // request.
            AddServerLine(roomModel, () => _gameEnterController.StartJoin(requestDTO));
            if (!roomByProject.ContainsKey(roomModel.projectId)) roomByProject[roomModel.projectId] = 0;
            roomByProject[roomModel.projectId]++;
        }

        // ProjectMark runtime objects can be lazily unfolded, so iterate the marked projects instead of cards.
        foreach (var mark in ProjectMark.Registry)
        {
            var projectMark = mark.Value;
            if (projectMark == null || projectMark.Data == null || string.IsNullOrWhiteSpace(projectMark.Data.ProjectID)) continue;

            // Projects with no joinable rooms get 0, which resets counts left over from an earlier
            // update.
            int roomsForProject = roomByProject.TryGetValue(projectMark.Data.ProjectID, out var count) ? count : 0;
            projectMark.SetRoomsOpenedCount(roomsForProject);
            // Grid cards are updated by project id, so the list tab shows the same counts as the
            // marks.
            ProjectCardUIGrid.SetRoomsOpenedCount(projectMark.Data.ProjectID, roomsForProject);
        }

        // No spatial card anymore (bubbles are gone) - just keep the selected project's counter + rooms button label in sync.
        if (_selectedProject != null)
        {
            int roomsForProject = roomByProject.TryGetValue(_selectedProject.ProjectID, out var count) ? count : 0;
            // Keeps RoomsOpened on the selected instance in step with the lines, because the rooms
            // label reads it.
            _selectedProject.RoomsOpened = roomsForProject;
            RefreshRoomsButtonLabel();
        }

        // Newly created lines are filtered to the selected project right away, so lines for other
        // projects don't show in an open list.
        if (_isServerListOpen) ReapplyServerListFilter();
    }

    private void AddServerLine(RoomModel roomModel, Action onJoinButtonClick)
    {
        if (_serverLinePrefab == null || _serverPanelsParent == null) return;
        ServerPanelUI serverLine = Instantiate(_serverLinePrefab);
        // The English flag is read once here, when the line is created.
        serverLine.InitData(roomModel, onJoinButtonClick, _userSettings != null && _userSettings.IsEnglish());
        // worldPositionStays false lets the line take the parent's local layout space rather than
        // keep its spawn position.
        serverLine.transform.SetParent(_serverPanelsParent, false);
        // Index assignment, so a RoomModel key that is already present replaces its entry instead
        // of throwing.
        _joinRoomButtons[roomModel] = serverLine;
    }

    private void RemoveAllRooms()
    {
        // The map is cleared together with the parent's children, so it doesn't keep lines from
        // the previous rebuild.
        if (_serverPanelsParent != null) _serverPanelsParent.DestroyChildren();
        _joinRoomButtons.Clear();
    }

    private void HideAllServerPanels()
    {
        foreach (var panel in _joinRoomButtons.Values)
            if (panel != null) panel.gameObject.SetActive(false);
    }

    private void ShowServerPanels(string projectId)
    {
        foreach (var (roomModel, serverPanel) in _joinRoomButtons)
        {
            if (serverPanel == null || roomModel == null) continue;
            // Case-insensitive, matching how UpdateRooms groups room counts.
            serverPanel.gameObject.SetActive(string.Equals(roomModel.projectId, projectId, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// On the grid tab it picks from the grid view's loaded cards, so the World / Model filter
    /// applies. On any other tab it switches to the graph tab and selects a random unfolded, active
    /// project mark other than the current one.
    /// </summary>
    public void SelectRandomProject()
    {
        if (!_isInited) Init();

        // From the list grid: pick a random card currently shown (the World / Model filter applies there), then visit it.
        if (_hubTabsController.CurrentTab == TabSelected.ProjectsGrid && _gridView != null)
        {
            // Passes the current project's id, or null when nothing is selected.
            var picked = _gridView.PickRandomLoaded(_selectedProject != null ? _selectedProject.ProjectID : null);
            if (picked != null)
            {
                _hubTabsController.SelectProject(picked);
                // The target service is optional and is only told the id when it resolves.
                if (ServiceLocator.TryResolve<ProjectTargetService>(out var targetService) && targetService != null)
                    targetService.SetTarget(picked.ProjectID);
            }
            // Returns even when nothing was picked, so a grid-tab click never falls through to the
            // graph path.
            return;
        }

        var projects = ProjectMark.Registry.Values
            .Where(m => m != null && m.Data != null && m.IsUnfolded && m.gameObject.activeInHierarchy);

        // Excludes the current selection case-insensitively, so a repeat click moves to another
        // project.
        if (_selectedProject != null) projects = projects.Where(m => !string.Equals(m.Data.ProjectID, _selectedProject.ProjectID, StringComparison.OrdinalIgnoreCase));

        var mails = projects.ToList();
        // No candidate leaves the tab and the selection unchanged.
        if (mails.Count < 1) return;

        _hubTabsController.SelectGraphTab();

        // The int overload excludes its upper bound: with 3 candidates the index is 0, 1 or 2.
        int randomIndex = UnityEngine.Random.Range(0, mails.Count);
        var mailMark = mails[randomIndex];

        if (mailMark != null) mailMark.Select(false);
    }

    /// <summary>
    /// Deselect runs first to unsubscribe the previous project's Changed event and clear its button
    /// listeners before the new project is bound.
    /// </summary>
    public void SelectProject(ProjectDescription projectInfo)
    {
        if (!_isInited) Init();
        if (_selectedProject != null) Deselect();

        _selectedProject = projectInfo;
        if (_selectedProject != null) _selectedProject.Changed += OnSelectedProjectChanged;
        // Highlights the matching grid card by id, or clears the highlight when null is passed.
        ProjectCardUIGrid.SetSelectedProject(projectInfo != null ? projectInfo.ProjectID : null);

        if (_authorNameText != null) _authorNameText.text = _selectedProject.GetAllAuthorsDisplayName(_userSettings.IsEnglish());
        if (_projectNameText != null) _projectNameText.text = _userSettings.IsEnglish() ? projectInfo.ProjectTitleEn : projectInfo.ProjectTitleRu;
        RefreshLikesViews();
        RefreshRoomsButtonLabel();

        if (_toProjectPageButton != null)
        {
            _toProjectPageButton.onClick.RemoveAllListeners();
            // The lambda captures projectInfo, so the link stays with the instance passed here
            // even if the detail fetch later replaces _selectedProject.
            _toProjectPageButton.onClick.AddListener(() => Application.OpenURL(projectInfo.PortfolioLink));
        }

        // Must run before RefreshProjectActions: ToggleSelectionZones shows
        // _modelAndRoomsButtonRoot, and ConfigureModelButton then hides it for model-only
        // projects. Swapped, the row would reappear for models.
        ToggleSelectionZones(true);
        ConfigureRoomButtons(projectInfo);
        RefreshProjectActions(projectInfo);
        // Fire-and-forget; when it completes it may replace _selectedProject and rerun the button
        // setup.
        EnsureSelectedProjectDetailsForModels(projectInfo).Forget();

        if (_selectedProjectSubGroupRectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(_selectedProjectSubGroupRectTransform);
        if (_selectedProjectMainGroupRectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(_selectedProjectMainGroupRectTransform);

        // The sub group is rebuilt before the main group because the main group's height depends
        // on the sub group's new size.
        if (_selectedProjectSubGroupRectTransform != null) LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedProjectSubGroupRectTransform);
        if (_selectedProjectMainGroupRectTransform != null) LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedProjectMainGroupRectTransform);

        // Refreshes the lines and RoomsOpened for the newly selected project rather than waiting
        // for the next RoomsUpdated.
        if (_roomsService != null) UpdateRooms(_roomsService.CurrentRooms ?? Array.Empty<RoomModel>());
    }

    public void Deselect()
    {
        // The server list is closed first, while _selectedProject still names the project being
        // left.
        CloseServerList();
        if (_selectedProject != null) _selectedProject.Changed -= OnSelectedProjectChanged;
        _selectedProject = null;
        ProjectCardUIGrid.SetSelectedProject(null);

        if (_likesText != null) _likesText.text = "";
        if (_viewsText != null) _viewsText.text = "";

        if (_toProjectPageButton != null) _toProjectPageButton.onClick.RemoveAllListeners();
        if (_openPrivateRoom != null) _openPrivateRoom.onClick.RemoveAllListeners();
        if (_openPublicRoom != null) _openPublicRoom.onClick.RemoveAllListeners();
        if (_serversListOpenClose != null) _serversListOpenClose.onClick.RemoveAllListeners();
        if (_openModelsButton != null) _openModelsButton.onClick.RemoveAllListeners();
        // Labels are blanked directly, since the localized callbacks keep the last arguments.
        SetModelsButtonText("");
        SetRoomsButtonText("");
        ToggleSelectionZones(false);
    }

    // Likes / rooms changed on the same instance - refresh the selected project info box without rebinding listeners.
    private void OnSelectedProjectChanged(ProjectDescription project)
    {
        // Ignores events from any other instance, including a project that the detail fetch has
        // replaced.
        if (project == null || _selectedProject == null || !ReferenceEquals(project, _selectedProject)) return;
        RefreshLikesViews();
        RefreshRoomsButtonLabel();
        // Buttons are rebound in full because the room content may have changed along with the
        // counters.
        ConfigureRoomButtons(_selectedProject);
        RefreshProjectActions(_selectedProject);
    }

    /// <summary>
    /// Shows the private, public and server-list buttons only when the project has a downloadable
    /// bundle for platform 1 to 3. Each call removes the old listeners first, so repeated calls
    /// never stack handlers.
    /// </summary>
    private void ConfigureRoomButtons(ProjectDescription projectInfo)
    {
        bool hasRoomContent = HasRoomContent(projectInfo);

        if (_openPrivateRoom != null)
        {
            _openPrivateRoom.onClick.RemoveAllListeners();
            _openPrivateRoom.gameObject.SetActive(hasRoomContent);
            // The listener reads _selectedProject at click time, so a fuller instance from the
            // fetch is the one hosted.
            if (hasRoomContent) _openPrivateRoom.onClick.AddListener(() => _gameEnterController.StartHost(_selectedProject, false));
        }

        if (_openPublicRoom != null)
        {
            _openPublicRoom.onClick.RemoveAllListeners();
            _openPublicRoom.gameObject.SetActive(hasRoomContent);
            if (hasRoomContent) _openPublicRoom.onClick.AddListener(() => _gameEnterController.StartHost(_selectedProject, true));
        }

        if (_serversListOpenClose != null)
        {
            _serversListOpenClose.onClick.RemoveAllListeners();
            _serversListOpenClose.gameObject.SetActive(hasRoomContent);
            _serversListOpenClose.interactable = hasRoomContent;
            if (hasRoomContent) _serversListOpenClose.onClick.AddListener(ToggleServerList);
        }

        // Closes an open list for a project that has lost its room content.
        if (!hasRoomContent) CloseServerList();

        RefreshRoomsButtonLabel();
    }

    /// <summary>
    /// For a model-only project, this hides the visit/rooms row and the button shows only when the
    /// resolver reports at least one gallery item and that the gallery can open.
    /// </summary>
    private void ConfigureModelButton(ProjectDescription projectInfo)
    {
        if (_openModelsButton == null) return;

        _openModelsButton.onClick.RemoveAllListeners();

        // Model-only projects have no rooms to host, so the visit/rooms row is hidden.
        if (_modelAndRoomsButtonRoot != null) _modelAndRoomsButtonRoot.SetActive(!IsModelOnly(projectInfo));

        _lastModelsCount = _modelSourceResolver != null ? _modelSourceResolver.GetGalleryItemCount(projectInfo, includeTestingFallback: true) : 0;
        // Both the count and CanOpenGallery must pass, and the count is kept for
        // ConfigurePrimaryButton.
        bool hasModels = _lastModelsCount > 0 && _modelSourceResolver != null && _modelSourceResolver.CanOpenGallery(projectInfo);

        _openModelsButton.gameObject.SetActive(hasModels);
        _openModelsButton.interactable = hasModels;
        if (hasModels) _openModelsButton.onClick.AddListener(OpenModelsGallery);

        RefreshModelsButtonLabel();
    }

    /// <summary>
    /// Fetches full project details by id once per project, then swaps the result in as the
    /// selection if the same project is still selected.
    /// </summary>
    private async UniTaskVoid EnsureSelectedProjectDetailsForModels(ProjectDescription projectInfo)
    {
        if (projectInfo == null || _projectsQueryService == null) return;

        string projectId = projectInfo.ProjectID;
        if (string.IsNullOrWhiteSpace(projectId)) return;

        // World card already has full URLs, no need to refetch project by id.
        if (projectInfo.IsWorld && projectInfo.HasModelGallery()) return;

        // HashSet.Add returns false when the id is already present, so a fetch that is running or
        // has finished is not started again.
        if (!_projectDetailsRefreshRequested.Add(projectId)) return;

        // Cancelling the earlier fetch also makes it remove its own id, so that project can be
        // fetched again later.
        _selectedProjectDetailsCts?.Cancel();
        _selectedProjectDetailsCts = new CancellationTokenSource();
        var token = _selectedProjectDetailsCts.Token;

        ProjectDescription refreshed;
        try
        {
            refreshed = await _projectsQueryService.EnsureProjectById(projectId, token, true);
            // A result that arrives after cancellation is discarded as if the fetch had been
            // cancelled.
            token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
            _projectDetailsRefreshRequested.Remove(projectId);
            return;
        }
        catch (Exception ex)
        {
            _projectDetailsRefreshRequested.Remove(projectId);
            Debug.LogException(ex);
            return;
        }

        // The selection may have changed while awaiting; the result is dropped unless the same id,
        // compared ordinally, is still selected.
        if (_selectedProject == null ||
            !string.Equals(_selectedProject.ProjectID, projectId, StringComparison.Ordinal)) return;

        if (refreshed != null && !ReferenceEquals(refreshed, _selectedProject))
        {
            // API provides fresher fields via BundleURLs deep fetch.
            if (_selectedProject != null) _selectedProject.Changed -= OnSelectedProjectChanged;
            // The Changed subscription moves to the new instance so later updates refresh the box.
            _selectedProject = refreshed;
            _selectedProject.Changed += OnSelectedProjectChanged;
        }

        // Buttons, tags and the rooms label are rebuilt from the fuller data; title, authors and
        // counters keep the values set at selection.
        ConfigureRoomButtons(_selectedProject);
        RefreshProjectActions(_selectedProject);
        RefreshRoomsButtonLabel();
    }

    private void RefreshModelsButtonLabel()
    {
        SetModelsButtonText(ModelViewLocalization.Get("hub.project.models_button_web", "View models"));
    }

    private void RefreshRoomsButtonLabel()
    {
        // With no selection the count is 0.
        int rooms = _selectedProject != null ? _selectedProject.RoomsOpened : 0;

        if (_roomsButtonFormatLS == null || _roomsButtonFormatLS.IsEmpty)
        {
            // Example: 3 rooms, English, no format gives "Rooms [3]".
            string fallback = (_userSettings != null && _userSettings.IsEnglish() ? "Rooms" : "Комнаты") + $" [{rooms}]";
            SetRoomsButtonText(fallback);
            return;
        }

        // With a format, the label is written by OnRoomsButtonStringChanged once RefreshString
        // produces the text.
        _roomsButtonFormatLS.Arguments = new object[] { rooms };
        _roomsButtonFormatLS.RefreshString();
    }

    // Plain TMP set that beats any LocalizeStringEvent left on the button without touching its serialized Strings value.
    private void SetModelsButtonText(string value)
    {
        // A label found here is cached in the field, so the search runs only once.
        if (_openModelsButtonText == null && _openModelsButton != null)
            _openModelsButtonText = _openModelsButton.GetComponentInChildren<TextMeshProUGUI>(true);

        if (_openModelsButtonText != null)
        {
            var localizeEvent = _openModelsButtonText.GetComponent<LocalizeStringEvent>();
            // Disabling these components stops them from writing the label over the text set here
            // when the locale changes.
            if (localizeEvent != null) localizeEvent.enabled = false;
            var localizer = _openModelsButtonText.GetComponent<UnityEngine.Localization.PropertyVariants.GameObjectLocalizer>();
            if (localizer != null) localizer.enabled = false;
            _openModelsButtonText.text = value ?? "";
        }
    }

    private void SetRoomsButtonText(string value)
    {
        if (_serversListOpenCloseText == null && _serversListOpenClose != null)
            _serversListOpenCloseText = _serversListOpenClose.GetComponentInChildren<TextMeshProUGUI>(true);

        if (_serversListOpenCloseText != null)
        {
            var localizeEvent = _serversListOpenCloseText.GetComponent<LocalizeStringEvent>();
            if (localizeEvent != null) localizeEvent.enabled = false;
            _serversListOpenCloseText.text = value ?? "";
        }
    }

    /// <summary>
    /// A world is never model-only, even when it also has a remote model.
    /// </summary>
    private static bool IsModelOnly(ProjectDescription projectInfo)
    {
        return projectInfo != null && !projectInfo.IsWorld && projectInfo.HasRemoteModel;
    }

    /// <summary>
    /// Refreshes everything project-flavored on the info box for the selected project: the model / rooms buttons (via
    /// <see cref="ConfigureModelButton"/>), the Visit / View primary button, and the info decorations (the World / Model / 18+
    /// tags under the title and the platform list).
    /// </summary>
    private void RefreshProjectActions(ProjectDescription projectInfo)
    {
        // Order matters: ConfigureModelButton sets _lastModelsCount, which ConfigurePrimaryButton
        // reads.
        if (projectInfo == null) return;

        ConfigureModelButton(projectInfo);
        ConfigurePrimaryButton(projectInfo);
        RefreshInfoDecorations(projectInfo);
    }

    /// <summary>
    /// The remaining full-size button is reused for either "Visit" (a world: hosts a room) or "View" (a model-only
    /// project: just the model gallery), so the project still has a clear single action.
    /// </summary>
    private void ConfigurePrimaryButton(ProjectDescription projectInfo)
    {
        if (_openPublicRoom == null) return;

        if (IsModelOnly(projectInfo))
        {
            // For model-only projects the public room button is shown even if ConfigureRoomButtons
            // hid it, and it is clickable only when the gallery can open.
            bool canOpenGalleryPrimary = _lastModelsCount > 0 && _modelSourceResolver != null && _modelSourceResolver.CanOpenGallery(projectInfo);
            _openPublicRoom.onClick.RemoveAllListeners();
            _openPublicRoom.gameObject.SetActive(true);
            _openPublicRoom.interactable = canOpenGalleryPrimary;
            if (canOpenGalleryPrimary) _openPublicRoom.onClick.AddListener(OpenModelsGallery);
            SetButtonText(_openPublicRoom, ModelViewLocalization.Get("hub.project.view_button", "View"));
            return;
        }

        // For worlds, visibility and listener stay as ConfigureRoomButtons set them; only the
        // label and interactable state change.
        _openPublicRoom.interactable = true;
        SetButtonText(_openPublicRoom, ModelViewLocalization.Get("hub.project.visit_button", "Visit"));
    }

    private void RefreshInfoDecorations(ProjectDescription projectInfo)
    {
        // The Model tag follows HasRemoteModel alone, so a world that also has a remote model
        // shows both the World and Model tags.
        bool modelOnly = projectInfo.HasRemoteModel;
        bool isWorld = projectInfo.IsWorld;

        SetTag(_tagWorld, isWorld, ModelViewLocalization.Get("hub.filter.world", "World"));
        SetTag(_tagModel, modelOnly, ModelViewLocalization.Get("hub.filter.model", "Model"));
        SetTag(_tagAdult, projectInfo.IsAdultProject, "18+");

        PlaceTagsUnderTitle();

        if (_platformsText == null) return;

        string platforms = "";
        // Platforms are listed only for projects that are not model-only.
        if (!IsModelOnly(projectInfo) && projectInfo.BundleURLs != null)
        {
            bool hasWindows = false;
            bool hasAndroid = false;
            bool hasMac = false;
            for (int i = 0; i < projectInfo.BundleURLs.Count; i++)
            {
                var url = projectInfo.BundleURLs[i];
                if (url == null) continue;
                // Codes 1, 2 and 3 set the Windows, macOS and Android flags; any other code is
                // ignored.
                if (url.platform == 1) hasWindows = true;
                else if (url.platform == 2) hasMac = true;
                else if (url.platform == 3) hasAndroid = true;
            }

            // Lines always come out in the order Android, Windows, macOS: bundles with platforms 1
            // and 3 give "ANDROID\nWINDOWS". Duplicate codes collapse into one line.
            var lines = new List<string>(3);
            if (hasAndroid) lines.Add("ANDROID");
            if (hasWindows) lines.Add("WINDOWS");
            if (hasMac) lines.Add("MACOS");
            platforms = string.Join("\n", lines);
        }

        _platformsText.text = platforms;
        // Hidden when no platform matched.
        _platformsText.gameObject.SetActive(platforms.Length > 0);
    }

    /// <summary>
    /// Puts the World / Model / 18+ row <see cref="TagsGap"/> under the title, using at most the title's preferred height.
    /// </summary>
    private void PlaceTagsUnderTitle()
    {
        if (_projectNameText == null || _tagWorld == null) return;
        // Any tag's parent (the tags are siblings) is the row.
        if (_tagWorld.transform.parent is not RectTransform tagRow) return;

        var titleRect = _projectNameText.rectTransform;
        // Caps the offset at the rect height, so a title taller than its rect can't push the row
        // below the box. Example: preferred height 40, rect height 60 and top edge 0 put the row
        // at 0 - 40 - 14 = -54.
        float oneLine = Mathf.Min(_projectNameText.preferredHeight, titleRect.rect.height);

        tagRow.anchoredPosition = new Vector2(tagRow.anchoredPosition.x, titleRect.offsetMax.y - oneLine - TagsGap);
    }

    /// <summary>
    /// Text is written only for tags being shown.
    /// </summary>
    private static void SetTag(GameObject tag, bool on, string text)
    {
        if (tag == null) return;
        tag.SetActive(on);
        if (!on) return;
        var label = tag.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null) label.text = text;
    }

    // Kill any leftover LocalizeStringEvent on the button label and write the prepared text directly.
    private static void SetButtonText(Button button, string value)
    {
        // The label search includes inactive children, so a hidden label still gets its text.
        if (button == null) return;
        var label = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label == null) return;

        var localizeEvent = label.GetComponent<LocalizeStringEvent>();
        if (localizeEvent != null) localizeEvent.enabled = false;
        var localizer = label.GetComponent<UnityEngine.Localization.PropertyVariants.GameObjectLocalizer>();
        if (localizer != null) localizer.enabled = false;

        label.text = value ?? "";
    }

    /// <summary>
    /// Opens the model gallery built by <see cref="ModelSourceResolver"/> for the selected project's model(s).
    /// </summary>
    private void OpenModelsGallery()
    {
        if (_selectedProject == null) return;
        if (_modelSourceResolver == null || _modelEnterController == null) return;

        // Nothing opens when the resolver can't build a request.
        if (_modelSourceResolver.TryBuildGalleryRequest(_selectedProject, out var request) && request != null)
        {
            request.ShowFullLoadingScreen = true;
            _modelEnterController.Open(request);
        }
    }

    /// <summary>
    /// True as soon as one bundle has a platform code from 1 to 3 and a non-blank URL; null entries
    /// and other codes are skipped.
    /// </summary>
    private bool HasRoomContent(ProjectDescription projectInfo)
    {
        if (projectInfo == null || projectInfo.BundleURLs == null) return false;
        for (int i = 0; i < projectInfo.BundleURLs.Count; i++)
        {
            var url = projectInfo.BundleURLs[i];
            if (url != null && url.platform >= 1 && url.platform <= 3 && !string.IsNullOrWhiteSpace(url.downloadURL)) return true;
        }
        return false;
    }

    private void ToggleServerList()
    {
        if (_selectedProject == null) return;
        if (_isServerListOpen) CloseServerList();
        else OpenServerList(_selectedProject);
    }

    /// <summary>
    /// Called after a rooms rebuild: it keeps only the selected project's lines visible, or closes
    /// the list when nothing is selected.
    /// </summary>
    private void ReapplyServerListFilter()
    {
        if (!_isServerListOpen || _selectedProject == null)
        {
            CloseServerList();
            return;
        }

        HideAllServerPanels();
        ShowServerPanels(_selectedProject.ProjectID);

        if (_serversPanel != null) _serversPanel.gameObject.SetActive(true);
    }

    private void OpenServerList(ProjectDescription projectInfo)
    {
        if (projectInfo == null) return;

        // The flag is set first, so a rooms update during display reapplies the filter.
        _isServerListOpen = true;
        HideAllServerPanels();
        ShowServerPanels(projectInfo.ProjectID);
        if (_serversPanel != null) _serversPanel.gameObject.SetActive(true);
    }

    private void CloseServerList()
    {
        _isServerListOpen = false;
        // Lines are hidden along with the panel, so a later open shows only the lines it filters
        // in.
        HideAllServerPanels();
        if (_serversPanel != null) _serversPanel.gameObject.SetActive(false);
    }

    private void OnTabSelected(TabSelected tab)
    {
        // Any tab change also closes the server list.
        bool isProjectInfoVisible = tab == TabSelected.Project || tab == TabSelected.ProjectsGrid;

        if (_selectedProjectCanvas != null) _selectedProjectCanvas.gameObject.SetActive(isProjectInfoVisible);
        CloseServerList();
    }

    private void ToggleSelectionZones(bool isProjectSelected)
    {
        if (_modelAndRoomsButtonRoot != null) _modelAndRoomsButtonRoot.SetActive(isProjectSelected);
        if (_notSelectedProjectGOList != null) { foreach (var go in _notSelectedProjectGOList) if (go != null) go.SetActive(!isProjectSelected); }
        if (_selectedProjectGOList != null) { foreach (var go in _selectedProjectGOList) if (go != null) go.SetActive(isProjectSelected); }
    }

    private void OnDestroy()
    {
        // The pending fetch is cancelled before its source is disposed, so it ends through the
        // cancellation path.
        _selectedProjectDetailsCts?.Cancel();
        _selectedProjectDetailsCts?.Dispose();
        _selectedProjectDetailsCts = null;

        UnbindCounterLocalization();

        // Every event hooked in Init or SelectProject is unhooked here, so the shared services
        // hold no handler on a destroyed object.
        if (_hubTabsController != null) _hubTabsController.OnTabSelected -= OnTabSelected;
        if (_roomsService != null) _roomsService.RoomsUpdated -= UpdateRooms;
        if (_userSettings != null) _userSettings.SettingsLanguageButtonChanged -= OnLanguageChanged;
        if (_selectedProject != null) _selectedProject.Changed -= OnSelectedProjectChanged;

        if (_toRandomProject != null) _toRandomProject.onClick.RemoveAllListeners();
        if (_toProjectPageButton != null) _toProjectPageButton.onClick.RemoveAllListeners();
        if (_openPrivateRoom != null) _openPrivateRoom.onClick.RemoveAllListeners();
        if (_openPublicRoom != null) _openPublicRoom.onClick.RemoveAllListeners();
        if (_serversListOpenClose != null) _serversListOpenClose.onClick.RemoveAllListeners();
        if (_openModelsButton != null) _openModelsButton.onClick.RemoveAllListeners();
    }
}
