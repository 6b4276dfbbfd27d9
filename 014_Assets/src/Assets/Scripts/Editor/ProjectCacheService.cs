using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Project registry contract:
/// - `ProjectCatalog` keeps project records for create/rename/duplicate/delete.
/// - `ProjectEntry` holds stable ids plus created/modified timestamps for persistence.
/// - Bootstrap resumes `ProjectCatalog.LastOpenedId`, else the first project, else a newly created default.
/// - Open/Create/Duplicate/Delete own cross-project ordering + autosave boundary behavior.
/// - Delete/Duplicate route persistence through `BlobStore` under per-project prefixes.
/// - Export suggestions are derived from the active project's display name.
/// </summary>
public static class ProjectCacheService
{
    /// <summary>
    /// Serializes Open, Create, Delete and Duplicate. While it is set, those calls return false or
    /// null at once and do not queue.
    /// </summary>
    static bool _busy;

    public static event Action CurrentChanged;
    public static string CurrentId => AutosaveStore.CurrentProjectId;
    public static ProjectEntry Current => ProjectCatalog.Find(CurrentId);
    public static bool Busy => _busy;

    /// <summary>
    /// Lifecycle: choose resume project (last-opened -> first listed -> create default).
    /// Recovery: a legacy single-scene autosave is migrated into a project first.
    /// </summary>
    public static void Bootstrap()
    {
        ProjectCatalog.Load();
        // Runs before the resume id is chosen, because migration can add a project and set it as
        // last-opened.
        MigrateLegacyManifest();
        string id = ProjectCatalog.LastOpenedId;
        // Find returns null for a null or unknown id, so a stale last-opened id falls through to
        // the first listed project.
        if (ProjectCatalog.Find(id) == null)
            id = ProjectCatalog.All.Count > 0 ? ProjectCatalog.All[0].id : null;
        if (id == null)
            id = ProjectCatalog.Add(ModelViewLocalization.Get("model_editor.projects.first_name", "Project 1")).id;
        AutosaveStore.CurrentProjectId = id;
        ProjectCatalog.SetLastOpened(id);
    }

    private static void MigrateLegacyManifest()
    {
        // Runs only on an empty catalog, so an existing project set never takes in a stray legacy
        // file.
        if (ProjectCatalog.All.Count > 0) return;
        try
        {
            string legacy = Path.Combine(AutosaveStore.Dir, "scene.json");
            if (!File.Exists(legacy)) return;
            var entry = ProjectCatalog.Add(ModelViewLocalization.Get("model_editor.projects.recovered_name", "Recovered project"));
            AutosaveStore.EnsureDirs();
            // The file is moved rather than copied, so the legacy path is consumed by the first
            // migration.
            File.Move(legacy, AutosaveStore.ManifestPathFor(entry.id));
            ProjectCatalog.SetLastOpened(entry.id);
            WebGlPersistence.Flush();
            Debug.Log("[Projects] migrated legacy autosave into project " + entry.id);
        }
        catch (Exception e) { Debug.LogWarning("[Projects] legacy migration failed: " + e.Message); }
    }

    public static async UniTask<ProjectEntry> CreateAsync(string name)
    {
        // When busy, no catalog entry is added and the result is null.
        if (_busy) return null;
        var entry = ProjectCatalog.Add(name);
        await OpenAsync(entry.id, true);
        return entry;
    }

    /// <summary>
    /// Lifecycle: save-current-if-needed, clear scene + undo, switch autosave owner and last-opened id, restore target,
    /// then raise CurrentChanged.
    /// </summary>
    public static async UniTask<bool> OpenAsync(string id, bool saveCurrent = true)
    {
        if (_busy || string.IsNullOrEmpty(id)) return false;
        if (ProjectCatalog.Find(id) == null) return false;
        // Nothing to do only when the project is both current and recorded as last-opened.
        // Otherwise the full sequence runs.
        if (id == CurrentId && ProjectCatalog.LastOpenedId == id) return true;
        _busy = true;
        try
        {
            var io = EditorServices.Get<RuntimeModelIo>();
            var auto = EditorServices.Get<AutosaveService>();
            // Saves only while the outgoing id is still in the catalog, so the scene of a removed
            // project is not written back.
            if (saveCurrent && auto != null && ProjectCatalog.Find(CurrentId) != null)
            {
                auto.SaveNow();
                ProjectCatalog.Touch(CurrentId);
            }
            // Scene and undo are cleared before the owner changes, so undo history never carries
            // over between projects.
            if (io != null) { io.ClearSceneImmediate(); io.Undo.Clear(); }
            // The owner is switched first, so the restore below runs with the target as the
            // current project.
            AutosaveStore.CurrentProjectId = id;
            ProjectCatalog.SetLastOpened(id);
            if (auto != null) await auto.RestoreNowAsync();
            CurrentChanged?.Invoke();
            return true;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Lifecycle: clear current doc when deleting current, remove per-project blobs + manifest, then open either
    /// the last remaining project or a newly created default. Manifest delete failures are logged.
    /// Recovery: deleting the final entry always recreates a default project.
    /// </summary>
    public static async UniTask<bool> DeleteAsync(string id)
    {
        if (_busy || string.IsNullOrEmpty(id)) return false;
        if (ProjectCatalog.Find(id) == null) return false;
        // Captured before removal. The reopen step after the try block depends on this flag, not
        // on CurrentId.
        bool wasCurrent = id == CurrentId;
        _busy = true;
        try
        {
            // Deleting a project other than the open one leaves the editor scene untouched.
            if (wasCurrent)
            {
                var io = EditorServices.Get<RuntimeModelIo>();
                if (io != null) { io.ClearSceneImmediate(); io.Undo.Clear(); }
            }
            await AutosaveStore.DeleteProjectBlobsAsync(id);
            try
            {
                string manifest = AutosaveStore.ManifestPathFor(id);
                if (File.Exists(manifest)) File.Delete(manifest);
                WebGlPersistence.Flush();
            }
            catch (Exception e) { Debug.LogWarning("[Projects] manifest delete failed: " + e.Message); }
            // The entry is removed even when manifest deletion failed, since that failure is only
            // logged.
            ProjectCatalog.Remove(id);
        }
        finally { _busy = false; }

        // Runs after the finally block because OpenAsync and CreateAsync refuse to run while _busy
        // is set.
        if (wasCurrent)
        {
            // Reopens the last entry in the list, which is the most recently added surviving
            // project.
            string next = ProjectCatalog.All.Count > 0 ? ProjectCatalog.All[ProjectCatalog.All.Count - 1].id : null;
            // saveCurrent is false because the deleted id is no longer in the catalog and its
            // scene was already cleared.
            if (next != null) await OpenAsync(next, saveCurrent: false);
            else await CreateAsync(ModelViewLocalization.Get("model_editor.projects.first_name", "Project 1"));
        }
        return true;
    }

    /// <summary>
    /// Lifecycle: duplicate copies the manifest + all blobs under the source prefix into a new catalog entry.
    /// Recovery: if storage runs out mid-copy, the partial copy is deleted and null is returned.
    /// </summary>
    public static async UniTask<ProjectEntry> DuplicateAsync(string id, string newName)
    {
        if (_busy || ProjectCatalog.Find(id) == null) return null;
        _busy = true;
        try
        {
            // Saves the open project first, so the copy includes edits not yet autosaved.
            if (id == CurrentId)
            {
                var auto = EditorServices.Get<AutosaveService>();
                if (auto != null) { auto.SaveNow(); ProjectCatalog.Touch(id); }
            }
            var copy = ProjectCatalog.Add(newName);
            try
            {
                string src = AutosaveStore.ManifestPathFor(id);
                if (File.Exists(src)) { AutosaveStore.EnsureDirs(); File.Copy(src, AutosaveStore.ManifestPathFor(copy.id), true); WebGlPersistence.Flush(); }
            }
            catch (Exception e) { Debug.LogWarning("[Projects] manifest copy failed: " + e.Message); }
            // Keys look like "<id>/<rest>". For example, "<id>/mesh0" is written as
            // "<copy.id>/mesh0".
            string prefix = id + "/";
            var keys = await BlobStore.KeysAsync(prefix);
            for (int i = 0; i < keys.Count; i++)
            {
                var blob = await BlobStore.GetAsync(keys[i]);
                // A blob that reads back null is skipped rather than ending the copy.
                if (blob == null) continue;
                string rest = keys[i].Length > prefix.Length ? keys[i].Substring(prefix.Length) : keys[i];
                // Only QuotaExceeded triggers rollback. Any other put status carries on to the
                // next key.
                if (await BlobStore.PutAsync(copy.id + "/" + rest, blob) == BlobStore.Status.QuotaExceeded)
                {
                    Debug.LogWarning("[Projects] duplicate ran out of storage — rolling back.");
                    // Cleared first because DeleteAsync returns false while busy. The finally
                    // block clears it again.
                    _busy = false;
                    // The copy is never the current project, so this delete does not reopen
                    // anything.
                    await DeleteAsync(copy.id);
                    return null;
                }
            }
            return copy;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Has no busy check, unlike the other project operations.
    /// </summary>
    public static void Rename(string id, string name) => ProjectCatalog.Rename(id, name);

    public static string SuggestedFileName(string extension)
    {
        var cur = Current;
        string baseName = cur != null ? cur.name : null;
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(baseName))
        {
            // Output is capped at 64 characters. Letters, digits, '-' and '_' are kept, space and
            // '.' become '_', and everything else is dropped. For example, "My Car v2.1" becomes
            // "My_Car_v2_1".
            for (int i = 0; i < baseName.Length && sb.Length < 64; i++)
            {
                char c = baseName[i];
                if (char.IsLetterOrDigit(c) || c == '-' || c == '_') sb.Append(c);
                else if (c == ' ' || c == '.') sb.Append('_');
            }
        }
        // Strips underscores from both ends. For example, " .x " gives "__x_" and then "x".
        string stem = sb.ToString().Trim('_');
        if (string.IsNullOrEmpty(stem)) stem = "scene";
        // The extension is passed without its dot. An empty name and empty extension give
        // "scene.glb".
        return stem + "." + (string.IsNullOrEmpty(extension) ? "glb" : extension);
    }
}
