/*
 * Builds a text summary of a loaded model's renderer hierarchy and shows it in UI rows assigned in
 * the inspector. SetModel passes the model root to BuildSnapshot, which visits every Renderer
 * under it, inactive ones included. It counts each shared mesh, material and texture once, using
 * sets keyed by object reference, and fills a Snapshot. RefreshAll then writes localized labels,
 * sets each value clamped to two rendered lines, shows or hides the advanced rows and rebuilds the
 * enclosing layout. Clear drops the snapshot, so every row reads "No model". Enabling the
 * component and changing the locale both call RefreshAll again, so the labels follow the current
 * language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class ModelInfoController : MonoBehaviour
{
    /// <summary>
    /// Each value selects a localization key in GetLabelKey, an English fallback label in
    /// GetLabelFallback and a value in GetValue. A new metric needs a case in all three switches,
    /// or it falls to the default cases and shows "Metric" and "-".
    /// </summary>
    private enum Metric
    {
        DisplayName,
        FileExtension,
        MeshCount,
        VertexCount,
        TriangleCount,
        SubmeshCount,
        MaterialSlotCount,
        UniqueMaterialCount,
        UniqueTextureCount,
        Bounds,
        AnimationClipCount,
        UnreadableMeshes,
        MissingMaterials,
        MissingTextures,
        TextureDetails,
        TextureMemory,
        AnimationClipNames,
    }

    /// <summary>
    /// Serializable so the rows can be wired in the inspector. Label and Value may each be null and
    /// are skipped on their own. Root is only toggled when Advanced is set.
    /// </summary>
    [Serializable]
    private sealed class Row
    {
        public Metric Metric;
        public GameObject Root;
        public TMPro.TextMeshProUGUI Label;
        public TMPro.TextMeshProUGUI Value;
        public bool Advanced;
    }

    /// <summary>
    /// Built once for each SetModel call. When the model root is null, only DisplayName,
    /// FileExtension and BoundsText are filled. The counts then read 0, TextureDetails and
    /// AnimationClipNames show "-", and TextureMemory stays null, which SetClamped writes as an
    /// empty string.
    /// </summary>
    private sealed class Snapshot
    {
        public string DisplayName;
        public string FileExtension;
        public int MeshCount;
        /// <summary>
        /// Vertex and triangle totals are long because they are summed across every distinct mesh.
        /// </summary>
        public long VertexCount;
        public long TriangleCount;
        public int SubmeshCount;
        public int MaterialSlotCount;
        public int UniqueMaterialCount;
        public int UniqueTextureCount;
        public string BoundsText;
        public int AnimationClipCount;
        public int UnreadableMeshes;
        public int MissingMaterials;
        public int MissingTextures;
        public string TextureDetails;
        public string TextureMemory;
        public string AnimationClipNames;
    }

    /// <summary>
    /// One entry per distinct Texture, stored as the value in a dictionary keyed by the texture
    /// reference.
    /// </summary>
    private sealed class TextureInfo
    {
        public string Name;
        public int Width;
        public int Height;
        public long ApproxBytes;
    }

    /// <summary>
    /// A value that wraps to more than this many rendered lines is cut and ends with an ellipsis in
    /// SetClamped.
    /// </summary>
    private const int MaxValueLines = 2;

    [UnityEngine.SerializeField] private List<Row> _rows = new List<Row>();

    [UnityEngine.SerializeField] private UnityEngine.UI.Button _advancedButton;
    [UnityEngine.SerializeField] private TMPro.TextMeshProUGUI _advancedButtonText;
    /// <summary>
    /// Serialized, so the starting state comes from the inspector. ToggleAdvanced flips it, and it
    /// drives both the advanced rows and the button caption.
    /// </summary>
    [UnityEngine.SerializeField] private bool _advancedVisible;

    /// <summary>
    /// Null means no model is loaded. GetValue then returns "No model" for every metric.
    /// </summary>
    private Snapshot _snapshot;

    /// <summary>
    /// Refreshing on enable brings the labels up to date with any locale change made while the
    /// component was disabled and unsubscribed.
    /// </summary>
    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
        RefreshAll();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
    }

    /// <summary>
    /// The click listener is added in Awake and removed in OnDestroy, not on enable and disable.
    /// The button therefore keeps a single listener across enable cycles.
    /// </summary>
    private void Awake()
    {
        if (_advancedButton != null)
        {
            _advancedButton.onClick.AddListener(ToggleAdvanced);
        }
    }

    private void OnDestroy()
    {
        if (_advancedButton != null)
        {
            _advancedButton.onClick.RemoveListener(ToggleAdvanced);
        }
    }

    public void Clear()
    {
        _snapshot = null;
        RefreshAll();
    }

    /// <summary>
    /// Replaces any earlier snapshot and redraws all rows at once.
    /// </summary>
    public void SetModel(Transform modelRoot, string displayName, string localPath, string remoteUrl, bool hasBounds, Bounds bounds, ModelAnimationController animationController)
    {
        _snapshot = BuildSnapshot(
            modelRoot,
            displayName,
            localPath,
            remoteUrl,
            hasBounds,
            bounds,
            animationController);
        RefreshAll();
    }

    /// <summary>
    /// The name, extension and bounds text are set before the null check on the model root, so they
    /// are shown even without a hierarchy to scan.
    /// </summary>
    private Snapshot BuildSnapshot(Transform modelRoot, string displayName, string localPath, string remoteUrl, bool hasBounds, Bounds bounds, ModelAnimationController animationController)
    {
        var snapshot = new Snapshot
        {
            DisplayName = string.IsNullOrWhiteSpace(displayName)
                ? ModelViewLocalization.Get("model_view.model", "Model")
                : displayName,
            FileExtension = ResolveExtension(localPath, remoteUrl),
            BoundsText = hasBounds
                ? FormatBounds(bounds)
                : ModelViewLocalization.Get("model_view.info.unavailable", "Unavailable"),
        };

        if (modelRoot == null)
        {
            return snapshot;
        }

        // The sets count shared assets once. MaterialSlotCount, by contrast, adds every slot,
        // including repeated and null materials.
        var meshes = new HashSet<Mesh>();
        var materials = new HashSet<Material>();
        var textures = new Dictionary<Texture, TextureInfo>();
        // Passing true also includes renderers on inactive child objects.
        var renderers = modelRoot.GetComponentsInChildren<Renderer>(true);
        for (var i = 0; i < renderers.Length; i++)
        {
            var renderer = renderers[i];
            if (renderer == null)
            {
                continue;
            }

            AddRendererMesh(renderer, meshes, snapshot);
            AddRendererMaterials(renderer, materials, textures, snapshot);
        }

        snapshot.MeshCount = meshes.Count;
        snapshot.UniqueMaterialCount = materials.Count;
        snapshot.UniqueTextureCount = textures.Count;
        snapshot.TextureDetails = FormatTextureDetails(textures.Values);
        snapshot.TextureMemory = FormatBytes(SumTextureBytes(textures.Values));

        // Without a controller, the clip count stays 0 and the clip names stay null, which
        // GetValue shows as "-".
        if (animationController != null)
        {
            snapshot.AnimationClipCount = animationController.ClipCount;
            snapshot.AnimationClipNames = FormatList(animationController.GetClipNamesSnapshot());
        }

        return snapshot;
    }

    /// <summary>
    /// The mesh comes from ModelRenderModeController.GetBaseMesh. When HashSet.Add returns false
    /// for a mesh already seen, the method leaves early, so the totals count each mesh once. For
    /// example, two renderers sharing a mesh of 1,000 vertices add 1,000 vertices, not 2,000.
    /// </summary>
    private void AddRendererMesh(Renderer renderer, HashSet<Mesh> meshes, Snapshot snapshot)
    {
        var mesh = ModelRenderModeController.GetBaseMesh(renderer);
        if (mesh == null || !meshes.Add(mesh))
        {
            return;
        }

        snapshot.VertexCount += mesh.vertexCount;
        snapshot.SubmeshCount += mesh.subMeshCount;
        if (!IsMeshReadable(mesh))
        {
            snapshot.UnreadableMeshes++;
        }

        snapshot.TriangleCount += EstimateTriangleCount(mesh);
    }

    /// <summary>
    /// Adds the full length of the material array to the slot count. A null entry raises
    /// MissingMaterials and is skipped, and a null array adds nothing. AddMaterialTextures runs for
    /// every non-null slot, including a material repeated in another slot.
    /// </summary>
    private void AddRendererMaterials(Renderer renderer, HashSet<Material> materials, Dictionary<Texture, TextureInfo> textures, Snapshot snapshot)
    {
        var sourceMaterials = ModelRenderModeController.GetBaseMaterials(renderer);
        if (sourceMaterials == null)
        {
            return;
        }

        snapshot.MaterialSlotCount += sourceMaterials.Length;
        for (var i = 0; i < sourceMaterials.Length; i++)
        {
            var material = sourceMaterials[i];
            if (material == null)
            {
                snapshot.MissingMaterials++;
                continue;
            }

            materials.Add(material);
            AddMaterialTextures(material, textures, snapshot);
        }
    }

    /// <summary>
    /// If GetTexturePropertyNames throws, the property list is empty, so this material adds no
    /// textures and no missing-texture count.
    /// </summary>
    private void AddMaterialTextures(Material material, Dictionary<Texture, TextureInfo> textures, Snapshot snapshot)
    {
        var hasBaseTextureProperty = false;
        var hasBaseTexture = false;
        string[] propertyNames;
        try
        {
            propertyNames = material.GetTexturePropertyNames();
        }
        catch
        {
            propertyNames = Array.Empty<string>();
        }

        for (var i = 0; i < propertyNames.Length; i++)
        {
            var propertyName = propertyNames[i];
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                continue;
            }

            var texture = material.GetTexture(propertyName);
            // The missing flag is set only when the material declares _BaseMap or _MainTex and
            // none of those properties holds a texture. It is counted once per call, so a material
            // used in two slots adds two.
            if (propertyName == "_BaseMap" || propertyName == "_MainTex")
            {
                hasBaseTextureProperty = true;
                hasBaseTexture |= texture != null;
            }

            // ContainsKey keeps the first TextureInfo recorded for a texture. A texture shared
            // across properties or materials is therefore sized and listed once.
            if (texture == null || textures.ContainsKey(texture))
            {
                continue;
            }

            textures.Add(texture, new TextureInfo
            {
                Name = string.IsNullOrWhiteSpace(texture.name) ? ModelViewLocalization.Get("model_view.info.unnamed", "Unnamed") : texture.name,
                Width = texture.width,
                Height = texture.height,
                ApproxBytes = EstimateTextureBytes(texture),
            });
        }

        if (hasBaseTextureProperty && !hasBaseTexture)
        {
            snapshot.MissingTextures++;
        }
    }

    /// <summary>
    /// Values are set before visibility changes, so the layout rebuild at the end measures the new
    /// text.
    /// </summary>
    private void RefreshAll()
    {
        RefreshLabels();
        RefreshValues();
        RefreshAdvancedVisibility();
    }

    private void RefreshLabels()
    {
        for (var i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            if (row?.Label == null)
            {
                continue;
            }

            row.Label.text = ModelViewLocalization.Get(GetLabelKey(row.Metric), GetLabelFallback(row.Metric));
        }

        if (_advancedButtonText != null)
        {
            // The caption names the action the next click will take, based on the current state.
            _advancedButtonText.text = _advancedVisible
                ? ModelViewLocalization.Get("model_view.info.hide_details", "HIDE DETAILS")
                : ModelViewLocalization.Get("model_view.info.show_details", "SHOW DETAILS");
        }
    }

    private void RefreshValues()
    {
        for (var i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            if (row?.Value == null)
            {
                continue;
            }

            SetClamped(row.Value, GetValue(row.Metric));
        }
    }

    /// <summary>
    /// Sets the full text first, then forces a mesh update so textInfo has line data for that text.
    /// </summary>
    private static void SetClamped(TMPro.TextMeshProUGUI target, string value)
    {
        if (target == null)
        {
            return;
        }

        target.text = value ?? string.Empty;
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        target.ForceMeshUpdate();
        var info = target.textInfo;
        // The full text is kept when there is no text info or when it fits in MaxValueLines lines.
        if (info == null || info.lineCount <= MaxValueLines)
        {
            return;
        }

        // The cut point is one character before the last character of the second line, clamped to
        // between 1 and value.Length. For example, if line two ends at index 49, Substring(0, 48)
        // keeps characters 0 to 47 and "…" is added.
        var end = Mathf.Clamp(info.lineInfo[1].lastCharacterIndex - 1, 1, value.Length);
        target.text = value.Substring(0, end).TrimEnd() + "…";
        // A second update makes textInfo match the shortened text.
        target.ForceMeshUpdate();
    }

    /// <summary>
    /// Rows that are not marked Advanced are never activated or deactivated here.
    /// </summary>
    private void RefreshAdvancedVisibility()
    {
        for (var i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            if (row?.Root != null && row.Advanced)
            {
                row.Root.SetActive(_advancedVisible);
            }
        }

        RebuildRowLayout();
    }

    /// <summary>
    /// Does nothing while the component is not active and enabled. The layout root is the parent of
    /// the first row that has a Root.
    /// </summary>
    private void RebuildRowLayout()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        RectTransform layoutRoot = null;
        for (var i = 0; i < _rows.Count; i++)
        {
            var rowRoot = _rows[i]?.Root;
            if (rowRoot != null)
            {
                layoutRoot = rowRoot.transform.parent as RectTransform;
                break;
            }
        }

        if (layoutRoot == null)
        {
            return;
        }

        var topLayoutRoot = layoutRoot;
        var parent = layoutRoot;
        // Climbs all the way to the scene root and keeps the outermost ancestor that has a
        // LayoutGroup or ContentSizeFitter. If none has one, the rows' own parent is rebuilt.
        while (parent != null)
        {
            if (parent.GetComponent<LayoutGroup>() != null || parent.GetComponent<ContentSizeFitter>() != null)
            {
                topLayoutRoot = parent;
            }

            parent = parent.parent as RectTransform;
        }

        // Canvas updates are flushed before the immediate rebuild, so the rebuild works from the
        // current text and active states.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(topLayoutRoot);
    }

    /// <summary>
    /// Vertex and triangle counts use "N0", which adds culture-specific group separators, for
    /// example 1234567 becomes "1,234,567" in the en-US culture.
    /// </summary>
    private string GetValue(Metric metric)
    {
        if (_snapshot == null)
        {
            return ModelViewLocalization.Get("model_view.info.no_model", "No model");
        }

        switch (metric)
        {
            case Metric.DisplayName:
                return _snapshot.DisplayName;
            case Metric.FileExtension:
                return _snapshot.FileExtension;
            case Metric.MeshCount:
                return _snapshot.MeshCount.ToString();
            case Metric.VertexCount:
                return _snapshot.VertexCount.ToString("N0");
            case Metric.TriangleCount:
                return _snapshot.TriangleCount.ToString("N0");
            case Metric.SubmeshCount:
                return _snapshot.SubmeshCount.ToString();
            case Metric.MaterialSlotCount:
                return _snapshot.MaterialSlotCount.ToString();
            case Metric.UniqueMaterialCount:
                return _snapshot.UniqueMaterialCount.ToString();
            case Metric.UniqueTextureCount:
                return _snapshot.UniqueTextureCount.ToString();
            case Metric.Bounds:
                return _snapshot.BoundsText;
            case Metric.AnimationClipCount:
                return _snapshot.AnimationClipCount.ToString();
            case Metric.UnreadableMeshes:
                return _snapshot.UnreadableMeshes.ToString();
            case Metric.MissingMaterials:
                return _snapshot.MissingMaterials.ToString();
            case Metric.MissingTextures:
                return _snapshot.MissingTextures.ToString();
            case Metric.TextureDetails:
                return string.IsNullOrWhiteSpace(_snapshot.TextureDetails) ? "-" : _snapshot.TextureDetails;
            case Metric.TextureMemory:
                return _snapshot.TextureMemory;
            case Metric.AnimationClipNames:
                return string.IsNullOrWhiteSpace(_snapshot.AnimationClipNames) ? "-" : _snapshot.AnimationClipNames;
            default:
                return "-";
        }
    }

    /// <summary>
    /// RefreshAll rebuilds the outer layout root. This method then also rebuilds the component's
    /// own RectTransform, if it has one.
    /// </summary>
    private void ToggleAdvanced()
    {
        _advancedVisible = !_advancedVisible;
        RefreshAll();
        if (transform is RectTransform rectTransform)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }

    private void OnSelectedLocaleChanged(global::UnityEngine.Localization.Locale locale)
    {
        RefreshAll();
    }

    /// <summary>
    /// Any exception from isReadable counts the mesh as unreadable.
    /// </summary>
    private static bool IsMeshReadable(Mesh mesh)
    {
        if (mesh == null)
        {
            return false;
        }

        try
        {
            return mesh.isReadable;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Adds each submesh's index count divided by 3. For example, submeshes of 36 and 6 indices
    /// give 12 + 2 = 14. If GetIndexCount throws, the length of the whole mesh's triangles array
    /// divided by 3 is added and the loop ends. If that also throws, the sum so far is returned.
    /// </summary>
    private static long EstimateTriangleCount(Mesh mesh)
    {
        if (mesh == null)
        {
            return 0L;
        }

        long count = 0L;
        for (var i = 0; i < mesh.subMeshCount; i++)
        {
            try
            {
                count += mesh.GetIndexCount(i) / 3L;
            }
            catch
            {
                try
                {
                    count += mesh.triangles.Length / 3L;
                    break;
                }
                catch
                {
                    break;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Tries four sources in order and returns the first usable one. First is a positive size from
    /// ModelImageSizes for the texture name, then a positive profiler runtime size, then the
    /// format-based size for a Texture2D. The last is width × height × 4, with each side at least
    /// 1.
    /// </summary>
    private static long EstimateTextureBytes(Texture texture)
    {
        if (texture == null)
        {
            return 0L;
        }

        if (ModelImageSizes.TryGet(texture.name, out var imageBytes) && imageBytes > 0L)
        {
            return imageBytes;
        }

        try
        {
            var runtimeSize = Profiler.GetRuntimeMemorySizeLong(texture);
            if (runtimeSize > 0L)
            {
                return runtimeSize;
            }
        }
        catch
        {
            // Fall through to the format/mip estimate.
        }

        try
        {
            if (texture is Texture2D texture2d)
            {
#pragma warning disable UNT0008
                return global::UnityEngine.Experimental.Rendering.GraphicsFormatUtility.ComputeMipmapSize(Mathf.Max(1, texture2d.width), Mathf.Max(1, texture2d.height), texture2d.graphicsFormat);
#pragma warning restore UNT0008
            }
        }
        catch
        {
            // Fall back to an uncompressed four-bytes-per-pixel estimate of the full image.
        }

        // The long cast makes the product long. For example, a 512×256 texture gives 524,288
        // bytes, which FormatBytes shows as "512.0 KB".
        return Mathf.Max(1, texture.width) * (long)Mathf.Max(1, texture.height) * 4L;
    }

    /// <summary>
    /// Null entries are skipped. The total is the sum of the per-texture estimates.
    /// </summary>
    private static long SumTextureBytes(IEnumerable<TextureInfo> infos)
    {
        long total = 0L;
        foreach (var info in infos)
        {
            if (info != null)
            {
                total += info.ApproxBytes;
            }
        }

        return total;
    }

    /// <summary>
    /// Builds one line per texture in dictionary enumeration order, in the form "Name - WxH -
    /// size", for example "Wood - 512x256 - 512.0 KB". Lines are joined by newlines with none at
    /// the start. An empty result is shown as "-".
    /// </summary>
    private static string FormatTextureDetails(IEnumerable<TextureInfo> infos)
    {
        var builder = new StringBuilder();
        foreach (var info in infos)
        {
            if (info == null)
            {
                continue;
            }

            if (builder.Length > 0)
            {
                builder.AppendLine();
            }

            builder.Append(info.Name)
                .Append(" - ")
                .Append(info.Width)
                .Append("x")
                .Append(info.Height)
                .Append(" - ")
                .Append(FormatBytes(info.ApproxBytes));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Joins the values with newlines. A null or empty list gives an empty string, which GetValue
    /// shows as "-".
    /// </summary>
    private static string FormatList(IReadOnlyList<string> values)
    {
        if (values == null || values.Count == 0)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        for (var i = 0; i < values.Count; i++)
        {
            if (builder.Length > 0)
            {
                builder.AppendLine();
            }

            builder.Append(values[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Uses 1024-based thresholds. For example, 1023 gives "1023 B", 1536 gives "1.5 KB" and
    /// 3,145,728 gives "3.00 MB". The decimal separator follows the current culture.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        const double mb = 1024.0 * 1024.0;
        const double kb = 1024.0;
        if (bytes >= mb)
        {
            return (bytes / mb).ToString("0.00") + " MB";
        }

        if (bytes >= kb)
        {
            return (bytes / kb).ToString("0.0") + " KB";
        }

        return bytes + " B";
    }

    /// <summary>
    /// Shows only the size, not the center, with up to three decimals and trailing zeros dropped.
    /// For example, a size of (1.5, 2, 0.12345) gives "1.5 x 2 x 0.123".
    /// </summary>
    private static string FormatBounds(Bounds bounds)
    {
        var size = bounds.size;
        return string.Format("{0:0.###} x {1:0.###} x {2:0.###}", size.x, size.y, size.z);
    }

    /// <summary>
    /// A non-blank remoteUrl takes priority over localPath. An absolute URI is reduced to its path,
    /// so a query string does not become part of the extension. A URL whose path ends in b.glb and
    /// that carries a query still gives "GLB". A relative or unparsable source is used as it is.
    /// </summary>
    private static string ResolveExtension(string localPath, string remoteUrl)
    {
        var source = !string.IsNullOrWhiteSpace(remoteUrl) ? remoteUrl : localPath;
        if (string.IsNullOrWhiteSpace(source))
        {
            return "-";
        }

        try
        {
            if (Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                source = uri.AbsolutePath;
            }
        }
        catch
        {
            // Keep the raw source if URI parsing fails.
        }

        var extension = Path.GetExtension(source);
        // The leading dot is removed and the result upper-cased, and a source without an extension
        // gives "-".
        return string.IsNullOrWhiteSpace(extension) ? "-" : extension.TrimStart('.').ToUpperInvariant();
    }

    /// <summary>
    /// Returns an empty key for an unknown metric. RefreshLabels passes the key together with the
    /// matching GetLabelFallback text.
    /// </summary>
    private static string GetLabelKey(Metric metric)
    {
        switch (metric)
        {
            case Metric.DisplayName:
                return "model_view.info.display_name";
            case Metric.FileExtension:
                return "model_view.info.file_extension";
            case Metric.MeshCount:
                return "model_view.info.mesh_count";
            case Metric.VertexCount:
                return "model_view.info.vertex_count";
            case Metric.TriangleCount:
                return "model_view.info.triangle_count";
            case Metric.SubmeshCount:
                return "model_view.info.submesh_count";
            case Metric.MaterialSlotCount:
                return "model_view.info.material_slot_count";
            case Metric.UniqueMaterialCount:
                return "model_view.info.unique_material_count";
            case Metric.UniqueTextureCount:
                return "model_view.info.unique_texture_count";
            case Metric.Bounds:
                return "model_view.info.bounds";
            case Metric.AnimationClipCount:
                return "model_view.info.animation_clip_count";
            case Metric.UnreadableMeshes:
                return "model_view.info.unreadable_meshes";
            case Metric.MissingMaterials:
                return "model_view.info.missing_materials";
            case Metric.MissingTextures:
                return "model_view.info.missing_textures";
            case Metric.TextureDetails:
                return "model_view.info.texture_details";
            case Metric.TextureMemory:
                return "model_view.info.texture_memory";
            case Metric.AnimationClipNames:
                return "model_view.info.animation_clip_names";
            default:
                return string.Empty;
        }
    }

    private static string GetLabelFallback(Metric metric)
    {
        switch (metric)
        {
            case Metric.DisplayName:
                return "Display name";
            case Metric.FileExtension:
                return "File extension";
            case Metric.MeshCount:
                return "Mesh count";
            case Metric.VertexCount:
                return "Vertex count";
            case Metric.TriangleCount:
                return "Triangle count";
            case Metric.SubmeshCount:
                return "Submesh count";
            case Metric.MaterialSlotCount:
                return "Material slots";
            case Metric.UniqueMaterialCount:
                return "Unique materials";
            case Metric.UniqueTextureCount:
                return "Unique textures";
            case Metric.Bounds:
                return "Bounds";
            case Metric.AnimationClipCount:
                return "Animation clips";
            case Metric.UnreadableMeshes:
                return "Unreadable meshes";
            case Metric.MissingMaterials:
                return "Missing materials";
            case Metric.MissingTextures:
                return "Missing textures";
            case Metric.TextureDetails:
                return "Texture details";
            case Metric.TextureMemory:
                return "Texture memory";
            case Metric.AnimationClipNames:
                return "Clip names";
            default:
                return "Metric";
        }
    }
}
