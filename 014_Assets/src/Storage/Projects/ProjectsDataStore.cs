/*
 * Holds the latest project query result, its id list and total count, and raises DataUpdated after
 * every change.
 */
using System;
using System.Collections.Generic;

public class ProjectsDataStore : IServiceEntry, IProjectsResultStore
{
    private List<string> _projectIds = new List<string>();

    public event Action<ProjectsDataStore> DataUpdated;

    public IReadOnlyList<string> ProjectIds => _projectIds;
    public int TotalCount { get; private set; }

    /// <summary>
    /// Copies the ids into a new list, with null giving an empty one; TotalCount is taken as given,
    /// not counted.
    /// </summary>
    public void SetResult(ProjectQueryResult result)
    {
        _projectIds = result.ProjectIds != null
            ? new List<string>(result.ProjectIds)
            : new List<string>();

        TotalCount = result.TotalCount;
        DataUpdated?.Invoke(this);
    }

    public void ClearData()
    {
        _projectIds.Clear();
        TotalCount = 0;
        DataUpdated?.Invoke(this);
    }

    /// <summary>
    /// Drops every DataUpdated subscriber; data stays.
    /// </summary>
    public void ClearEvents()
    {
        DataUpdated = null;
    }
}
