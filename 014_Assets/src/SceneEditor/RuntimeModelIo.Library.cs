/*
 * Maintains the document's asset library: renaming with undo, deleting one asset and everything in
 * the scene that points to it, and purging assets nothing references. Delete and purge first scan
 * placed models (their AssetId and material override texture slots), placed prefab instances and
 * stored prefab definitions. They then show a destructive confirmation dialog, and its callback
 * does the actual removal. Both removals end with FreeUnusedMemory so destroyed objects and
 * dropped asset data are released, and neither records an undo step.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TriLibCore;
using UnityEngine;

/// <summary>Asset-library operations (rename/delete/purge).</summary>
public partial class RuntimeModelIo
{
    // ------------------------------------------------------------------ library ops (rename / delete / purge)

    /// <summary>Renames a library asset (undoable).</summary>
    public void RenameLibraryAsset(string id, string newName)
    {
        if (_document == null) return;
        // The old name is read before Rename runs so the undo command can restore it.
        var asset = _document.Library.FindById(id);
        string old = asset != null ? asset.Name : null;
        // Rename is called even when FindById found nothing; only the undo record depends on the
        // lookup.
        _document.Library.Rename(id, newName);
        // No undo entry when the asset was not found (old is null) or the name did not change, so
        // renaming "Chair" to "Chair" leaves the history untouched.
        if (old != null && old != newName)
            _undo.Record(new RenameLibraryAssetCommand(_document, id, old, newName));
        SetStatus(ModelViewLocalization.Get("model_editor.project.asset_renamed", "Renamed library asset."));
    }

    /// <summary>Removes one library asset after confirmation, cascading to its scene references.</summary>
    public void DeleteLibraryAsset(string id)
    {
        // A null document and an unknown id both return quietly, before any dialog is shown.
        ProjectAsset asset = _document != null ? _document.Library.FindById(id) : null;
        if (asset == null) return;
        // refs counts placed scene objects the cascade would remove; slots counts override texture
        // slots it would clear. Only the counter that matches the asset's kind can grow.
        int refs = 0, slots = 0;
        if (asset.Kind == AssetKind.Model)
            for (int i = 0; i < _document.Models.Count; i++)
                if (_document.Models[i].AssetId == id) refs++;
        if (asset.Kind == AssetKind.Prefab)
            for (int i = 0; i < _document.Prefabs.Count; i++)
                if (_document.Prefabs[i].PrefabAssetId == id) refs++;
        if (asset.Kind == AssetKind.Texture)
        {
            // Each matching slot counts on its own. One override that uses the texture as both
            // base map and emission map adds 2 to slots.
            for (int i = 0; i < _document.Models.Count; i++)
                foreach (var ov in _document.Models[i].Overrides)
                    if (ov != null && (ov.BaseMapId == id || ov.NormalMapId == id || ov.EmissionMapId == id)) slots++;
        }

        // Extra lines are appended only for non-zero counts, so a texture nothing uses shows just
        // the title and the cannot-be-undone line.
        string msg = ModelViewLocalization.Format("model_editor.dialog.delete_asset_title", "Delete '{0}'?", asset.Name);
        if (refs > 0) msg += "\n" + ModelViewLocalization.Format("model_editor.dialog.delete_asset_instances", "Removes {0} placed object(s) from the scene.", refs);
        if (slots > 0) msg += "\n" + ModelViewLocalization.Format("model_editor.dialog.delete_asset_slots", "Clears {0} material texture slot(s).", slots);
        msg += "\n" + ModelViewLocalization.Get("model_editor.dialog.cannot_be_undone", "This cannot be undone.");
        // Only the id goes into the callback, and CascadeDeleteAsset looks the asset up again when
        // the user confirms.
        ConfirmDialog.Show(msg, () => CascadeDeleteAsset(id), destructive: true);
    }

    /// <summary>
    /// Runs from the confirmation callback and does the real removal. Model and texture assets that
    /// a stored prefab definition uses are refused, and the library is left unchanged. Otherwise it
    /// strips every scene reference of the asset's kind and then removes the asset itself.
    /// </summary>
    private void CascadeDeleteAsset(string id)
    {
        var asset = _document.Library.FindById(id);
        if (asset == null) return;
        // Prefab assets skip this check. Only models and textures can be nodes or override slots
        // inside another prefab's definition.
        if ((asset.Kind == AssetKind.Model || asset.Kind == AssetKind.Texture) && IsReferencedByPrefabDef(id))
        {
            SetStatus(ModelViewLocalization.Get("model_editor.project.asset_in_prefab", "Asset is used by a prefab definition; not deleted."));
            return;
        }
        if (asset.Kind == AssetKind.Model)
        {
            // RemoveEntry takes the entry out of the list being walked. Walking from the end keeps
            // the indices still to visit valid.
            for (int i = _document.Models.Count - 1; i >= 0; i--)
            {
                ModelEntry e = _document.Models[i];
                if (e.AssetId != id) continue;
                // The root leaves the selection before it is torn down, so nothing stays selected
                // on a destroyed object.
                _selection.Remove(e.Root);
                _document.RemoveEntry(e);
                // Owned materials are destroyed here, unlike soft removal, because there is no
                // undo to bring the entry back.
                DestroyOwnedMaterials(e);
                if (SceneController != null && e.Root != null) SceneController.RemoveRuntimeModel(e.Root);
            }
        }
        else if (asset.Kind == AssetKind.Prefab)
        {
            for (int i = _document.Prefabs.Count - 1; i >= 0; i--)
            {
                PrefabEntry e = _document.Prefabs[i];
                if (e.PrefabAssetId != id) continue;
                _selection.Remove(e.Root);
                _document.RemoveObject(e);
                // Prefab roots are destroyed directly, while model roots are handed to
                // SceneController for removal.
                if (e.Root != null) UnityEngine.Object.Destroy(e.Root);
            }
        }
        else if (asset.Kind == AssetKind.Texture)
        {
            // A forward loop is enough here: entries stay in the document and only their override
            // slots are nulled.
            for (int i = 0; i < _document.Models.Count; i++)
            {
                ModelEntry e = _document.Models[i];
                bool changed = false;
                foreach (var ov in e.Overrides)
                {
                    if (ov == null) continue;
                    if (ov.BaseMapId == id) { ov.BaseMapId = null; changed = true; }
                    if (ov.NormalMapId == id) { ov.NormalMapId = null; changed = true; }
                    if (ov.EmissionMapId == id) { ov.EmissionMapId = null; changed = true; }
                }
                // Overrides are re-applied only on entries that lost a slot, so their renderers
                // stop showing the deleted texture.
                if (changed) OverrideApplier.ApplyAll(e);
            }
        }
        // The asset leaves the library only after every scene reference to it has been cleared.
        _document.Library.RemoveAsset(id);
        FreeUnusedMemory();
        SetStatus(ModelViewLocalization.Get("model_editor.project.asset_deleted", "Deleted library asset (cascaded)."));
    }

    /// <summary>
    /// True when any stored prefab definition, other than the asset with this same id, has a node
    /// whose assetId or one of whose override texture slots equals id.
    /// </summary>
    private bool IsReferencedByPrefabDef(string id)
    {
        var lib = _document.Library;
        for (int i = 0; i < lib.Assets.Count; i++)
        {
            ProjectAsset a = lib.Assets[i];
            if (a == null || a.Kind != AssetKind.Prefab || a.Id == id) continue;
            PrefabDefDto def = lib.GetPrefabDef(a.Id);
            // Definitions that are null or have no node list are skipped rather than treated as
            // references.
            if (def == null || def.nodes == null) continue;
            for (int n = 0; n < def.nodes.Count; n++)
            {
                PrefabNodeDto nd = def.nodes[n];
                if (nd.assetId == id) return true;
                if (nd.overrides == null) continue;
                foreach (SceneSerializer.OverrideDto ov in nd.overrides)
                    if (ov != null && (ov.baseMapId == id || ov.normalMapId == id || ov.emissionMapId == id)) return true;
            }
        }
        return false;
    }

    /// <summary>Confirmed removal of every library asset nothing references.</summary>
    public void PurgeUnusedAssets()
    {
        if (_document == null) return;
        // The used set gathers ids from four places: model AssetIds, model override texture slots,
        // prefab instance asset ids, and everything referenced inside stored prefab definitions.
        // Null or empty ids are never added.
        var used = new HashSet<string>();
        for (int i = 0; i < _document.Models.Count; i++)
        {
            ModelEntry e = _document.Models[i];
            if (!string.IsNullOrEmpty(e.AssetId)) used.Add(e.AssetId);
            foreach (var ov in e.Overrides)
                if (ov != null)
                {
                    if (!string.IsNullOrEmpty(ov.BaseMapId)) used.Add(ov.BaseMapId);
                    if (!string.IsNullOrEmpty(ov.NormalMapId)) used.Add(ov.NormalMapId);
                    if (!string.IsNullOrEmpty(ov.EmissionMapId)) used.Add(ov.EmissionMapId);
                }
        }
        for (int i = 0; i < _document.Prefabs.Count; i++)
            if (!string.IsNullOrEmpty(_document.Prefabs[i].PrefabAssetId))
                used.Add(_document.Prefabs[i].PrefabAssetId);
        // Prefab stored definitions: assets their nodes reference are NOT orphans.
        var lib = _document.Library;
        for (int i = 0; i < lib.Assets.Count; i++)
        {
            ProjectAsset a = lib.Assets[i];
            if (a == null || a.Kind != AssetKind.Prefab) continue;
            // Every prefab in the library is marked used, so purging never removes a prefab asset,
            // even one with no instances.
            used.Add(a.Id); // a prefab asset is always "in use" while the library has it
            PrefabDefDto def = lib.GetPrefabDef(a.Id);
            if (def == null || def.nodes == null) continue;
            for (int n = 0; n < def.nodes.Count; n++)
            {
                PrefabNodeDto nd = def.nodes[n];
                if (!string.IsNullOrEmpty(nd.assetId)) used.Add(nd.assetId);
                if (nd.overrides == null) continue;
                foreach (SceneSerializer.OverrideDto ov in nd.overrides)
                {
                    if (ov == null) continue;
                    if (!string.IsNullOrEmpty(ov.baseMapId)) used.Add(ov.baseMapId);
                    if (!string.IsNullOrEmpty(ov.normalMapId)) used.Add(ov.normalMapId);
                    if (!string.IsNullOrEmpty(ov.emissionMapId)) used.Add(ov.emissionMapId);
                }
            }
        }

        // Whatever in the library is not in used is doomed. Example: model A placed in the scene,
        // texture T referenced nowhere and prefab P give doomed = {T}.
        var doomed = new List<string>();
        for (int i = 0; i < lib.Assets.Count; i++)
            if (lib.Assets[i] != null && !used.Contains(lib.Assets[i].Id)) doomed.Add(lib.Assets[i].Id);
        // With nothing to purge, only a status line appears and no dialog opens.
        if (doomed.Count == 0)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.project.purge_none", "Purge: no unused assets."));
            return;
        }
        // The callback removes exactly the ids collected at this moment; the reference scan is not
        // repeated on confirm.
        ConfirmDialog.Show(ModelViewLocalization.Format("model_editor.dialog.purge_confirm", "Purge {0} unused asset(s) from Assets?", doomed.Count) + "\n" + ModelViewLocalization.Get("model_editor.dialog.cannot_be_undone", "This cannot be undone."), () => {
            for (int i = 0; i < doomed.Count; i++) lib.RemoveAsset(doomed[i]);
            FreeUnusedMemory();
            SetStatus(ModelViewLocalization.Format("model_editor.project.purged", "Purged {0} unused asset(s).", doomed.Count));
        }, destructive: true);
    }

}
