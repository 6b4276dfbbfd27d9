/*
 * Keeps an ordered list of project ids and a total count, and raises DataUpdated after every
 * change to them. A change is a full replacement from a query result, a clear, or a single insert.
 * ClearEvents drops every subscriber at once.
 */
using System;
using System.Collections.Generic;

public class GraphProjectsDataStore : IServiceEntry
{
    private List<string> _projectIds = new List<string>();

    public event Action<GraphProjectsDataStore> DataUpdated;

    public IReadOnlyList<string> ProjectIds => _projectIds;
    public int TotalCount { get; private set; }

    public void SetResult(ProjectQueryResult result)
    {
        // The incoming ids are copied into a new list, so later edits to result.ProjectIds do not
        // reach the store. A null list becomes an empty one.
        _projectIds = result.ProjectIds != null
            ? new List<string>(result.ProjectIds)
            : new List<string>();
        TotalCount = result.TotalCount;
        DataUpdated?.Invoke(this);
    }

    public void ClearData()
    {
        // The current list is cleared in place, so a reference taken earlier from ProjectIds also
        // reads empty. SetResult instead swaps in a new list object.
        _projectIds.Clear();
        TotalCount = 0;
        DataUpdated?.Invoke(this);
    }

    public bool EnsureContains(string projectId, bool preferFront)
    {
        if (string.IsNullOrWhiteSpace(projectId))
            return false;

        projectId = projectId.Trim();
        // The id is trimmed before an ordinal comparison, so " a" matches a stored "a" but "A"
        // does not.
        for (int i = 0; i < _projectIds.Count; i++)
        {
            if (string.Equals(_projectIds[i], projectId, StringComparison.Ordinal))
                return false;
        }

        if (preferFront)
        {
            _projectIds.Insert(0, projectId);
        }
        else
        {
            _projectIds.Add(projectId);
        }

        // TotalCount never drops below the list length. With TotalCount 10 and 3 ids, an insert
        // leaves it at 10. After ClearData, where it is 0, an insert makes it 1.
        TotalCount = Math.Max(TotalCount, _projectIds.Count);
        DataUpdated?.Invoke(this);
        return true;
    }

    public void ClearEvents()
    {
        DataUpdated = null;
    }
}
