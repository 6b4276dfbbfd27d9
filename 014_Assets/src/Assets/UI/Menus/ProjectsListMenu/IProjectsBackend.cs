using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

// Where the hub's projects come from: a page for a query, one project by id, several by ids.
public interface IProjectsBackend
{
    UniTask<ProjectsLoadingBackend.PagedProjects> GetProjectsPage(ProjectQuery q, bool includeLikes, CancellationToken token);
    UniTask<WebModels.Project> GetProjectById(string projectId, CancellationToken token);
    UniTask<WebModels.Project[]> GetProjectsByIds(IReadOnlyList<string> projectIds, CancellationToken token);
}
