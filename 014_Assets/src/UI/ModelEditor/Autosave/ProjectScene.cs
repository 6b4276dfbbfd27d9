/*
 * Writes the scene into one self-contained container and reads it back. Export goes through the
 * document's visible, active models, prefab instances and lights. It records their transforms and
 * group links and collects every library asset id they refer to, including the ones inside prefab
 * definitions. It then packs the JSON, a preview image and those asset blobs. Import unpacks the
 * container and puts the library assets back. It then restores primitives and models, then
 * prefabs, one at a time, rebuilds groups and reparents the placed objects. Finally it recreates
 * lights, camera and environment and attaches per-object extras through the saved ids.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>Sahneyi self-contained container'a yazar: screenshot + tum modeller/primitifler/isiklar/grup/kamera/environment + kullanilan varliklarin baytlari.</summary>
public static class ProjectSceneExporter
{
    /// <summary>
    /// A null doc still gives a container with camera and environment data but no objects or
    /// assets; a null opt means an unlocked container.
    /// </summary>
    public static byte[] Export(SceneDocument doc, ExportOptimizationSettings opt, byte[] previewJpeg)
    {
        var dto = new SceneSerializer.SceneDocDto();
        var usedAssets = new HashSet<string>();

        if (doc != null)
        {
            // Modeller: spawn primitifler dahil aktif entry'ler — parent grupla birlikte serialize
            for (var i = 0; i < doc.Models.Count; i++)
            {
                var e = doc.Models[i];
                // Hidden or inactive entries are left out of the file entirely, so they will not
                // come back on import.
                if (e == null || e.Root == null || e.Hidden || !e.Root.activeInHierarchy) continue;
                var tr = e.Root.transform;
                // Position and rotation are stored in world space and scale as localScale; prim -1
                // marks an entry loaded from a model asset.
                var m = new SceneSerializer.ModelDto
                {
                    id = e.Id,
                    name = e.DisplayName,
                    assetId = e.AssetId,
                    prim = e.PrimitiveType.HasValue ? (int)e.PrimitiveType.Value : -1,
                    px = tr.position.x, py = tr.position.y, pz = tr.position.z,
                    rx = tr.eulerAngles.x, ry = tr.eulerAngles.y, rz = tr.eulerAngles.z,
                    sx = tr.localScale.x, sy = tr.localScale.y, sz = tr.localScale.z
                };
                var pg = doc.ParentGroupOf(e);
                m.groupId = pg != null ? pg.Id : null;
                m.pvX = e.PivotChildShift.x; m.pvY = e.PivotChildShift.y; m.pvZ = e.PivotChildShift.z;
                m.overrides = SceneSerializer.OverridesToDtos(e.Overrides);
                dto.models.Add(m);
                // usedAssets is a set, so a model or texture used by many entries is packed only
                // once.
                if (!string.IsNullOrEmpty(e.AssetId)) usedAssets.Add(e.AssetId);
                for (var oi = 0; oi < e.Overrides.Count; oi++)
                {
                    var ov = e.Overrides[oi];
                    if (ov == null) continue;
                    if (!string.IsNullOrEmpty(ov.BaseMapId)) usedAssets.Add(ov.BaseMapId);
                    if (!string.IsNullOrEmpty(ov.NormalMapId)) usedAssets.Add(ov.NormalMapId);
                    if (!string.IsNullOrEmpty(ov.EmissionMapId)) usedAssets.Add(ov.EmissionMapId);
                }
            }

            // Prefab instance'lari (kutuphanedeki tanim referans olarak - bytes yine de container'a yazilir)
            for (var i = 0; i < doc.Prefabs.Count; i++)
            {
                var p = doc.Prefabs[i];
                // Prefab instances are skipped by the same hidden and inactive rules as models.
                if (p == null || p.Root == null || p.Hidden || !p.Root.activeInHierarchy) continue;
                var tr = p.Root.transform;
                var pg = doc.ParentGroupOf(p);
                dto.prefabs.Add(new SceneSerializer.PrefabInstDto
                {
                    id = p.Id, assetId = p.PrefabAssetId,
                    px = tr.position.x, py = tr.position.y, pz = tr.position.z,
                    rx = tr.eulerAngles.x, ry = tr.eulerAngles.y, rz = tr.eulerAngles.z,
                    sx = tr.localScale.x, sy = tr.localScale.y, sz = tr.localScale.z,
                    groupId = pg != null ? pg.Id : null,
                    name = p.DisplayName,
                    pvX = p.PivotChildShift.x, pvY = p.PivotChildShift.y, pvZ = p.PivotChildShift.z
                });
                if (!string.IsNullOrEmpty(p.PrefabAssetId)) usedAssets.Add(p.PrefabAssetId);
            }

            // Isiklar
            var lightRoots = new List<GameObject>();
            var lightObjs = new List<LightObject>();
            for (var i = 0; i < doc.Lights.Count; i++)
            {
                var l = doc.Lights[i];
                if (l.Root == null || l.Hidden || !l.Root.activeInHierarchy) continue;
                lightRoots.Add(l.Root);
                lightObjs.Add(l);
            }
            dto.lights = SceneSerializer.LightsToDtos(lightRoots);
            // Pairs group ids with lights by index, which assumes LightsToDtos keeps the order of
            // lightRoots; the bound on both counts keeps a size mismatch from overrunning.
            for (var i = 0; i < dto.lights.Count && i < lightObjs.Count; i++)
            {
                var pg = doc.ParentGroupOf(lightObjs[i]);
                dto.lights[i].groupId = pg != null ? pg.Id : null;
            }

            dto.groups = SceneSerializer.GroupsToDtos(doc, true);
            SceneSerializer.CollectObjectExtras(doc, dto, true);
        }

        var settings = EditorServices.Get<SceneSettings>();
        dto.camera = SceneSerializer.CameraToDto(settings);
        dto.environment = SceneSerializer.EnvToDto(settings);
        SceneSerializer.SunToDto(dto.environment, EditorServices.Get<ModelEnvironmentController>());

        var assets = new List<ContainerAsset>();
        var lib = doc != null ? doc.Library : null;
        if (lib != null)
        {
            // Prefab tanimlarinin icerdigi modelleri ve dokulari de ekle
            // (kume donerken buyur: sabit kopya uzerinden gezilir).
            var snapshot = new List<string>(usedAssets);
            for (var si = 0; si < snapshot.Count; si++)
            {
                var pa = lib.FindById(snapshot[si]);
                if (pa == null || pa.Kind != AssetKind.Prefab) continue;
                var def = lib.GetPrefabDef(snapshot[si]);
                if (def == null || def.nodes == null) continue;
                for (var ni = 0; ni < def.nodes.Count; ni++)
                {
                    var node = def.nodes[ni];
                    if (!string.IsNullOrEmpty(node.assetId)) usedAssets.Add(node.assetId);
                    if (node.overrides != null)
                        for (var oi = 0; oi < node.overrides.Count; oi++)
                        {
                            var ov = node.overrides[oi];
                            if (ov == null) continue;
                            if (!string.IsNullOrEmpty(ov.baseMapId)) usedAssets.Add(ov.baseMapId);
                            if (!string.IsNullOrEmpty(ov.normalMapId)) usedAssets.Add(ov.normalMapId);
                            if (!string.IsNullOrEmpty(ov.emissionMapId)) usedAssets.Add(ov.emissionMapId);
                        }
                }
            }
            // Ids missing from the library or holding no bytes are dropped, and dto.library and
            // the container assets get entries for the same ids in the same order.
            foreach (var id in usedAssets)
            {
                var a = lib.FindById(id);
                if (a == null || a.Bytes == null || a.Bytes.Length == 0) continue;
                dto.library.Add(new SceneSerializer.LibAssetDto { id = a.Id, name = a.Name, kind = (int)a.Kind, ext = a.SourceExt });
                assets.Add(new ContainerAsset { Kind = (byte)a.Kind, Id = a.Id, Blob = a.Bytes });
            }
        }

        var json = SceneSerializer.SerializeDto(dto);
        var jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
        // The container is locked only when opt is given and its lockExport is set.
        return SceneContainer.Pack(jsonBytes, opt != null && opt.lockExport, previewJpeg, assets);
    }
}

/// <summary>Container'daki sahneyi geri yukler: kutuphane varliklari → modeller → grup/kamera/environment.</summary>
public static class ProjectSceneImporter
{
    /// <summary>
    /// Returns how many objects were placed; null arguments, an empty unlock result or JSON with no
    /// model list give 0.
    /// </summary>
    public static async UniTask<int> ImportAsync(byte[] containerBytes, RuntimeModelIo editor, SceneDocument doc)
    {
        if (containerBytes == null || editor == null || doc == null) return 0;
        BusyOverlay.Show(ModelViewLocalization.Get("model_editor.status.restoring", "Loading scene…"));
        // Yielding one frame lets the busy overlay appear before the synchronous unpacking and
        // parsing begins.
        await UniTask.Yield();
        try
        {
        var unpacked = SceneContainer.Unlock(containerBytes);
        if (unpacked == null || unpacked.Length == 0) return 0;
        var json = System.Text.Encoding.UTF8.GetString(unpacked);
        var dto = SceneSerializer.Deserialize(json);
        if (dto == null || dto.models == null) return 0;

        // Blobs are indexed by id; if an id appears twice, the later blob wins.
        var blobs = new Dictionary<string, byte[]>();
        var readAssets = SceneContainer.ReadAssets(containerBytes);
        for (var ri = 0; ri < readAssets.Count; ri++)
            if (readAssets[ri] != null && !string.IsNullOrEmpty(readAssets[ri].Id))
                blobs[readAssets[ri].Id] = readAssets[ri].Blob;

        // Kutuphane varliklarini geri koy
        var lib = doc.Library;
        if (dto.library != null)
        {
            for (var li = 0; li < dto.library.Count; li++)
            {
                var l = dto.library[li];
                if (l == null || string.IsNullOrEmpty(l.id)) continue;
                // Entries whose blob is missing are skipped. AddRaw keeps an existing library
                // asset with the same id, yet the bytes are still written to the autosave store.
                if (!blobs.TryGetValue(l.id, out var bytes) || bytes == null) continue;
                lib.AddRaw(new ProjectAsset { Id = l.id, Kind = (AssetKind)l.kind, Name = l.name, Bytes = bytes, SourceExt = string.IsNullOrEmpty(l.ext) ? "glb" : l.ext });
                AutosaveStore.WriteLibAsset(l.id, bytes, null);
            }
        }

        var placed = 0;
        var placedNodes = new List<(SceneObject, string)>();
        var idMap = new Dictionary<string, SceneObject>();
        var sceneObjects = EditorServices.Get<SceneObjectController>();

        var total = dto.models.Count;
        var i = 0;
        while (i < dto.models.Count)
        {
            var md = dto.models[i];
            if (md != null)
            {
                var ov = SceneSerializer.DtosToOverrides(md.overrides);
                var pos = new Vector3(md.px, md.py, md.pz);
                var rot = Quaternion.Euler(md.rx, md.ry, md.rz);
                var sc = new Vector3(md.sx, md.sy, md.sz);

                // A non-negative prim means a primitive spawned from data; otherwise the entry
                // needs an asset id with a blob, and entries with neither are skipped.
                if (md.prim >= 0)
                {
                    if (sceneObjects != null)
                    {
                        var spawned = sceneObjects.SpawnPrimitiveFromData((PrimitiveType)md.prim, pos, rot, sc, ov, md.name);
                        if (spawned != null)
                        {
                            var sobj = doc.FindObject(spawned);
                            if (sobj != null) { placedNodes.Add((sobj, md.groupId)); if (!string.IsNullOrEmpty(md.id)) idMap[md.id] = sobj; }
                        }
                        placed++;
                    }
                }
                else if (!string.IsNullOrEmpty(md.assetId) && blobs.TryGetValue(md.assetId, out var modelBytes) && modelBytes != null)
                {
                    var rName = md.name;
                    if (string.IsNullOrEmpty(rName))
                    {
                        var la = doc != null && doc.Library != null ? doc.Library.FindById(md.assetId) : null;
                        rName = la != null && !string.IsNullOrEmpty(la.Name) ? la.Name : "Model";
                    }
                    // The counter shows the next object: with placed 2 and total 5 the text reads
                    // "Loading 3/5 — name".
                    BusyOverlay.Progress(ModelViewLocalization.Format("model_editor.status.restoring_progress", "Loading {0}/{1} — {2}", placed + 1, total, rName));

                    var ok = await editor.RestoreModelAsync(modelBytes, "glb", rName, pos, rot, sc, ov, md.assetId);
                    if (ok)
                    {
                        placed++;
                        // The last entry of doc.Models is taken as the one just restored, which
                        // depends on RestoreModelAsync appending to that list.
                        if (doc.Models.Count > 0)
                        {
                            var me = doc.Models[doc.Models.Count - 1];
                            placedNodes.Add((me, md.groupId));
                            if (!string.IsNullOrEmpty(md.id)) idMap[md.id] = me;
                            var piv = new Vector3(md.pvX, md.pvY, md.pvZ);
                            // A zero pivot means no shift was saved, so nothing is applied.
                            if (piv != Vector3.zero) { me.PivotChildShift = piv; RuntimeModelIo.ApplyPivotShift(me.Root, piv); }
                        }
                    }
                }
            }
            i++;
        }

        if (dto.prefabs != null)
        {
            var pt = 0;
            // Prefabs are restored only after every model, and each await finishes before the next
            // begins, so the last entry of doc.Prefabs is the one just added.
            while (pt < dto.prefabs.Count)
            {
                var pd = dto.prefabs[pt];
                if (pd != null && !string.IsNullOrEmpty(pd.assetId))
                {
                    var ok = await editor.RestorePrefabAsync(pd.assetId,
                        new Vector3(pd.px, pd.py, pd.pz), Quaternion.Euler(pd.rx, pd.ry, pd.rz),
                        new Vector3(pd.sx, pd.sy, pd.sz), null, false);
                    if (ok)
                    {
                        placed++;
                        if (doc.Prefabs.Count > 0)
                        {
                            var pe = doc.Prefabs[doc.Prefabs.Count - 1];
                            placedNodes.Add((pe, pd.groupId));
                            if (!string.IsNullOrEmpty(pd.id)) idMap[pd.id] = pe;
                            var piv = new Vector3(pd.pvX, pd.pvY, pd.pvZ);
                            if (piv != Vector3.zero) { pe.PivotChildShift = piv; RuntimeModelIo.ApplyPivotShift(pe.Root, piv); }
                        }
                    }
                }
                pt++;
            }
        }

        var modelRoot = EditorServices.Get<ModelSceneController>();
        // Groups are rebuilt only after all objects exist, so every placed node can be reparented
        // by the group id saved with it; the new groups go under the model root when that
        // controller is present.
        var groups = SceneSerializer.RebuildGroups(doc, dto.groups, modelRoot != null ? modelRoot.ModelRoot : null);
        for (var k = 0; k < placedNodes.Count; k++)
            SceneSerializer.ReparentIntoGroup(groups, placedNodes[k].Item1, placedNodes[k].Item2);
        SceneSerializer.RecreateExtras(dto.lights, dto.camera, dto.environment, groups);
        // Group ids are merged into idMap so extras can target groups too; a group id equal to an
        // object id replaces that object's entry.
        foreach (var kv in groups) idMap[kv.Key] = kv.Value;
        SceneSerializer.ApplyObjectExtras(idMap, dto.interactions, dto.colliders, dto.useLabels,
            dto.variantSwitchers, dto.visToggles, dto.poseCyclers, dto.animCyclers, dto.sequences, dto.stateCyclers, dto.subModels);

        // The finally block hides the overlay on every exit, including the early returns of 0 and
        // any exception from a restore.
        return placed;
        }
        finally { BusyOverlay.Hide(); }
    }
}
