/*
 * Holds launch state for the whole app as a service: the project to open, the pending launch
 * command, scene-transfer and focus flags, and one integer result per state type. Init connects
 * deep links and the optional file listener to HandleLaunchCommand, and GoToProject and
 * SetTargetProjectId also feed it. HandleLaunchCommand stores a normalized copy of each command
 * and passes it to ProjectTargetService when that service resolves. Dispose removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppState : IServiceEntry
{
    public string ProjectIDToLaunch = "";
    public string HostPrivateKey = "";

    public bool isSceneTransferProcessed = true;
    
    private ProjectDescription _currentProjectDescription;
    /// <summary>
    /// Keyed by state type; GetStateResult returns -100 when the type is null or has no entry, so
    /// -100 means no stored result.
    /// </summary>
    private readonly Dictionary<Type, int> _stateResult = new Dictionary<Type, int>();

    public bool isLaunchArgRead;
    public bool isCurrentProjectFocusProcessed = false;
    public bool canBeFocused = false;
    public PlayType LastPlayType;

    public ProjectLaunchCommand PendingLaunchCommand;
    public string Version { get; private set; }

    public ProjectDescription СurrentProjectDescription
    {
        get { return _currentProjectDescription; }
        set { _currentProjectDescription = value; }
    }

    private bool _isInited;
    private FileListener _fileListener;

    public void Init(string version)
    {
        // Repeated Init calls return here, so the handlers are subscribed only once.
        if (_isInited)
            return;

        Version = version;
        isSceneTransferProcessed = true;
        _isInited = true;

        // The file listener is optional; if it is not registered, launch commands arrive only
        // through deep links and direct calls.
        if (ServiceLocator.TryResolve(out FileListener fileListener) && fileListener != null)
        {
            _fileListener = fileListener;
            _fileListener.OnLaunchCommandReceived += HandleLaunchCommand;
        }

        Application.deepLinkActivated += OnDeepLinkActivated;
    }

    private void OnDeepLinkActivated(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return;

        if (!ProjectLaunchParser.TryParseFromRaw(url, out var command) || command == null)
            return;

        HandleLaunchCommand(command);
    }

    public void GoToProject(string projectID)
    {
        var normalized = ProjectLaunchParser.NormalizeProjectId(projectID);
        if (string.IsNullOrWhiteSpace(normalized))
            return;

        HandleLaunchCommand(ProjectLaunchCommand.CreateLegacy(normalized, true));
    }

    public void HandleLaunchCommand(ProjectLaunchCommand command)
    {
        if (command == null)
            return;

        // Working on a clone leaves the caller's command unchanged while the stored copy gets the
        // normalized ProjectId.
        var normalizedCommand = command.Clone();
        if (!string.IsNullOrWhiteSpace(normalizedCommand.ProjectId))
            normalizedCommand.ProjectId = ProjectLaunchParser.NormalizeProjectId(normalizedCommand.ProjectId);

        PendingLaunchCommand = normalizedCommand;

        // A blank ProjectId keeps the earlier ProjectIDToLaunch instead of clearing it.
        if (!string.IsNullOrWhiteSpace(normalizedCommand.ProjectId))
            ProjectIDToLaunch = normalizedCommand.ProjectId;

        isCurrentProjectFocusProcessed = false;

        if (ServiceLocator.TryResolve(out ProjectTargetService projectTargetService) && projectTargetService != null)
        {
            // Both branches forward the command; canBeFocused only decides whether
            // isSceneTransferProcessed ends up true or false.
            if (canBeFocused)
            {
                isSceneTransferProcessed = true;
                projectTargetService.SetExternalLaunchCommand(normalizedCommand);
            }
            else
            {
                isSceneTransferProcessed = false;
                projectTargetService.SetExternalLaunchCommand(normalizedCommand);
            }
        }
        else
        {
            // Without the target service, the command stays only in PendingLaunchCommand and the
            // scene transfer is marked unprocessed.
            isSceneTransferProcessed = false;
        }
    }

    public void SetTargetProjectId(string projectID)
    {
        GoToProject(projectID);
    }

    public void SetStateResult(Type stateType, int result)
    {
        if (stateType == null)
            return;
        // A later call for the same type overwrites the earlier result.
        _stateResult[stateType] = result;
    }

    public int GetStateResult(Type stateType)
    {
        if (stateType == null)
            return -100;

        if (!_stateResult.TryGetValue(stateType, out var result))
            return -100;
        return result;
    }

    public void Dispose()
    {
        Application.deepLinkActivated -= OnDeepLinkActivated;

        if (_fileListener != null)
        {
            _fileListener.OnLaunchCommandReceived -= HandleLaunchCommand;
            _fileListener = null;
        }
    }
}
