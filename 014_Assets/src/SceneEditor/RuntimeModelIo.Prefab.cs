/*
 * Stores prefabs as JSON definitions in the asset library and keeps placed instances in step with
 * them. Make and Update build a definition from the selected objects with PrefabDefBuilder,
 * serialize it with JsonUtility, capture a thumbnail and write the same JSON to both the library
 * and the autosave store. Update also snapshots the previous definition for undo and then
 * repopulates every instance of that asset. Placing and restoring instantiate a definition through
 * PrefabInstantiator under the model root and register a PrefabEntry in the document. Each entry's
 * accumulated pivot shift is applied again after a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>Prefab create/update/place operations.</summary>
public partial class RuntimeModelIo
{
    // ------------------------------------------------------------------ prefabs (asset library documents)

    /// <summary>Make Prefab: stores the selection as a prefab asset in the library.</summary>
    public void MakePrefabFromSelection()
    {
        if (_document == null) return;
        List<SceneObject> sel = SelectedObjects();
        if (sel.Count == 0) { SetStatus(ModelViewLocalization.Get("model_editor.project.prefab_nothing_selected", "Make Prefab: nothing selected.")); return; }

        // One selected object names the prefab after that object; several get the localized
        // default, for example "Prefab (3)" for three objects.
        string baseName = sel.Count == 1 ? sel[0].DisplayName : ModelViewLocalization.Format("model_editor.project.prefab_default_name", "Prefab ({0})", sel.Count);
        // skipped counts selected objects that Build left out of the definition; the status text
        // calls them unlinked models.
        var def = PrefabDefBuilder.Build(sel, baseName, out int skipped);
        // An empty definition is not stored. The status adds the skipped-count suffix when
        // something was skipped, otherwise just a period.
        if (def.nodes.Count == 0)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.project.prefab_no_usable", "Make Prefab: no usable objects{0}",
                skipped > 0 ? " " + ModelViewLocalization.Format("model_editor.project.prefab_unlinked_skipped_suffix", "({0} unlinked model(s) skipped).", skipped) : "."));
            return;
        }

        // The same JSON string goes to the library and, as UTF-8 bytes, to the autosave store, so
        // both copies hold the same definition.
        string json = UnityEngine.JsonUtility.ToJson(def);
        byte[] thumb = ThumbnailCapture.CaptureJpg(RootsOf(sel), 256, 80);
        // The library assigns the id, which then keys the autosave write.
        string id = _document.Library.AddPrefab(json, baseName, thumb);
        AutosaveStore.WriteLibAsset(id, System.Text.Encoding.UTF8.GetBytes(json), thumb);
        string skipSuffix = skipped > 0 ? ModelViewLocalization.Format("model_editor.project.prefab_unlinked_suffix", ", {0} unlinked skipped", skipped) : "";
        SetStatus(ModelViewLocalization.Format("model_editor.project.prefab_created", "Prefab '{0}' created ({1} node(s)){2}. Place it from Assets.", baseName, def.nodes.Count, skipSuffix));
    }

    /// <summary>Swaps a prefab's stored definition back in (undo) and rebuilds its instances.</summary>
    public void RestorePrefabDefinition(string assetId, string json, byte[] thumb)
    {
        // Undo entry point: a missing document, an empty id or empty JSON makes it a no-op.
        if (_document == null || string.IsNullOrEmpty(assetId) || string.IsNullOrEmpty(json)) return;
        _document.Library.UpdatePrefabDef(assetId, json, thumb);
        AutosaveStore.WriteLibAsset(assetId, System.Text.Encoding.UTF8.GetBytes(json), thumb);
        // The definition is parsed back from the restored JSON so the instances are rebuilt from
        // exactly that text. Forget lets the rebuild finish after this method has returned.
        var def = JsonUtility.FromJson<PrefabDefDto>(json);
        if (def != null) RebuildInstancesAsync(assetId, def).Forget();
    }

    /// <summary>Update Prefab: saved prefab = selection; every instance is rebuilt.</summary>
    public void OverwritePrefabFromSelection(string assetId) => OverwritePrefabAsync(assetId).Forget();

    /// <summary>
    /// Order matters: validate, build the new definition, snapshot the old JSON and thumbnail,
    /// replace the definition, record undo, autosave, and only then rebuild the instances.
    /// </summary>
    private async UniTaskVoid OverwritePrefabAsync(string assetId)
    {
        if (_document == null || string.IsNullOrEmpty(assetId)) return;
        ProjectAsset asset = _document.Library.FindById(assetId);
        // Refuses ids that are not prefabs, so a model or texture asset is never overwritten with
        // a definition.
        if (asset == null || asset.Kind != AssetKind.Prefab) { SetStatus(ModelViewLocalization.Get("model_editor.project.prefab_update_not_prefab", "Update prefab: not a prefab.")); return; }
        List<SceneObject> sel = SelectedObjects();
        if (sel.Count == 0) { SetStatus(ModelViewLocalization.Get("model_editor.project.prefab_update_select_first", "Update prefab: select the objects to save first.")); return; }

        // The prefab keeps its existing asset name rather than taking one from the selection.
        var def = PrefabDefBuilder.Build(sel, asset.Name, out int skipped);
        if (def.nodes.Count == 0) { SetStatus(ModelViewLocalization.Get("model_editor.project.prefab_update_no_usable", "Update prefab: no usable objects.")); return; }

        string json = JsonUtility.ToJson(def);
        byte[] thumb = ThumbnailCapture.CaptureJpg(RootsOf(sel), 256, 80);
        // The previous definition is serialized back to JSON before UpdatePrefabDef replaces it.
        // When there was none, json0 stays null and no undo step is recorded.
        PrefabDefDto prevDef = _document.Library.GetPrefabDef(assetId); // undo snapshot
        string json0 = prevDef != null ? JsonUtility.ToJson(prevDef) : null;
        // The old thumbnail is taken from the asset before the update can replace it.
        byte[] thumb0 = asset.Thumb;
        _document.Library.UpdatePrefabDef(assetId, json, thumb);
        // The undo command receives this controller plus both the old and the new JSON and
        // thumbnail pairs.
        if (!string.IsNullOrEmpty(json0)) _undo.Record(new UpdatePrefabDefCommand(this, assetId, json0, thumb0, json, thumb));
        AutosaveStore.WriteLibAsset(assetId, System.Text.Encoding.UTF8.GetBytes(json), thumb);
        // Awaited so the status line can report how many instances were actually refreshed.
        int rebuilt = await RebuildInstancesAsync(assetId, def);
        string skipSuffix = skipped > 0 ? ModelViewLocalization.Format("model_editor.project.prefab_unlinked_suffix", ", {0} unlinked skipped", skipped) : "";
        SetStatus(ModelViewLocalization.Format("model_editor.project.prefab_updated", "Prefab '{0}' updated → {1} instance(s) refreshed{2}.", asset.Name, rebuilt, skipSuffix));
    }

    /// <summary>Places an instance of a prefab asset at the origin (undoable) and selects it.</summary>
    public void PlacePrefab(string assetId) => PlacePrefabAsync(assetId).Forget();

    private async UniTaskVoid PlacePrefabAsync(string assetId)
    {
        // _busy makes a second placement, or one during an import or duplication, return silently.
        if (_busy || _document == null) return;
        var def = _document.Library.GetPrefabDef(assetId);
        if (def == null) { SetStatus(ModelViewLocalization.Get("model_editor.project.place_prefab_missing_def", "Place prefab: definition missing.")); return; }
        // The busy flag is raised only after the definition check, so a missing definition never
        // leaves it set.
        _busy = true;
        try
        {
            Vector3 pos = Vector3.zero;
            Transform parent = SceneController != null ? SceneController.ModelRoot : null;
            // Placements start at the origin with identity rotation and unit scale, under the
            // scene controller's model root when one exists.
            GameObject root = await PrefabInstantiator.InstantiateAsync(def, pos, Quaternion.identity, Vector3.one, parent, Loader, _document.Library);
            PrefabEntry entry = _document.AddPrefab(def.name, root, assetId);
            SceneObjectController soc = EditorServices.Get<SceneObjectController>();
            // The undo step is recorded only when the entry, its root and the
            // SceneObjectController are all present.
            if (entry != null && root != null && soc != null) _undo.Record(new AddSceneObjectCommand(soc, entry, isAdd: true));
            _selection.Select(root);
            SetStatus(ModelViewLocalization.Format("model_editor.project.prefab_placed", "Placed prefab '{0}'.", def.name));
        }
        catch (Exception e) { SetStatus(ModelViewLocalization.Format("model_editor.project.place_prefab_error", "Place prefab ERROR: {0}", e.Message)); Debug.LogError("[RuntimeModelIo] " + e); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Instantiates a prefab asset with the given TRS and registers it in the document,
    /// optionally as an undoable add. False when the definition is missing.
    /// </summary>
    public async UniTask<bool> RestorePrefabAsync(string assetId, Vector3 pos, Quaternion rot, Vector3 scale,
        string name = null, bool recordUndo = false)
    {
        // Duplication calls this with the source's transform and display name. Unlike
        // PlacePrefabAsync it renames the root and records undo only on request.
        if (_document == null) return false;
        PrefabDefDto def = _document.Library.GetPrefabDef(assetId);
        if (def == null) return false;
        Transform parent = SceneController != null ? SceneController.ModelRoot : null;
        GameObject root = await PrefabInstantiator.InstantiateAsync(def, pos, rot, scale, parent, Loader, _document.Library);
        // A given name wins over the definition's name for both the document entry and the
        // GameObject.
        string dispName = string.IsNullOrEmpty(name) ? def.name : name;
        PrefabEntry entry = _document.AddPrefab(dispName, root, assetId);
        if (root != null) root.name = dispName;
        if (recordUndo && entry != null && root != null)
        {
            SceneObjectController soc = EditorServices.Get<SceneObjectController>();
            if (soc != null) _undo.Record(new AddSceneObjectCommand(soc, entry, isAdd: true));
        }
        // True as soon as the definition exists and instantiation has been awaited, whether or not
        // it produced a root.
        return true;
    }

    /// <summary>
    /// Walks the document's prefab instances one at a time and counts only live roots whose asset
    /// id matches; each PopulateAsync is awaited before the next starts.
    /// </summary>
    private async UniTask<int> RebuildInstancesAsync(string assetId, PrefabDefDto def)
    {
        int count = 0;
        IReadOnlyList<PrefabEntry> list = _document.Prefabs;
        for (int i = 0; i < list.Count; i++)
        {
            PrefabEntry e = list[i];
            if (e == null || e.Root == null || e.PrefabAssetId != assetId) continue;
            await PrefabInstantiator.PopulateAsync(e.Root, def, Loader, _document.Library);
            // The entry's accumulated pivot shift is applied to the repopulated children, which
            // carry the definition's positions.
            ApplyPivotShift(e.Root, e.PivotChildShift); // survives the rebuild
            count++;
        }
        return count;
    }

}
