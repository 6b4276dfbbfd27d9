/*
 * Turns launch input (command-line arguments, JSON, a URI, a model file path or a bare project id)
 * into a ProjectLaunchCommand. ParseFromArgs and TryParseFromRaw are the entry points. Each
 * collects raw strings and hands them to BuildCommand, which normalizes the project id and model
 * path, infers the launch mode and returns null when that mode lacks the ids it needs.
 * TryParseFromRaw tries its formats in a fixed order: JSON, URI, model path, then project id. The
 * editor mode is checked separately after BuildCommand to set OpenEditor, because ParseLaunchMode
 * maps it onto another mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ProjectLaunchParser
{
    /// <summary>
    /// Compared ignoring case, so ".FBX" matches; LooksLikeModelPath is the only reader of this
    /// set.
    /// </summary>
    private static readonly HashSet<string> KnownModelExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".fbx", ".obj", ".glb", ".gltf", ".stl", ".ply", ".3mf", ".dae", ".3ds", ".blend", ".x", ".x3d", ".off", ".pmx", ".md2", ".md3", ".dxf"
    };

    public static ProjectLaunchCommand ParseFromArgs(string[] args)
    {
        // Null or empty arguments return null, the same result as arguments that carry no launch
        // values.
        if (args == null || args.Length == 0)
            return null;

        string projectId = null;
        string mode = null;
        string modelId = null;
        string modelPath = null;
        string menu = null;
        string galleryLoading = null;
        bool preferLocalFallbacksForTesting = true;

        // Flags are matched exactly and case-sensitively. Unknown tokens are skipped, and a flag
        // given as the last token is ignored because no value follows it.
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if (string.IsNullOrWhiteSpace(arg))
                continue;

            switch (arg)
            {
                case "--projectId":
                    // The pre-increment consumes the value token so it is never examined as a
                    // flag. For "--projectId --mode x" the project id becomes "--mode", and x is
                    // then skipped as unknown.
                    if (i + 1 < args.Length) projectId = args[++i];
                    break;
                case "--mode":
                    if (i + 1 < args.Length) mode = args[++i];
                    break;
                case "--modelId":
                    if (i + 1 < args.Length) modelId = args[++i];
                    break;
                case "--modelPath":
                    if (i + 1 < args.Length) modelPath = args[++i];
                    break;
                case "--menu":
                    if (i + 1 < args.Length) menu = args[++i];
                    break;
                case "--galleryLoading":
                    if (i + 1 < args.Length) galleryLoading = args[++i];
                    break;
                case "--preferLocalFallbacks":
                    // The value token is consumed even when it is neither "true" nor "false"; in
                    // that case the default of true stays in place.
                    if (i + 1 < args.Length && bool.TryParse(args[++i], out bool parsed))
                        preferLocalFallbacksForTesting = parsed;
                    break;
            }
        }

        // Menu, gallery loading or the fallback flag on their own do not make a command; at least
        // one of these four values must be present.
        if (string.IsNullOrWhiteSpace(projectId)
            && string.IsNullOrWhiteSpace(mode)
            && string.IsNullOrWhiteSpace(modelId)
            && string.IsNullOrWhiteSpace(modelPath))
        {
            return null;
        }

        var cmd = BuildCommand(
            projectId,
            mode,
            modelId,
            modelPath,
            menu,
            galleryLoading,
            preferLocalFallbacksForTesting,
            null,
            true
        );
        // ParseLaunchMode turns "editor" into SingleModel or LegacyProjectFocus, so the editor
        // flag has to be set here on the built command.
        if (cmd != null && IsEditorMode(mode)) cmd.OpenEditor = true;
        return cmd;
    }

    private static bool IsEditorMode(string rawMode)
    {
        // Surrounding spaces and letter case are ignored, so " ModelEditor " counts.
        var m = (rawMode ?? string.Empty).Trim().ToLowerInvariant();
        return m == "editor" || m == "modeleditor";
    }

    public static bool TryParseFromRaw(string raw, out ProjectLaunchCommand command)
    {
        command = null;

        if (string.IsNullOrWhiteSpace(raw))
            return false;

        raw = raw.Trim();

        // Any input starting with "{" ends here even when the JSON fails, so it is never tried as
        // a URI, path or project id.
        if (TryParseJson(raw, out command) || raw.StartsWith("{", StringComparison.Ordinal))
            return command != null;

        if (TryParseUri(raw, out command))
            return command != null;

        // Input such as "./models/a.fbx" opens as an external single model with the default menu
        // and on-demand loading.
        if (LooksLikeModelPath(raw))
        {
            command = new ProjectLaunchCommand
            {
                Mode = ProjectLaunchMode.SingleModel,
                ModelPath = raw,
                IsExternal = true,
                MenuMode = ModelSceneMenuMode.Default,
                GalleryLoadingMode = GalleryLoadingMode.LoadOnDemand,
                PreferLocalFallbacksForTesting = true
            };

            return true;
        }

        // This is the last resort: any remaining text becomes a legacy project id made of its
        // final segment. A bare file name like "a.fbx" fails LooksLikeModelPath and so arrives
        // here as project id "a.fbx".
        string normalizedProjectId = NormalizeProjectId(raw);
        if (!string.IsNullOrWhiteSpace(normalizedProjectId))
        {
            command = ProjectLaunchCommand.CreateLegacy(normalizedProjectId, true);
            return true;
        }

        return false;
    }

    public static string NormalizeProjectId(string projectIdOrUrl)
    {
        // Blank input gives an empty string rather than null, which keeps the blank checks in
        // BuildCommand simple.
        if (string.IsNullOrWhiteSpace(projectIdOrUrl))
            return string.Empty;

        string clean = projectIdOrUrl.Trim();

        // The query is cut before the fragment, so for "site/p/abc123/?x=1#top" both go, leaving
        // "site/p/abc123/".
        int queryIndex = clean.IndexOf('?');
        if (queryIndex >= 0) clean = clean.Substring(0, queryIndex);

        int fragmentIndex = clean.IndexOf('#');
        if (fragmentIndex >= 0) clean = clean.Substring(0, fragmentIndex);

        clean = clean.Trim().Trim('/').Trim('\\');
        // A string made only of slashes is empty at this point and yields an empty id.
        if (string.IsNullOrWhiteSpace(clean))
            return string.Empty;

        string[] parts = clean.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return string.Empty;

        return parts[parts.Length - 1].Trim();
    }

    private static bool TryParseJson(string raw, out ProjectLaunchCommand command)
    {
        command = null;

        // Only text starting with "{" is treated as JSON; TryParseFromRaw has already trimmed the
        // input.
        if (!raw.StartsWith("{", StringComparison.Ordinal))
            return false;

        try
        {
            // JsonUtility matches JSON keys to the lower-case field names of JsonLaunchPayload and
            // ignores keys it does not know.
            var payload = JsonUtility.FromJson<JsonLaunchPayload>(raw);
            if (payload == null)
                return false;

            var galleryItems = new List<ModelGalleryItemSource>();
            if (payload.galleryItems != null)
            {
                for (int i = 0; i < payload.galleryItems.Length; i++)
                {
                    JsonGalleryItemPayload item = payload.galleryItems[i];
                    // Null array entries are skipped, and each item is copied field by field into
                    // a ModelGalleryItemSource.
                    if (item == null) continue;

                    galleryItems.Add(new ModelGalleryItemSource
                    {
                        Id = item.id,
                        RemoteUrl = item.remoteUrl,
                        LocalFallbackPath = item.localFallbackPath
                    });
                }
            }

            // The args and URI paths pass null here, so only JSON can supply gallery items and so
            // infer ModelsGallery from items when no mode is given.
            command = BuildCommand(
                payload.projectId,
                payload.mode,
                payload.modelId,
                payload.modelPath,
                payload.menu,
                payload.galleryLoading,
                payload.preferLocalFallbacksForTesting,
                galleryItems,
                true
            );
            if (command != null && IsEditorMode(payload.mode)) command.OpenEditor = true;
            return command != null;
        }
        catch
        {
            // Malformed JSON, or any other exception, is reported as a plain false with command
            // left null.
            return false;
        }
    }

    private static bool TryParseUri(string raw, out ProjectLaunchCommand command)
    {
        command = null;

        // Relative text and anything Uri cannot parse as absolute fail here.
        if (!Uri.TryCreate(raw, UriKind.Absolute, out Uri uri))
            return false;

        string scheme = (uri.Scheme ?? string.Empty).ToLowerInvariant();

        // For file, http and https only a model link is accepted; these schemes never become
        // project ids inside this method.
        if (scheme == "file" || scheme == "http" || scheme == "https")
        {
            if (LooksLikeModelPath(raw))
            {
                command = new ProjectLaunchCommand
                {
                    Mode = ProjectLaunchMode.SingleModel,
                    ModelPath = raw,
                    IsExternal = true,
                    MenuMode = ModelSceneMenuMode.Default,
                    GalleryLoadingMode = GalleryLoadingMode.LoadOnDemand,
                    PreferLocalFallbacksForTesting = true
                };

                return true;
            }

            return false;
        }

        // Any other scheme, such as an app link, is read through its query string.
        Dictionary<string, string> query = ParseQuery(uri.Query);

        string projectId = GetValue(query, "projectId");
        string mode = GetValue(query, "mode");
        string modelId = GetValue(query, "modelId");
        string modelPath = GetValue(query, "modelPath");
        string menu = GetValue(query, "menu");
        string galleryLoading = GetValue(query, "galleryLoading");
        // Any value other than "false", in any letter case, keeps fallbacks on; a missing key also
        // keeps them on.
        bool preferLocalFallbacksForTesting = !string.Equals(
            GetValue(query, "preferLocalFallbacks"),
            "false",
            StringComparison.OrdinalIgnoreCase
        );

        string host = uri.Host ?? string.Empty;
        string path = uri.AbsolutePath ?? string.Empty;
        bool isLaunchMode = (host + path).Trim('/').StartsWith("open", StringComparison.OrdinalIgnoreCase)
                            || !string.IsNullOrWhiteSpace(mode)
                            || !string.IsNullOrWhiteSpace(modelId)
                            || !string.IsNullOrWhiteSpace(modelPath);

        if (isLaunchMode)
        {
            command = BuildCommand(
                projectId,
                mode,
                modelId,
                modelPath,
                menu,
                galleryLoading,
                preferLocalFallbacksForTesting,
                null,
                true
            );
            if (command != null && IsEditorMode(mode)) command.OpenEditor = true;

            return command != null;
        }

        string legacyProjectId = !string.IsNullOrWhiteSpace(host)
            ? host
            : NormalizeProjectId(path);

        if (!string.IsNullOrWhiteSpace(legacyProjectId))
        {
            command = ProjectLaunchCommand.CreateLegacy(legacyProjectId, true);
            return true;
        }

        return false;
    }

    private static ProjectLaunchCommand BuildCommand(
        string projectId,
        string mode,
        string modelId,
        string modelPath,
        string menu,
        string galleryLoading,
        bool preferLocalFallbacksForTesting,
        List<ModelGalleryItemSource> galleryItems,
        bool isExternal)
    {
        // Normalizing here means a full URL passed as the project id is cut to its last segment,
        // whichever entry point supplied it.
        projectId = NormalizeProjectId(projectId);
        modelPath = NormalizeModelPath(modelPath);

        // The mode comes first from the raw string and then from which ids are present; see
        // ParseLaunchMode.
        ProjectLaunchMode parsedMode = ParseLaunchMode(mode, modelId, modelPath, galleryItems);
        ModelSceneMenuMode parsedMenu = ParseMenuMode(menu);
        GalleryLoadingMode parsedGalleryLoading = ParseGalleryLoadingMode(galleryLoading);

        // Legacy focus keeps only the project id and display settings; model id, model path and
        // gallery items are dropped.
        if (parsedMode == ProjectLaunchMode.LegacyProjectFocus)
        {
            if (string.IsNullOrWhiteSpace(projectId))
                return null;

            return new ProjectLaunchCommand
            {
                ProjectId = projectId,
                Mode = ProjectLaunchMode.LegacyProjectFocus,
                IsExternal = isExternal,
                MenuMode = parsedMenu,
                GalleryLoadingMode = parsedGalleryLoading,
                PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting
            };
        }

        if (parsedMode == ProjectLaunchMode.ModelsGallery)
        {
            // A gallery needs either a project to read from or explicit items; with neither, the
            // command is null.
            if (string.IsNullOrWhiteSpace(projectId) && (galleryItems == null || galleryItems.Count == 0))
                return null;

            return new ProjectLaunchCommand
            {
                ProjectId = projectId,
                Mode = ProjectLaunchMode.ModelsGallery,
                IsExternal = isExternal,
                MenuMode = parsedMenu,
                GalleryLoadingMode = parsedGalleryLoading,
                PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting,
                GalleryItems = CloneItems(galleryItems)
            };
        }

        if (parsedMode == ProjectLaunchMode.SingleModel)
        {
            // Any one of project id, model id or model path is enough for a single model.
            if (string.IsNullOrWhiteSpace(projectId) && string.IsNullOrWhiteSpace(modelId) && string.IsNullOrWhiteSpace(modelPath))
                return null;

            return new ProjectLaunchCommand
            {
                ProjectId = projectId,
                Mode = ProjectLaunchMode.SingleModel,
                ModelId = modelId,
                ModelPath = modelPath,
                IsExternal = isExternal,
                MenuMode = parsedMenu,
                GalleryLoadingMode = parsedGalleryLoading,
                PreferLocalFallbacksForTesting = preferLocalFallbacksForTesting,
                GalleryItems = CloneItems(galleryItems)
            };
        }

        return null;
    }

    private static List<ModelGalleryItemSource> CloneItems(List<ModelGalleryItemSource> galleryItems)
    {
        // Always returns a new list, empty for null input, with null entries dropped.
        var list = new List<ModelGalleryItemSource>();

        if (galleryItems == null)
            return list;

        for (int i = 0; i < galleryItems.Count; i++)
        {
            ModelGalleryItemSource item = galleryItems[i];
            if (item == null) continue;

            list.Add(item.Clone());
        }

        return list;
    }

    private static ProjectLaunchMode ParseLaunchMode(
        string rawMode,
        string modelId,
        string modelPath,
        List<ModelGalleryItemSource> galleryItems)
    {
        string lower = (rawMode ?? string.Empty).Trim().ToLowerInvariant();
        // With no mode, the ids decide: gallery items win, then a model id or path, and otherwise
        // legacy focus. For example, only a modelPath gives SingleModel.
        if (string.IsNullOrWhiteSpace(lower))
        {
            if (galleryItems != null && galleryItems.Count > 0)
                return ProjectLaunchMode.ModelsGallery;

            if (!string.IsNullOrWhiteSpace(modelId) || !string.IsNullOrWhiteSpace(modelPath))
                return ProjectLaunchMode.SingleModel;

            return ProjectLaunchMode.LegacyProjectFocus;
        }

        if (lower == "models" || lower == "gallery" || lower == "modelgallery")
            return ProjectLaunchMode.ModelsGallery;

        if (lower == "model" || lower == "singlemodel")
            return ProjectLaunchMode.SingleModel;

        // "editor" without a model id or path falls to legacy focus below, which then needs a
        // project id.
        if ((lower == "editor" || lower == "modeleditor") && (!string.IsNullOrWhiteSpace(modelId) || !string.IsNullOrWhiteSpace(modelPath)))
            return ProjectLaunchMode.SingleModel;

        // Unknown mode words also fall back to legacy focus rather than failing.
        return ProjectLaunchMode.LegacyProjectFocus;
    }

    private static ModelSceneMenuMode ParseMenuMode(string rawMenu)
    {
        // "small" is a synonym of "compact" and "none" of "hidden"; anything else, including
        // blank, gives Default.
        switch ((rawMenu ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "full": return ModelSceneMenuMode.Full;
            case "compact":
            case "small": return ModelSceneMenuMode.Compact;
            case "hidden":
            case "none": return ModelSceneMenuMode.Hidden;
            default: return ModelSceneMenuMode.Default;
        }
    }

    private static GalleryLoadingMode ParseGalleryLoadingMode(string raw)
    {
        string lower = (raw ?? string.Empty).Trim().ToLowerInvariant();
        // Only these three words select preloading; every other value, including blank, loads on
        // demand.
        if (lower == "preload" || lower == "preloadall" || lower == "all")
            return GalleryLoadingMode.PreloadAll;

        return GalleryLoadingMode.LoadOnDemand;
    }

    private static Dictionary<string, string> ParseQuery(string query)
    {
        // Keys ignore case, so "ProjectID=x" is found by GetValue(query, "projectId").
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(query))
            return result;

        if (query.StartsWith("?"))
            query = query.Substring(1);

        // Each pair splits at the first "=", so "a=b=c" gives key a and value "b=c". A key without
        // "=" gets an empty value, and a repeated key keeps its last value.
        string[] parts = query.Split('&', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            string[] pair = parts[i].Split(new[] { '=' }, 2);
            // Uri.UnescapeDataString decodes percent escapes but leaves "+" as a plus sign.
            string key = pair.Length > 0 ? Uri.UnescapeDataString(pair[0] ?? string.Empty).Trim() : string.Empty;
            string value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1] ?? string.Empty).Trim() : string.Empty;

            if (!string.IsNullOrWhiteSpace(key))
                result[key] = value;
        }

        return result;
    }

    private static string GetValue(Dictionary<string, string> map, string key)
    {
        if (map == null || string.IsNullOrWhiteSpace(key)) return string.Empty;
        // Missing keys give an empty string instead of null, so callers only need blank checks.
        return map.TryGetValue(key, out string value) ? value : string.Empty;
    }

    private static string NormalizeModelPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return string.Empty;

        return path.Trim();
    }

    private static bool LooksLikeModelPath(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return false;

        string trimmed = raw.Trim();

        try
        {
            if (Uri.TryCreate(trimmed, UriKind.Absolute, out Uri uri))
            {
                string ext = Path.GetExtension(uri.AbsolutePath ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(ext) && KnownModelExtensions.Contains(ext))
                    return true;
            }
        }
        catch
        {
        }

        // Non-URI text must both end in a known extension and look like a path: "./a.fbx" and
        // "models/a.fbx" pass, while a bare "a.fbx" does not.
        string localExt = Path.GetExtension(trimmed);
        if (string.IsNullOrWhiteSpace(localExt) || !KnownModelExtensions.Contains(localExt))
            return false;

        return trimmed.Contains("/") || trimmed.Contains("\\") || trimmed.StartsWith(".", StringComparison.Ordinal) || trimmed.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
    }

    [Serializable]
    private class JsonLaunchPayload
    {
        /// <summary>
        /// Field names are the JSON keys, since JsonUtility maps by field name.
        /// </summary>
        public string projectId;
        public string mode;
        public string modelId;
        public string modelPath;
        public string menu;
        public string galleryLoading;
        public JsonGalleryItemPayload[] galleryItems;
        /// <summary>
        /// The JSON key is "preferLocalFallbacksForTesting", while the args and URI forms use
        /// "preferLocalFallbacks".
        /// </summary>
        public bool preferLocalFallbacksForTesting = true;
    }

    [Serializable]
    private class JsonGalleryItemPayload
    {
        public string id;
        public string remoteUrl;
        public string localFallbackPath;
    }
}
