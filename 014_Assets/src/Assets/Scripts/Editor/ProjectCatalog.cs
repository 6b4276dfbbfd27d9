using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Project registry.
/// Ownership:
/// - `ProjectCatalogData`      : persisted list + last-open key.
/// - `ProjectEntry`           : one project's id, human name, created/modified stamps.
/// - `ProjectCatalog.Load()/Save()` : durable catalog read + atomic write + storage flush.
/// - `ProjectCatalog.Add/Remove/Rename/Touch/SetLastOpened` : structural mutations that notify listeners.
/// Recovery:
/// - Failed read creates an empty catalog so app can open into fresh project and re-seed.
/// </summary>
[Serializable]
public class ProjectEntry
{
    public string id;           // 32-char hex guid, also the storage prefix
    public string name;
    /// <summary>
    /// Stored as UtcNow ticks in a long, because JsonUtility does not serialize DateTime.
    /// </summary>
    public long createdUtcTicks;
    public long modifiedUtcTicks;

    public DateTime Created => new DateTime(createdUtcTicks, DateTimeKind.Utc);
    public DateTime Modified => new DateTime(modifiedUtcTicks, DateTimeKind.Utc);
}

[Serializable]
internal class ProjectCatalogData
{
    public int version = 1;
    public string lastOpenedId;
    public List<ProjectEntry> projects = new List<ProjectEntry>();
}

public static class ProjectCatalog
{
    static ProjectCatalogData _data;

    /// <summary>
    /// Notifies after any persisted catalog mutation to refresh project-switching UI/listeners.
    /// </summary>
    public static event Action Changed;

    /// <summary>
    /// Loads lazily on first access, so callers never have to call Load first.
    /// </summary>
    static ProjectCatalogData Data { get { if (_data == null) Load(); return _data; } }

    public static IReadOnlyList<ProjectEntry> All => Data.projects;
    public static string LastOpenedId => Data.lastOpenedId;

    /// <summary>
    /// Lifecycle: load catalog JSON from `AutosaveStore.CatalogPath` and reinitialize cache when file is unreadable.
    /// Returns controlled defaults rather than throwing so callers can safely enter the editor without fatal abort.
    /// </summary>
    public static void Load()
    {
        try
        {
            if (File.Exists(AutosaveStore.CatalogPath))
            {
                _data = JsonUtility.FromJson<ProjectCatalogData>(File.ReadAllText(AutosaveStore.CatalogPath));
                // A file without a projects array gets an empty list, so code below can index the
                // list without null checks.
                if (_data != null && _data.projects == null) _data.projects = new List<ProjectEntry>();
            }
        }
        catch (Exception e) { Debug.LogWarning("[ProjectCatalog] unreadable, starting empty: " + e.Message); _data = null; }
        // Also covers a missing catalog file.
        if (_data == null) _data = new ProjectCatalogData();
    }

    /// <summary>
    /// Lifecycle: save sequence is EnsureDirs -> atomic temp/publish write -> storage flush -> change event.
    /// Recovery: all catalog mutations land here, so the registry has exactly one persistence commit point.
    /// </summary>
    public static void Save()
    {
        try
        {
            AutosaveStore.EnsureDirs();
            AutosaveStore.WriteTextAtomic(AutosaveStore.CatalogPath, JsonUtility.ToJson(Data));
            WebGlPersistence.Flush();
        }
        catch (Exception e) { Debug.LogWarning("[ProjectCatalog] save failed: " + e.Message); }
        // Fires even when the write failed, so listeners still see the in-memory change.
        Changed?.Invoke();
    }

    public static ProjectEntry Find(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        var list = Data.projects;
        // Null entries deserialized from JSON are skipped.
        for (int i = 0; i < list.Count; i++) if (list[i] != null && list[i].id == id) return list[i];
        return null;
    }

    /// <summary>
    /// Lifecycle: Add appends a new entry with stable random id + ticks, persists catalog, returns the record.
    /// Safe-state action: list is persisted immediately so reloading the page keeps the same project set.
    /// </summary>
    public static ProjectEntry Add(string name)
    {
        long ticks = DateTime.UtcNow.Ticks;
        // A blank name becomes "Untitled" and other names are trimmed. Created and modified start
        // equal.
        var e = new ProjectEntry { id = Guid.NewGuid().ToString("N"), name = string.IsNullOrWhiteSpace(name) ? "Untitled" : name.Trim(), createdUtcTicks = ticks, modifiedUtcTicks = ticks };
        Data.projects.Add(e);
        Save();
        return e;
    }

    /// <summary>
    /// Lifecycle: Remove drops entry, clears lastOpenedId if it pointed to this project, persists, and notifies.
    /// Recovery: lastOpenedId cleanup prevents repeated bootstrap from jumping to a missing id.
    /// </summary>
    public static void Remove(string id)
    {
        var e = Find(id);
        if (e == null) return;
        Data.projects.Remove(e);
        if (Data.lastOpenedId == id) Data.lastOpenedId = null;
        Save();
    }

    /// <summary>
    /// Lifecycle: rename existing entry and touch its modified stamp in one persisted registry commit.
    /// Safe-state action: empty names and unknown ids are ignored to avoid overwriting with bad UI input.
    /// </summary>
    public static void Rename(string id, string name)
    {
        var e = Find(id);
        // A blank name or unknown id leaves the entry unchanged. Touch performs the single Save.
        if (e == null || string.IsNullOrWhiteSpace(name)) return;
        e.name = name.Trim();
        Touch(id);
    }

    public static void Touch(string id)
    {
        var e = Find(id);
        if (e == null) return;
        e.modifiedUtcTicks = DateTime.UtcNow.Ticks;
        Save();
    }

    public static void SetLastOpened(string id)
    {
        // Accepts any value, including null or an unknown id. Bootstrap checks it with Find.
        Data.lastOpenedId = id;
        Save();
    }

    /// <summary>
    /// Re-reads the catalog from storage and notifies listeners.
    /// </summary>
    public static void Reload()
    {
        Load();
        Changed?.Invoke();
    }

    /// <summary>
    /// Clears cached catalog state and listeners.
    /// </summary>
    public static void ResetStatics()
    {
        _data = null;
        // Drops subscribers as well, so listeners must subscribe again afterwards.
        Changed = null;
    }
}
