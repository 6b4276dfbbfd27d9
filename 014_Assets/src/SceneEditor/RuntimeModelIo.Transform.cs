/*
 * Edits the transforms of the current selection: re-pivoting roots while children stay put in the
 * world, copying and pasting position, rotation and scale through TransformClipboard,
 * mirror-duplicating and plain duplicating. Each edit is applied first and then recorded as an
 * undo command (PivotCommand, TransformCommand, or an add command per clone). DuplicateOneAsync
 * picks a strategy by object kind: TriLib models are reloaded from their library bytes, other
 * models are cloned, lights are respawned from a DTO and prefabs re-instantiated. Mirroring reuses
 * it and then reflects each clone. The async paths keep _busy set while they run, so other
 * busy-guarded operations refuse to start.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TriLibCore;
using UnityEngine;

/// <summary>Pivot/copy-paste/mirror/duplicate operations.</summary>
public partial class RuntimeModelIo
{
    // ------------------------------------------------------------------ pivot / transform copy-paste / mirror

    /// <summary>
    /// Pivot: moves each selected object's root to its world-bounds center (mode 0) or
    /// the bottom center (mode 1), keeping every child's world position. Recorded as an
    /// undoable <see cref="PivotCommand"/>; the accumulated child shift is kept on the entry.
    /// </summary>
    public void SetPivotSelection(int mode)
    {
        // An empty selection only sets a status line; no undo step is recorded.
        if (!_selection.HasSelection)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.transform.pivot_nothing_selected", "Pivot: nothing selected."));
            return;
        }

        var items = new List<PivotCommand.Item>();
        int skipped = 0;
        foreach (SceneObject obj in SelectedObjects())
        {
            GameObject go = obj != null ? obj.Root : null;
            // Null roots and lights are skipped and counted in skipped, which feeds the status
            // suffix.
            if (go == null || obj is LightObject) { skipped++; continue; }
            // A bare single mesh (no children) has no children to keep in place.
            if (go.transform.childCount == 0 && go.GetComponent<MeshFilter>() != null) { skipped++; continue; }
            // Objects without computable bounds are skipped as unsupported too.
            if (!ArrangeTools.TryGetBounds(go, out Bounds b)) { skipped++; continue; }

            // Mode 1 is the bottom centre: bounds centred at (1,2,3) with a y extent of 2 give the
            // target (1,0,3). Any other mode uses the bounds centre.
            Vector3 target = mode == 1
                ? new Vector3(b.center.x, b.min.y, b.center.z)
                : b.center;
            // A root already within 1e-4 units of the target (squared distance under 1e-8) is left
            // out without counting as skipped, so it adds no undo item and no skip.
            if ((target - go.transform.position).sqrMagnitude < 1e-8f) continue; // already there

            Transform root = go.transform;
            int n = root.childCount;
            var children = new Transform[n];
            var localBefore = new Vector3[n];
            var world = new Vector3[n];
            // Only direct children are captured; deeper descendants move with their parents.
            for (int i = 0; i < n; i++)
            {
                children[i] = root.GetChild(i);
                localBefore[i] = children[i].localPosition;
                world[i] = children[i].position;
            }

            // ShiftBefore is snapshotted before the shift below is added, so undo can restore the
            // entry's previous total.
            var item = new PivotCommand.Item { Root = root, RootBefore = root.position, Object = obj };
            if (obj is ModelEntry me) item.ShiftBefore = me.PivotChildShift;
            else if (obj is PrefabEntry pe) item.ShiftBefore = pe.PivotChildShift;

            // Moving the root drags its children along. Putting their world positions back
            // afterwards is what changes their local positions.
            root.position = target;
            var localAfter = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                children[i].position = world[i]; // keep the children in place
                localAfter[i] = children[i].localPosition;
            }

            item.RootAfter = target;
            item.Children = children;
            item.ChildLocalBefore = localBefore;
            item.ChildLocalAfter = localAfter;
            // Every child's world position is held fixed while the root only translates, so every
            // child's local position changes by the same vector. Example: an unrotated unit-scale
            // root moved from (0,0,0) to (1,0,0) gives each child the shift (-1,0,0). A root
            // without children gets zero.
            Vector3 shift = n > 0 ? localAfter[0] - localBefore[0] : Vector3.zero; // all children shift alike
            // The shift is added to the entry's running total, so ApplyPivotShift can reproduce
            // several successive re-pivots with one offset after a rebuild or duplicate.
            if (obj is ModelEntry me2) { me2.PivotChildShift += shift; item.ShiftAfter = me2.PivotChildShift; }
            else if (obj is PrefabEntry pe2) { pe2.PivotChildShift += shift; item.ShiftAfter = pe2.PivotChildShift; }
            items.Add(item);
        }

        // When every object was skipped or already in place, nothing is recorded and the status
        // says why.
        if (items.Count == 0)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.transform.pivot_none_repivoted", "Pivot: nothing re-pivoted{0}",
                skipped > 0 ? " " + ModelViewLocalization.Format("model_editor.transform.pivot_unsupported_suffix", "({0} unsupported)", skipped) : "."));
            return;
        }

        // All re-pivoted objects share a single PivotCommand, so one undo reverts the whole
        // operation.
        _undo.Record(new PivotCommand(items));
        string label = mode == 1 ? ModelViewLocalization.Get("model_editor.transform.pivot_bottom", "bottom") : ModelViewLocalization.Get("model_editor.transform.pivot_center", "center");
        string skipSuffix = skipped > 0 ? ModelViewLocalization.Format("model_editor.transform.skipped_suffix", ", {0} skipped", skipped) : "";
        SetStatus(ModelViewLocalization.Format("model_editor.transform.pivot_applied", "Pivot → {0} on {1} object(s){2}.", label, items.Count, skipSuffix));
    }

    /// <summary>Reapply a baked pivot shift to all children.</summary>
    public static void ApplyPivotShift(GameObject root, Vector3 shift)
    {
        // A null root or zero shift does nothing. Like SetPivotSelection, only direct children are
        // moved, each by the same local offset.
        if (root == null || shift == Vector3.zero) return;
        foreach (Transform t in root.transform) t.localPosition += shift;
    }

    /// <summary>Copy Transform: stores the selected root's TRS in the static clipboard.</summary>
    public void CopyTransform()
    {
        // Only the primary selected object is copied, even with several selected.
        GameObject go = _selection.Primary;
        if (go == null) { SetStatus(ModelViewLocalization.Get("model_editor.transform.copy_nothing_selected", "Copy transform: nothing selected.")); return; }
        TransformClipboard.Set(go.transform);
        SetStatus(ModelViewLocalization.Format("model_editor.transform.copied", "Transform copied from '{0}'.", go.name));
    }

    /// <summary>
    /// Paste Transform: applies the clipboard to every selected root as one undoable
    /// <see cref="TransformCommand"/>. mode 0 = all, 1 = position, 2 = rotation, 3 = scale.
    /// </summary>
    public void PasteTransform(int mode)
    {
        if (!TransformClipboard.Has)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.transform.paste_clipboard_empty", "Paste transform: clipboard is empty."));
            return;
        }
        if (!_selection.HasSelection)
        {
            SetStatus(ModelViewLocalization.Get("model_editor.transform.paste_nothing_selected", "Paste transform: nothing selected."));
            return;
        }

        // Works on the raw selected GameObjects rather than document objects, so anything
        // selectable can receive the paste.
        IReadOnlyList<GameObject> sel = _selection.Selected;
        var list = new List<Transform>();
        for (int i = 0; i < sel.Count; i++)
            if (sel[i] != null) list.Add(sel[i].transform);
        if (list.Count == 0) return;

        // All three components are snapshotted whatever the mode, and the command stores all of
        // them for undo.
        var before = new Vector3[list.Count];
        var beforeRot = new Quaternion[list.Count];
        var beforeScale = new Vector3[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            before[i] = list[i].position;
            beforeRot[i] = list[i].rotation;
            beforeScale[i] = list[i].localScale;
        }

        for (int i = 0; i < list.Count; i++)
        {
            Transform t = list[i];
            // Position and rotation are set in world space and scale as localScale. Mode 0 sets
            // all three; modes 1, 2 and 3 each set one.
            if (mode == 0 || mode == 1) t.position = TransformClipboard.Position;
            if (mode == 0 || mode == 2) t.rotation = TransformClipboard.Rotation;
            if (mode == 0 || mode == 3) t.localScale = TransformClipboard.Scale;
        }

        _undo.Record(new TransformCommand(list.ToArray(), before, beforeRot, beforeScale));
        string what = mode == 2 ? ModelViewLocalization.Get("model_editor.transform.paste_mode_rotation", "rotation") : mode == 1 ? ModelViewLocalization.Get("model_editor.transform.paste_mode_position", "position") : mode == 0 ? ModelViewLocalization.Get("model_editor.transform.paste_mode_transform", "transform") : ModelViewLocalization.Get("model_editor.transform.paste_mode_scale", "scale");
        SetStatus(ModelViewLocalization.Format("model_editor.transform.pasted", "Pasted {0} onto {1} object(s).", what, list.Count));
    }

    /// <summary>
    /// Mirror Duplicate: each selected object gets a duplicate reflected across the
    /// common pivot on <paramref name="axis"/> and flipped on that axis. The clones
    /// become the selection.
    /// </summary>
    public void MirrorSelection(int axis) => MirrorSelectionAsync(axis).Forget();

    private async UniTaskVoid MirrorSelectionAsync(int axis)
    {
        if (_busy) return;
        if (!_selection.HasSelection) { SetStatus(ModelViewLocalization.Get("model_editor.arrange.mirror_nothing_selected", "Mirror: nothing selected.")); return; }
        _busy = true;
        try
        {
            List<SceneObject> sel = SelectedObjects();
            // Common pivot = union bounds center of every selected root.
            bool any = false;
            Bounds union = default;
            for (int i = 0; i < sel.Count; i++)
            {
                if (sel[i].Root == null) continue;
                if (!ArrangeTools.TryGetBounds(sel[i].Root, out Bounds b)) continue;
                if (!any) { union = b; any = true; }
                else union.Encapsulate(b);
            }
            // With no bounds at all the pivot is 0, which mirrors across the world plane. Example
            // on x: a union centre of 2 puts a source at x = 5 at 2·2 − 5 = −1.
            float pivot = any ? (axis == 0 ? union.center.x : axis == 1 ? union.center.y : union.center.z) : 0f;

            var made = new List<GameObject>();
            int failed = 0;
            for (int i = 0; i < sel.Count; i++)
            {
                if (sel[i] == null || sel[i].Root == null) { failed++; continue; }
                Transform src = sel[i].Root.transform;
                // The duplicate is made first, then its position is overwritten below, which
                // replaces the DuplicateOffset the duplicate was placed with.
                GameObject go = await DuplicateOneAsync(sel[i]);
                if (go == null) { failed++; continue; }
                Transform t = go.transform;
                Vector3 p = src.position;
                // Vector3 indexing maps 0, 1 and 2 to x, y and z, so only the mirrored axis
                // coordinate is reflected.
                p[axis] = 2f * pivot - p[axis];
                t.position = p;
                Quaternion r = src.rotation;
                // The rotation keeps the quaternion component of the mirrored axis and negates the
                // other two. For axis 0, (x, y, z, w) becomes (x, −y, −z, w).
                t.rotation = new Quaternion(axis == 0 ? r.x : -r.x, axis == 1 ? r.y : -r.y, axis == 2 ? r.z : -r.z, r.w);
                Vector3 s = src.localScale;
                // Negating one scale component flips the clone along that axis. A scale of (1,2,1)
                // mirrored on y becomes (1,−2,1).
                s[axis] = -s[axis];
                t.localScale = s;
                made.Add(go);
            }

            // The clones replace the selection only when at least one was made; otherwise the
            // selection is left as it was.
            if (made.Count > 0) _selection.SetMany(made);
            string failSuffix = failed > 0 ? " " + ModelViewLocalization.Format("model_editor.status.failed_suffix", "({0} failed)", failed) : "";
            // Indexing "XYZ" by the axis gives the letter shown in the status line.
            SetStatus(ModelViewLocalization.Format("model_editor.arrange.mirrored", "Mirrored {0} object(s) across {1}{2}.", made.Count, "XYZ"[axis], failSuffix));
        }
        catch (Exception ex)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.arrange.mirror_error", "Mirror ERROR: {0}", ex.Message));
            Debug.LogError("[RuntimeModelIo] Mirror failed: " + ex);
        }
        finally { _busy = false; }
    }

    /// <summary>Duplicate (ctrl/cmd +D): clones the selection one by one
    /// and selects the new clones.</summary>
    public void DuplicateSelection()
    {
        // Both guards run before the async work starts, so a busy controller or an empty selection
        // never reaches it.
        if (_busy) return;
        if (!_selection.HasSelection) { SetStatus(ModelViewLocalization.Get("model_editor.status.duplicate_nothing_selected", "Duplicate: nothing selected.")); return; }
        DuplicateSelectionAsync().Forget();
    }

    private async UniTaskVoid DuplicateSelectionAsync()
    {
        _busy = true;
        try
        {
            // The selection is copied before the loop, so cloning cannot change what is being
            // iterated; the clones are selected only at the end.
            var sources = new List<GameObject>(_selection.Selected);
            var clones = new List<GameObject>();
            int failed = 0;
            for (int i = 0; i < sources.Count; i++)
            {
                // Selected GameObjects that are not document objects fail and are counted in
                // failed.
                SceneObject obj = _document.FindObject(sources[i]);
                GameObject go = obj != null ? await DuplicateOneAsync(obj) : null;
                if (go != null) clones.Add(go);
                else failed++;
            }
            if (clones.Count > 0) _selection.SetMany(clones);
            string failSuffix = failed > 0 ? " " + ModelViewLocalization.Format("model_editor.status.failed_suffix", "({0} failed)", failed) : "";
            SetStatus(ModelViewLocalization.Format("model_editor.status.duplicated", "Duplicated {0} object(s){1}.", clones.Count, failSuffix));
        }
        catch (Exception e)
        {
            SetStatus(ModelViewLocalization.Format("model_editor.status.duplicate_error", "Duplicate ERROR: {0}", e.Message));
            Debug.LogError("[RuntimeModelIo] Duplicate failed: " + e);
        }
        finally { _busy = false; }
    }

    /// <summary>Duplicates one scene object: TriLib models are reloaded from their asset,
    /// other models cloned, lights and prefabs respawned. Null when it can't be duplicated.</summary>
    private async UniTask<GameObject> DuplicateOneAsync(SceneObject obj)
    {
        // Models carrying a TriLib AssetUnloader anywhere in their hierarchy, inactive parts
        // included, are reloaded from the library; other models are cloned with Instantiate.
        if (obj is ModelEntry src)
            return src.Root != null && src.Root.GetComponentInChildren<TriLibCore.AssetUnloader>(true) != null
                ? await DuplicateModelByReloadAsync(src)
                : CloneModelInstant(src);
        if (obj is LightObject lo) return DuplicateLight(lo);
        if (obj is PrefabEntry pe) return await DuplicatePrefabAsync(pe);
        // Groups and any other kind return null, which callers count as a failure.
        return null;
    }

    private GameObject CloneModelInstant(ModelEntry src)
    {
        if (src == null || src.Root == null || SceneController == null) return null;

        // Before cloning, the source's glTFast import is released from its handle and registered
        // with SceneController. The clone's copied handles are destroyed below, so no handle on
        // either object holds the import that both now reference.
        GltfImportHandle handle = src.Root.GetComponentInChildren<GltfImportHandle>(true);
        if (handle != null)
        {
            GLTFast.GltfImport stolen = handle.Release();
            if (stolen != null) SceneController.RegisterImportedResources(stolen);
        }

        GameObject clone = UnityEngine.Object.Instantiate(src.Root, src.Root.transform.parent);
        clone.name = src.Root.name;

        foreach (GltfImportHandle h in clone.GetComponentsInChildren<GltfImportHandle>(true))
            UnityEngine.Object.Destroy(h);
        // Outline hull objects copied from the source are destroyed, so the clone starts without
        // the source's outline.
        foreach (OutlineHull oh in clone.GetComponentsInChildren<OutlineHull>(true))
            if (oh != null) UnityEngine.Object.Destroy(oh.gameObject);

        // Example: a source at (2,0,3) gives a clone at (2.5,0,3.5). The stored bounds are shifted
        // by the same offset so they match the clone.
        clone.transform.position = src.Root.transform.position + DuplicateOffset;
        Bounds localBounds = src.Bounds;
        localBounds.center += DuplicateOffset;

        SceneController.AddRuntimeModelPlaced(clone, src.HasBounds, localBounds);

        // The new entry copies the source's link fields. Each override is cloned, not shared, so
        // editing the copy leaves the source alone.
        ModelEntry novEntry = _document.Add(src.DisplayName, clone, src.HasBounds, localBounds);
        novEntry.SourceFileName = src.SourceFileName;
        novEntry.AssetId = src.AssetId;
        novEntry.PrimitiveType = src.PrimitiveType;
        novEntry.PivotChildShift = src.PivotChildShift;
        novEntry.Hidden = src.Hidden;
        for (int i = 0; i < src.Overrides.Count; i++)
            novEntry.Overrides.Add(src.Overrides[i].Clone());
        // Overrides are applied only when there are any, so the clone's materials match the
        // source's customised look.
        if (novEntry.Overrides.Count > 0) OverrideApplier.ApplyAll(novEntry);

        // Each instant clone gets its own add command for undo.
        _undo.Record(new AddRemoveCommand(this, clone, novEntry, src.HasBounds, localBounds, isAdd: true));
        return clone;
    }

    private async UniTask<GameObject> DuplicateModelByReloadAsync(ModelEntry src)
    {
        // Returns null when the model has no library asset or the asset holds no bytes; the caller
        // then counts a failure.
        ProjectAsset asset = !string.IsNullOrEmpty(src.AssetId) ? _document.Library.FindById(src.AssetId) : null;
        if (asset == null || asset.Bytes == null) return null;

        Transform t = src.Root.transform;
        var ov = new List<MaterialOverride>();
        // Copies of the overrides are handed to RestoreModelAsync, which installs and applies them
        // on the new entry.
        for (int i = 0; i < src.Overrides.Count; i++) ov.Add(src.Overrides[i].Clone());

        // An asset without a stored extension is loaded as glb.
        bool ok = await RestoreModelAsync(asset.Bytes,
            string.IsNullOrEmpty(asset.SourceExt) ? "glb" : asset.SourceExt,
            src.DisplayName, t.position + DuplicateOffset, t.rotation, t.localScale, ov);
        if (!ok || _document.Models.Count == 0) return null;

        // Takes the entry that RestoreModelAsync appended last to the document's model list.
        ModelEntry novEntry = _document.Models[_document.Models.Count - 1];
        // The reloaded hierarchy sits in its loaded positions, so the source's accumulated pivot
        // shift is stored on the copy and applied to its children again.
        if (src.PivotChildShift != Vector3.zero)
        {
            novEntry.PivotChildShift = src.PivotChildShift;
            ApplyPivotShift(novEntry.Root, src.PivotChildShift);
        }

        // RestoreModelAsync records no undo, so the add command is recorded here.
        _undo.Record(new AddRemoveCommand(this, novEntry.Root, novEntry, novEntry.HasBounds, novEntry.Bounds, isAdd: true));
        return novEntry.Root;
    }

    private GameObject DuplicateLight(LightObject src)
    {
        SceneObjectController soc = EditorServices.Get<SceneObjectController>();
        if (soc == null || src == null || src.Root == null) return null;

        var single = new List<GameObject>();
        single.Add(src.Root);
        // The single light is serialized to a DTO, renamed to the source's display name, and
        // respawned through SceneObjectController.
        List<SceneSerializer.LightDto> dtos = SceneSerializer.LightsToDtos(single);
        if (dtos.Count == 0) return null;

        dtos[0].name = src.DisplayName;
        GameObject clone = soc.SpawnLightFromDto(dtos[0], null);
        if (clone == null) return null;

        // The offset is added after spawning, so the clone sits at the source position plus
        // DuplicateOffset.
        clone.transform.position += DuplicateOffset;
        SceneObject obj = _document.FindObject(clone);
        // Undo is recorded only when the spawned light is registered in the document.
        if (obj != null) _undo.Record(new AddSceneObjectCommand(soc, obj, isAdd: true));
        return clone;
    }

    private async UniTask<GameObject> DuplicatePrefabAsync(PrefabEntry src)
    {
        if (src == null || src.Root == null || string.IsNullOrEmpty(src.PrefabAssetId)) return null;

        Transform t = src.Root.transform;
        // recordUndo is false, so the single undo step is recorded below with the entry taken from
        // the end of the document's prefab list.
        bool ok = await RestorePrefabAsync(src.PrefabAssetId,
            t.position + DuplicateOffset, t.rotation, t.localScale,
            src.DisplayName, recordUndo: false);
        if (!ok || _document.Prefabs.Count == 0) return null;

        PrefabEntry novEntry = _document.Prefabs[_document.Prefabs.Count - 1];
        SceneObjectController soc = EditorServices.Get<SceneObjectController>();
        if (soc != null) _undo.Record(new AddSceneObjectCommand(soc, novEntry, isAdd: true));
        return novEntry.Root;
    }
}
