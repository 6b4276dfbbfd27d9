/*
 * Decides what a project's model gallery opens with. A gallery the project declares is used first.
 * Otherwise, outside WebGL and only when the config enables the fallback, testing items come from
 * either a local folder of .fbx/.glb/.gltf files or a configured list of remote URLs, depending on
 * the config's testing mode. Either way the resulting ModelOpenRequest carries the config's menu
 * mode and gallery loading mode. The config is resolved lazily from the ServiceLocator, but the
 * declared-project path reads it without resolving it, so Init should run first.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ModelSourceResolver : IServiceEntry
{
    /// <summary>
    /// Compared against Path.GetExtension case-insensitively, so "Chair.FBX" passes while ".obj" or
    /// a file with no extension does not.
    /// </summary>
    private static readonly string[] SupportedModelExtensions =
    {
        ".fbx",
        ".glb",
        ".gltf"
    };

    private GameGeneralConfig _gameGeneralConfig;

    public void Init()
    {
        EnsureConfig();
    }

    public bool CanOpenGallery(ProjectDescription project)
    {
        return TryBuildGalleryRequest(project, out _);
    }

    /// <summary>
    /// Declared items are counted first, so a project declaring 3 returns 3 even when
    /// includeTestingFallback is false. Otherwise the result is 0 unless the fallback is requested,
    /// the runtime is not WebGL and the config enables it. Only then is the testing list built just
    /// to count it, which in Local mode lists the folder on disk.
    /// </summary>
    public int GetGalleryItemCount(
        ProjectDescription project,
        bool includeTestingFallback)
    {
        if (project != null &&
            project.TryGetModelGalleryItems(out var declaredItems)
            && declaredItems != null
            && declaredItems.Count > 0)
            return declaredItems.Count;

        if (!includeTestingFallback)
            return 0;

        EnsureConfig();

        if (IsWebGLRuntime())
            return 0;

        if (_gameGeneralConfig == null ||
            !_gameGeneralConfig.modelTestingUseAsFallbackWhenProjectHasNoModels)
            return 0;

        return BuildTestingGalleryItems().Count;
    }

    /// <summary>
    /// Returns true with a request for the project's declared gallery if it has one. Otherwise it
    /// tries the testing fallback, which needs a non-WebGL runtime, the fallback flag and at least
    /// one testing item. In mode Off the item list is empty, so the method returns false before
    /// ResolveTestingSourceKind could yield None.
    /// </summary>
    public bool TryBuildGalleryRequest(
        ProjectDescription project,
        out ModelOpenRequest request)
    {
        request = null;
        if (TryBuildDeclaredProjectRequest(project, out request))
            return true;

        EnsureConfig();
        if (IsWebGLRuntime())
            return false;

        if (!_gameGeneralConfig.modelTestingUseAsFallbackWhenProjectHasNoModels)
            return false;

        var items = BuildTestingGalleryItems();
        if (items.Count <= 0)
            return false;

        // When a project is given, the base request keeps its id, titles and link, so the testing
        // items appear under that project.
        request =
            CreateBaseRequest(project, ResolveTestingSourceKind());
        request.OpenGallery = true;
        request.GalleryItems = items;

        // Titles are filled only when blank, so a project's own titles are kept; with no project,
        // both titles become the mode's testing title.
        if (string.IsNullOrWhiteSpace(request.ProjectTitleEn))
            request.ProjectTitleEn = GetTestingTitle();

        if (string.IsNullOrWhiteSpace(request.ProjectTitleRu))
            request.ProjectTitleRu = GetTestingTitle();

        return true;
    }

    public List<ModelGalleryItemSource> BuildTestingGalleryItems()
    {
        EnsureConfig();

        var result = new List<ModelGalleryItemSource>();

        switch (_gameGeneralConfig.modelTestingMode)
        {
            case ModelTestingMode.Local:
                BuildLocalTestingItems(result);
                break;

            case ModelTestingMode.Web:
                BuildWebTestingItems(result);
                break;

            case ModelTestingMode.Off:
            default:
                break;
        }

        return result;
    }

    /// <summary>
    /// Only the top level of the folder is scanned. The Id is the file name without its extension,
    /// so "rock.fbx" and "rock.glb" in the same folder both get Id "rock".
    /// </summary>
    private void BuildLocalTestingItems(List<ModelGalleryItemSource> result)
    {
        var path = _gameGeneralConfig.GetModelTestingLocalFolderAbsolute();
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return;

        var files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

        for (var i = 0; i < files.Length; i++)
        {
            if (!IsSupportedModelFile(files[i]))
                continue;

            result.Add(new ModelGalleryItemSource
            {
                Id = Path.GetFileNameWithoutExtension(files[i]),
                LocalFallbackPath = files[i],
                RemoteUrl = null
            });
        }
    }

    /// <summary>
    /// Entries that are null or have a blank RemoteUrl are skipped, and a blank Id is replaced by a
    /// name taken from the URL.
    /// </summary>
    private void BuildWebTestingItems(List<ModelGalleryItemSource> result)
    {
        if (_gameGeneralConfig.modelTestingRemoteItems == null)
            return;

        for (var i = 0; i < _gameGeneralConfig.modelTestingRemoteItems.Count; i++)
        {
            var item = _gameGeneralConfig.modelTestingRemoteItems[i];
            if (item == null ||
                string.IsNullOrWhiteSpace(item.RemoteUrl))
                continue;

            result.Add(new ModelGalleryItemSource
            {
                Id = string.IsNullOrWhiteSpace(item.Id)
                    ? GetNameFromUrl(item.RemoteUrl)
                    : item.Id,
                RemoteUrl = item.RemoteUrl,
                LocalFallbackPath = null
            });
        }
    }

    /// <summary>
    /// Reads config fields without calling EnsureConfig, so it relies on the config having been
    /// resolved earlier. After the project builds its request, local fallbacks are switched off.
    /// </summary>
    private bool TryBuildDeclaredProjectRequest(
        ProjectDescription project,
        out ModelOpenRequest request)
    {
        request = null;
        if (project == null)
            return false;

        if (!project.TryBuildDeclaredGalleryRequest(
                out request,
                _gameGeneralConfig.modelTestingGalleryLoadingMode,
                preferLocalFallbacksForTesting: false))
            return false;

        // Testing menu / loading configuration should apply to declared galleries too.
        request.MenuMode = _gameGeneralConfig.modelTestingMenuMode;
        request.GalleryLoadingMode = _gameGeneralConfig.modelTestingGalleryLoadingMode;
        request.PreferLocalFallbacksForTesting = false;
        return true;
    }

    private ModelOpenRequest CreateBaseRequest(
        ProjectDescription project,
        ModelSourceKind sourceKind)
    {
        // Uses the id "model-testing" when the project is null or its ProjectID is blank; without
        // a project, the titles and link stay null.
        return new ModelOpenRequest
        {
            ProjectId = project != null && !string.IsNullOrWhiteSpace(project.ProjectID)
                ? project.ProjectID
                : "model-testing",
            ProjectTitleRu = project != null ? project.ProjectTitleRu : null,
            ProjectTitleEn = project != null ? project.ProjectTitleEn : null,
            ProjectLink = project != null ? project.PortfolioLink : null,
            OpenGallery = true,
            SourceKind = sourceKind,
            MenuMode = _gameGeneralConfig.modelTestingMenuMode,
            GalleryLoadingMode =
                _gameGeneralConfig.modelTestingGalleryLoadingMode,
            PreferLocalFallbacksForTesting = false,
            GalleryItems = new List<ModelGalleryItemSource>()
        };
    }

    private ModelSourceKind ResolveTestingSourceKind()
    {
        switch (_gameGeneralConfig.modelTestingMode)
        {
            case ModelTestingMode.Local:
                return ModelSourceKind.LocalFile;

            case ModelTestingMode.Web:
                return ModelSourceKind.RemoteUrl;

            case ModelTestingMode.Off:
            default:
                return ModelSourceKind.None;
        }
    }

    private string GetTestingTitle()
    {
        switch (_gameGeneralConfig.modelTestingMode)
        {
            case ModelTestingMode.Local:
                return "Local Model Testing";

            case ModelTestingMode.Web:
                return "Web Model Testing";

            case ModelTestingMode.Off:
            default:
                return "Model Testing";
        }
    }

    private bool IsSupportedModelFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        var ext = Path.GetExtension(path);
        if (string.IsNullOrWhiteSpace(ext))
            return false;

        for (var i = 0; i < SupportedModelExtensions.Length; i++)
        {
            if (string.Equals(
                    ext,
                    SupportedModelExtensions[i],
                    StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// For an absolute URL only the path part is used, so a path ending in /models/chair.glb
    /// followed by a query string yields "chair". A string that does not parse as an absolute URI
    /// goes straight to Path.GetFileNameWithoutExtension, and "Model" is returned when neither
    /// gives a name.
    /// </summary>
    private string GetNameFromUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return "Model";

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            var name = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
            if (!string.IsNullOrWhiteSpace(name))
                return name;
        }

        var fileName = Path.GetFileNameWithoutExtension(url);
        if (!string.IsNullOrWhiteSpace(fileName))
            return fileName;

        return "Model";
    }

    private void EnsureConfig()
    {
        if (_gameGeneralConfig == null)
            _gameGeneralConfig = ServiceLocator.Resolve<GameGeneralConfig>();
    }

    /// <summary>
    /// Returns false when no config could be resolved, so a missing config counts as a non-WebGL
    /// runtime.
    /// </summary>
    private bool IsWebGLRuntime()
    {
        EnsureConfig();

        return _gameGeneralConfig != null &&
               _gameGeneralConfig.IsWebGLRuntime();
    }
}
