/// <summary>Carries the project the user left the model scene from back to the hub, which refocuses it in the graph once the graph is built.</summary>
public static class HubReturnContext
{
    private static string _pendingProjectId;

    public static void Request(string projectId) => _pendingProjectId = string.IsNullOrWhiteSpace(projectId) ? null : projectId;

    public static void ApplyIfPending()
    {
        string id = _pendingProjectId;
        if (id == null || !ServiceLocator.TryResolve<ProjectsHubManager>(out var manager) || manager == null) return;
        _pendingProjectId = null;
        manager.TryFocusProjectExternal(id);
    }
}
