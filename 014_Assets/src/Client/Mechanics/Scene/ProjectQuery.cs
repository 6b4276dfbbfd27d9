/*
 * Describes one page of a project search and its result, clamping paging values so the offset
 * never goes negative.
 */
using System;

[Serializable]
public struct ProjectQuery
{
    public string SearchText;
    public ProjectSortType SortType;
    public int Limit;
    public int Page;
    public ProjectKind Kind;

    /// <summary>
    /// Page 2 with Limit 20 gives 40. The clamps also cover a default struct, where Limit is 0 and
    /// the offset becomes Page times one.
    /// </summary>
    public int Offset => Math.Max(0, Page) * Math.Max(1, Limit);

    public ProjectQuery(string searchText, ProjectSortType sortType, int limit, int page)
    {
        SearchText = searchText;
        SortType = sortType;
        Limit = Math.Max(1, limit);
        Page = Math.Max(0, page);
        Kind = ProjectKind.All;
    }

    public ProjectQuery(string searchText, ProjectSortType sortType, int limit, int page, ProjectKind kind)
    {
        SearchText = searchText;
        SortType = sortType;
        Limit = Math.Max(1, limit);
        Page = Math.Max(0, page);
        Kind = kind;
    }
}

[Serializable]
public struct ProjectQueryResult
{
    public string[] ProjectIds;
    public int TotalCount;

    public ProjectQueryResult(string[] ids, int total)
    {
        // Null ids become an empty array, and a negative total becomes zero.
        ProjectIds = ids ?? Array.Empty<string>();
        TotalCount = Math.Max(0, total);
    }
}
