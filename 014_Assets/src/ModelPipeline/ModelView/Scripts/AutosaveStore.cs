using System;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Local autosave. The per-project manifest JSON lives under
/// <c>persistentDataPath/autosave/projects/</c>; imported models, library assets and
/// thumbnails are cached in the blob store under keys prefixed with the project id.
/// </summary>
public static class AutosaveStore
{
    /// <summary>
    /// Empty or whitespace ids are mapped to this, so no manifest path or blob key ever has an
    /// empty project segment.
    /// </summary>
    public const string DefaultProjectId = "default";

    private static string _currentProjectId = DefaultProjectId;
    public static string CurrentProjectId
    {
        get => _currentProjectId;
        // Changing this redirects JsonPath and every blob key at once, including prunes started
        // afterwards.
        set => _currentProjectId = string.IsNullOrWhiteSpace(value) ? DefaultProjectId : value;
    }

    /// <summary>blob key = projectId + "/" + assetId</summary>
    static string BlobKey(string assetId) => _currentProjectId + "/" + assetId;
    /// <summary>blob key for a thumbnail.</summary>
    static string ThumbKey(string assetId) => _currentProjectId + "/" + assetId + ".thumb";
    /// <summary>blob key for a model-editor export cache entry — the "m_" lane.</summary>
    static string ModelKey(string id, string ext) => _currentProjectId + "/m_" + id + "." + (string.IsNullOrEmpty(ext) ? "bin" : ext);

    public static string Dir => Path.Combine(Application.persistentDataPath, "autosave");
    public static string ModelsDir => Path.Combine(Dir, "models");
    public static string LibDir => Path.Combine(Dir, "library");
    public static string CatalogPath => Path.Combine(Dir, "catalog.json");
    /// <summary>
    /// Follows the current project id, so a manifest read after a project switch reads the new
    /// project's file.
    /// </summary>
    public static string JsonPath => Path.Combine(Dir, "projects", _currentProjectId + ".json");
    public static string ManifestPathFor(string projectId) =>
        Path.Combine(Dir, "projects", (string.IsNullOrWhiteSpace(projectId) ? DefaultProjectId : projectId) + ".json");

    /// <summary>Create the on-disk folders for the project manifests.</summary>
    public static void EnsureDirs() => Directory.CreateDirectory(Path.Combine(Dir, "projects"));

    // ---------------------------------------------------------------------
    // Low-level
    // ---------------------------------------------------------------------

    /// <summary>tmp → move. Sync; used only for the small manifest JSON.</summary>
    public static void WriteTextAtomic(string path, string text)
    {
        // The new text is fully written before the old file is touched, so a failed write leaves
        // the previous manifest in place.
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, text);
        // File.Move without overwrite throws when the destination exists, so the old manifest is
        // deleted first.
        if (File.Exists(path)) File.Delete(path);
        File.Move(tmp, path);
    }

    // ---------------------------------------------------------------------
    // Gating
    // ---------------------------------------------------------------------

    /// <summary>Whether persistence is enabled in the current editor mode.</summary>
    static bool CanWrite => EditorMode.Has(EditorCaps.Persist);
    /// <summary>The import cache has its own switch, so the Lib can be switched off
    /// alone. Implies <see cref="CanWrite"/>.</summary>
    static bool CanCacheOnImport => CanWrite && EditorMode.Has(EditorCapsExt.CacheAssetsOnImport);

    // ---------------------------------------------------------------------
    // Binary assets — one flat folder, the id is the file name
    // ---------------------------------------------------------------------

    public static string ModelPath(string id, string ext) =>
        Path.Combine(ModelsDir, id + "." + (string.IsNullOrEmpty(ext) ? "bin" : ext));

    public static string LibBlobPath(string id) => Path.Combine(LibDir, id + ".bin");
    public static string LibThumbPath(string id) => Path.Combine(LibDir, id + ".thumb");

    /// <summary>Fired whenever a blob write is refused because the storage is full.</summary>
    public static event Action QuotaExceeded;

    static void PutBlob(string key, byte[] bytes)
    {
        // Fire-and-forget: this returns before the write finishes, and callers only learn of
        // failure through the log or QuotaExceeded.
        BlobStore.PutAsync(key, bytes).ContinueWith(status =>
        {
            // Only a full store raises QuotaExceeded; any other non-Ok status just logs.
            if (status == BlobStore.Status.QuotaExceeded)
            {
                // Quota is forgiven: the in-memory copy is fine, we just could not
                // cache. Never pop a dialog — just warn and notify.
                Debug.LogWarning($"[Autosave] storage full — blob not saved: {key}");
                // Raised once per refused blob, so a library asset with a thumbnail can raise it
                // twice.
                QuotaExceeded?.Invoke();
            }
            else if (status != BlobStore.Status.Ok)
            {
                Debug.LogWarning($"[Autosave] blob write failed: {key}");
            }
        }).Forget();
    }

    /// <summary>Cache the imported (or edited/exported) bytes under the model's own id.
    /// "m_" lane prefix keeps it out of the library's per-project blob listing.</summary>
    public static void WriteModel(string id, string ext, byte[] bytes)
    {
        // Silently does nothing when gated off, with an empty id or with null bytes; an empty
        // array is still stored.
        if (!CanCacheOnImport || string.IsNullOrEmpty(id) || bytes == null) return;
        PutBlob(ModelKey(id, ext), bytes);
    }

    /// <summary>Read a cached model-editor export entry (ModelKey lane). Null if absent.</summary>
    public static UniTask<byte[]> ReadModelAsync(string id, string ext)
    {
        // An empty id resolves to null without querying the store, the same result as a missing
        // entry.
        return string.IsNullOrEmpty(id)
            ? UniTask.FromResult<byte[]>(null)
            : BlobStore.GetAsync(ModelKey(id, ext));
    }

    // ---------------------------------------------------------------------
    // The reusable asset Library, orthogonal to the per-project manifest.
    //
    // Blob key = <projectId>/<assetId>: the project prefix makes "forget this
    // project" (DeleteProjectBlobsAsync) a prefix query.
    // ---------------------------------------------------------------------

    public static void WriteLibAsset(string id, byte[] bytes, byte[] thumb)
    {
        if (!CanCacheOnImport || string.IsNullOrEmpty(id) || bytes == null) return;
        PutBlob(BlobKey(id), bytes);
        // A null or empty thumbnail is not written, so any thumbnail already stored under this id
        // stays.
        if (thumb != null && thumb.Length > 0) PutBlob(ThumbKey(id), thumb);
    }

    /// <summary>
    /// Write a library blob immediately, ignoring the cache-on-import switch; only
    /// persistence itself has to be enabled.
    /// </summary>
    public static void FlushLibAsset(string id, byte[] bytes, byte[] thumb)
    {
        // Same as WriteLibAsset except for the gate: only Persist is required, not
        // CacheAssetsOnImport.
        if (!CanWrite || string.IsNullOrEmpty(id) || bytes == null) return;
        PutBlob(BlobKey(id), bytes);
        if (thumb != null && thumb.Length > 0) PutBlob(ThumbKey(id), thumb);
    }

    public static UniTask<byte[]> ReadLibBlobAsync(string id)
        => string.IsNullOrEmpty(id) ? UniTask.FromResult<byte[]>(null) : BlobStore.GetAsync(BlobKey(id));

    public static UniTask<byte[]> ReadLibThumbAsync(string id)
        => string.IsNullOrEmpty(id) ? UniTask.FromResult<byte[]>(null) : BlobStore.GetAsync(ThumbKey(id));

    /// <summary>
    /// Delete every blob under one project's prefix — the blob side of forgetting a
    /// project. A prefix query, not an id walk. Resolves to the count removed.
    /// </summary>
    public static UniTask<int> DeleteProjectBlobsAsync(string projectId)
        => string.IsNullOrWhiteSpace(projectId)
            ? UniTask.FromResult(0)
            : BlobStore.DeletePrefixAsync(projectId + "/");

    /// <summary>
    /// Reconcile the current project's Lib blob cache against the live catalog: delete
    /// every cached blob (and .thumb) whose id is NOT in <paramref name="keepIds"/>.
    /// Listing-driven, so orphans the catalog never knew about are caught too;
    /// <c>m_</c> export keys are left alone. Fire-and-forget; failures only warn.
    /// </summary>
    public static void PruneLibExcept(System.Collections.Generic.ICollection<string> keepIds)
        => PruneAsync(keepIds).Forget();

    static async Cysharp.Threading.Tasks.UniTaskVoid PruneAsync(
        System.Collections.Generic.ICollection<string> keepIds)
    {
        // Every exception, including one thrown by keepIds.Contains, ends here as a warning
        // instead of escaping the UniTaskVoid.
        try
        {
            // Listing-driven over the current project's prefix — but never the m_
            // exports (they share the lane).
            var prefix = _currentProjectId + "/";
            // The prefix ends in "/", so project "ab" never matches keys of project "abc". It is
            // captured once, so a project switch during the awaits does not redirect this pass.
            var keys = await BlobStore.KeysAsync(prefix);
            int removed = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                // Strips "<projectId>/", e.g. "p/rock" gives "rock". A key no longer than the
                // prefix is kept whole.
                var id = key.Length > prefix.Length ? key.Substring(prefix.Length) : key;
                // m_ exports share this prefix. They are pruned only by PruneModelsExcept.
                if (id.StartsWith("m_")) continue;
                // 6 is the length of ".thumb". "p/rock.thumb" maps to "rock", so a thumbnail is
                // kept or deleted together with its blob.
                if (id.EndsWith(".thumb")) id = id.Substring(0, id.Length - 6);
                // A null keepIds keeps nothing: every non-m_ blob of the project is deleted.
                if (keepIds != null && keepIds.Contains(id)) continue;
                // Deletes run one at a time, and only confirmed deletes are counted.
                if (await BlobStore.DeleteAsync(key)) removed++;
            }
            if (removed > 0) Debug.Log($"[Autosave] pruned {removed} orphaned blob(s).");
        }
        catch (Exception e) { Debug.LogWarning($"[Autosave] lib prune failed: {e.Message}"); }
    }

    // ---------------------------------------------------------------------
    // Manifest JSON
    // ---------------------------------------------------------------------

    public static void WriteJson(string json)
    {
        // Reads are not gated, so an existing manifest still loads while persistence is off.
        if (!CanWrite) return;
        try
        {
            // WriteAllText does not create folders, and ClearAll may have deleted them, so the
            // folders are recreated on every write.
            EnsureDirs();
            WriteTextAtomic(JsonPath, json);
            // Save points are where the user thinks "it is stored" — commit now.
            WebGlPersistence.Flush();
        }
        catch (Exception e) { Debug.LogWarning($"[Autosave] json write failed: {e.Message}"); }
    }

    public static string ReadJson()
    {
        // Any IO error returns null, the same as a missing file, so callers cannot tell the two
        // apart.
        try { return File.Exists(JsonPath) ? File.ReadAllText(JsonPath) : null; }
        catch { return null; }
    }

    /// <summary>
    /// Only checks that the file exists, not that it can be read or parsed.
    /// </summary>
    public static bool HasAutosave() => File.Exists(JsonPath);

    // ---------------------------------------------------------------------
    // Reset
    // ---------------------------------------------------------------------

    /// <summary>
    /// Remove everything this build has written — the autosave folder and every blob
    /// in the blob store. This is the "recover from a bad state" lever: when a broken
    /// load has poisoned the cache, the user can wipe it.
    /// </summary>
    public static void ClearAll()
    {
        // Not gated by CanWrite, so a wipe works even while persistence is off.
        try
        {
            // Recursive, so it removes every project's manifest plus the catalog, models and
            // library folders.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            // Committed before the blob clear starts. If the folder delete throws, the blob clear
            // is skipped.
            WebGlPersistence.Flush();
            // The blob store holds the same bytes (Lib + model blobs) — clear it too, or
            // the next load's read-through cache just resurrects the bad asset this is meant to kill.
            BlobStore.DeletePrefixAsync(string.Empty).Forget();
            // The blob clear is fire-and-forget, so this can log before the blobs are actually
            // gone.
            Debug.Log("[Autosave] local data cleared (manifest + all blobs).");
        }
        catch (Exception e) { Debug.LogWarning($"[Autosave] clear failed: {e.Message}"); }
    }

    // ---------------------------------------------------------------------
    // Cleanup
    // ---------------------------------------------------------------------

    /// <summary>
    /// Reconcile the current project's model blob cache against the live manifest:
    /// delete every cached model blob whose id is NOT in <paramref name="keepIds"/>.
    /// Listing-driven for the same reason as <see cref="PruneLibExcept"/>.
    /// Fire-and-forget; failures only warn.
    /// </summary>
    public static void PruneModelsExcept(System.Collections.Generic.ICollection<string> keepIds)
        => PruneModelsAsync(keepIds).Forget();

    static async Cysharp.Threading.Tasks.UniTaskVoid PruneModelsAsync(
        System.Collections.Generic.ICollection<string> keepIds)
    {
        try
        {
            // Model keys are "<projectId>/m_<id>.<ext>".
            var prefix = _currentProjectId + "/m_";
            var keys = await BlobStore.KeysAsync(prefix);
            int removed = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                // Math.Min keeps Substring in range for a key no longer than the prefix.
                var body = key.Substring(Math.Min(prefix.Length, key.Length));
                int dot = body.LastIndexOf('.');
                // LastIndexOf keeps dots inside ids: "p/m_a.b.glb" gives "a.b". With no dot, or
                // only a leading one, the whole body is used.
                var id = dot > 0 ? body.Substring(0, dot) : body;
                // keepIds hold bare ids, so every extension cached for a kept id survives.
                if (keepIds != null && keepIds.Contains(id)) continue;
                if (await BlobStore.DeleteAsync(key)) removed++;
            }
            if (removed > 0) Debug.Log($"[Autosave] pruned {removed} orphaned model blob(s).");
        }
        catch (Exception e) { Debug.LogWarning($"[Autosave] model prune failed: {e.Message}"); }
    }
}
