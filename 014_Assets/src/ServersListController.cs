/*
 * Shows open rooms grouped by project, keeping one panel per project id in _projectPanels across
 * calls. UpdateRooms groups the incoming rooms, destroys panels for projects that no longer have
 * rooms, and creates panels for new projects the repository describes. It then rebuilds every
 * panel's rows and forces a layout pass. Init must run first, because it resolves the services and
 * the list rect that UpdateRooms uses.
 */
using System.Collections.Generic;
using DORVILIN.Relay.Bootstrap;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.UI;
using WebModels;

public class ServersListController : MonoBehaviour
{
    [SerializeField]
    private ProjectServerPanelUI _projectServerPanelUIPrefab;
    [SerializeField]
    private ServerPanelUI _serverLinePrefab;
    [SerializeField]
    private Transform _serverProjectPanelParent;
    [SerializeField]
    private HorizontalLayoutGroup _serverListHorizontalGroup;
    [SerializeField]
    private GameObject _noRoomsLabel;
    
    private RectTransform _serverListRect;
    private UserSettings _userSettings;
    private ProjectsRepository _projectsRepository;
    /// <summary>
    /// An entry stays only while the latest UpdateRooms call had at least one room for that project
    /// id.
    /// </summary>
    private readonly Dictionary<string, ProjectServerPanelUI> _projectPanels = new();

    public void Init()
    {
        _serverListRect = this._serverListHorizontalGroup.GetComponent<RectTransform>();
        _userSettings = ServiceLocator.Resolve<UserSettings>();
        _projectsRepository = ServiceLocator.Resolve<ProjectsRepository>();
        // The label starts visible because no panels exist until the first UpdateRooms call.
        this._noRoomsLabel.SetActive(true);
    }

    public void UpdateRooms(RoomModel[] roomModels, GameEnterController gameEnterController)
    {
        // Null rooms and blank project ids are skipped. Rooms for A, B, A give A→[first, third]
        // and B→[second]. Keys are the raw ids, untrimmed and compared case-sensitively.
        Dictionary<string, List<RoomModel>> roomsByProject = new Dictionary<string, List<RoomModel>>();
        for (int i = 0; i < roomModels.Length; i++)
        {
            RoomModel roomModel = roomModels[i];
            if (roomModel == null || string.IsNullOrWhiteSpace(roomModel.projectId))
                continue;

            if (!roomsByProject.TryGetValue(roomModel.projectId, out List<RoomModel> projectRooms))
            {
                projectRooms = new List<RoomModel>();
                roomsByProject[roomModel.projectId] = projectRooms;
            }
            projectRooms.Add(roomModel);
        }

        // Stale keys are collected first and removed afterwards, because changing a Dictionary
        // while enumerating it throws.
        List<string> projectsToRemove = new List<string>();
        foreach (KeyValuePair<string, ProjectServerPanelUI> panelPair in this._projectPanels)
        {
            if (!roomsByProject.ContainsKey(panelPair.Key))
                projectsToRemove.Add(panelPair.Key);
        }

        for (int i = 0; i < projectsToRemove.Count; i++)
        {
            RemoveProjectPanel(projectsToRemove[i]);
        }

        foreach (KeyValuePair<string, List<RoomModel>> pair in roomsByProject)
        {
            string projectId = pair.Key;
            List<RoomModel> projectRooms = pair.Value;

            if (!this._projectPanels.TryGetValue(projectId, out ProjectServerPanelUI projectPanel))
            {
                // A project with rooms but no description in the repository gets no panel, and its
                // rooms are skipped for this call. The next call tries again.
                if (!this._projectsRepository.TryGet(projectId, out ProjectDescription projectDescription) ||
                    projectDescription == null)
                {
                    continue;
                }

                projectPanel = Instantiate(this._projectServerPanelUIPrefab, this._serverProjectPanelParent, false);
                projectPanel.InitData(projectDescription, this._serverLinePrefab, null, this._userSettings.IsEnglish());
                this._projectPanels[projectId] = projectPanel;
            }

            // Rows are rebuilt from scratch on every call rather than compared with the previous
            // ones.
            projectPanel.RemoveServerLines();

            for (int i = 0; i < projectRooms.Count; i++)
            {
                RoomModel roomModel = projectRooms[i];
                // A room with no download URL for the running platform gets no row, but its
                // project panel stays.
                DownloadRoomUrl urlModel = roomModel.GetDownloadURLForCurrentPlatform();
                if (urlModel == null)
                    continue;

                // The DTO is declared inside the loop, so each button's lambda captures its own
                // room's data rather than the last iteration's.
                RoomServerRequestDTO closureDTO = new RoomServerRequestDTO()
                {
                    serverRequestEnum = ServerRequestEnum.JoinButton,
                    projectId = roomModel.projectId,
                    roomName = roomModel.roomName,
                    downloadUrl = urlModel.downloadURL,
                    filesize = urlModel.fileSize,
                    joinCode = roomModel.relayCode
                };

                projectPanel.AddServerLine(roomModel, () =>
                {
                    gameEnterController.StartJoin(closureDTO);
                });
            }

            projectPanel.ReloadLayout();
        }

        // The label follows the panel count, so a panel left with zero rows still hides it.
        this._noRoomsLabel.SetActive(this._projectPanels.Count == 0);
        // Forcing an immediate rebuild gives the list correct sizes in this frame instead of the
        // next one.
        LayoutRebuilder.MarkLayoutForRebuild(this._serverListRect);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._serverListRect);
    }

    private void RemoveProjectPanel(string projectId)
    {
        if (!this._projectPanels.TryGetValue(projectId, out ProjectServerPanelUI serverProjectPanelUI))
            return;

        // Unity destroys the object at the end of the frame. Removing the key now keeps the map
        // free of panels that are about to vanish.
        Destroy(serverProjectPanelUI.gameObject);
        this._projectPanels.Remove(projectId);
    }

    private void OnDestroy()
    {
        foreach (ProjectServerPanelUI projectPanelUI in this._projectPanels.Values)
        {
            // Unity's overloaded null check treats already destroyed panels as null, so they are
            // skipped here.
            if (projectPanelUI != null && projectPanelUI.gameObject != null)
            {
                Destroy(projectPanelUI.gameObject);
            }
        }
        this._projectPanels.Clear();
    }
}
