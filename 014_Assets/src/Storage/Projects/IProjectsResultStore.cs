using System.Collections.Generic;

// Holds the ids and total count of the last projects query a view shows.
public interface IProjectsResultStore
{
    IReadOnlyList<string> ProjectIds { get; }
    int TotalCount { get; }
    /// <summary>
    /// SetResult replaces what ProjectIds and TotalCount report; ClearData drops it.
    /// </summary>
    void SetResult(ProjectQueryResult result);
    void ClearData();
}
