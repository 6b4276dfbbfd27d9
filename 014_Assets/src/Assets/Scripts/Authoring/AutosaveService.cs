using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static SceneSerializer;

/// <summary>
/// The model-editing autosave: every <c>Interval</c> seconds (default 60s) and on quit/pause it writes the
/// current scene to local storage (<see cref="AutosaveStore"/>); on open it restores it. No backend calls.
/// </summary>
public class AutosaveService : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    /// <summary>
    /// Min only clamps the value in the inspector. Update compares _timer against whatever value is
    /// stored.
    /// </summary>
    [SerializeField, Min(5)] private float _interval = 60f;
    [SerializeField] private bool _restoreOnOpen = true;
    /// <summary>Optional — the toolbar's Save button, so the user sees an immediate "Saved (N model(s))" status line.
    /// Registered via the inspector.</summary>
    [SerializeField] private Button _saveButton;

    private float _timer;
    private bool _restoring;
    private bool _started;
    private string _returnProjectId;   // the local project to restore when leaving Compact
    private bool _persistWasOn;        // last observed "cache assets on import" state (detect off→on to backfill old assets)

    private void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_saveButton != null) _saveButton.onClick.AddListener(SaveNow);
        _persistWasOn = EditorMode.Has(EditorCapsExt.CacheAssetsOnImport);
        EditorMode.Changed += OnCapsChanged;
        EditorMode.Switching += OnPresetSwitching;
    }
    private void OnDisable()
    {
        if (_saveButton != null) _saveButton.onClick.RemoveListener(SaveNow);
        EditorMode.Changed -= OnCapsChanged;
        EditorMode.Switching -= OnPresetSwitching;
    }

    private void OnPresetSwitching(ModePreset next)
    {
        // Switches before Start or during a restore are ignored, which keeps a half-restored scene
        // out of the backup.
        if (!_started || _restoring || _editor == null) return;
        // Switching into Compact from a persisting profile: back up the live scene FIRST so leaving Compact
        // returns to it, and stash the project id to restore then.
        if (next.Equals(EditorMode.Compact) && !EditorMode.IsCompact && EditorMode.Has(EditorCaps.Persist))
        {
            // The save must run before the id is stashed, so the snapshot lands under the project
            // being left.
            SaveNow();
            _returnProjectId = AutosaveStore.CurrentProjectId;
        }
    }

    private void OnCapsChanged()
    {
        bool persistNow = EditorMode.Has(EditorCapsExt.CacheAssetsOnImport);
        // A stashed project id means the previous switch went into Compact, so gaining persistence
        // now means leaving it.
        if (persistNow && !string.IsNullOrEmpty(_returnProjectId))
        {
            // Leaving Compact: switch the library back to the stashed project FIRST, then restore its scene.
            AutosaveStore.CurrentProjectId = _returnProjectId;
            _returnProjectId = null;
            // This is updated before the early return so the next caps change doesn't mistake this
            // one for an off→on switch and backfill again.
            _persistWasOn = persistNow;
            RestoreNowAsync().Forget();
            return;
        }
        if (persistNow && !_persistWasOn) BackfillLibraryBlobs();  // went OFF → ON this session
        _persistWasOn = persistNow;
    }

    /// <summary>Write every library asset held in memory to storage + save once. Covers assets imported while
    /// caching was off, which would otherwise be dropped on the next open. No flush on an empty library.</summary>
    private void BackfillLibraryBlobs()
    {
        var lib = _editor != null && _editor.Document != null ? _editor.Document.Library : null;
        if (lib == null) return;
        int n = 0;
        for (int i = 0; i < lib.Assets.Count; i++)
        {
            var a = lib.Assets[i];
            // Assets without an id or in-memory bytes can't be stored and are skipped. n counts
            // only the ones flushed.
            if (a == null || string.IsNullOrEmpty(a.Id) || a.Bytes == null) continue;
            AutosaveStore.FlushLibAsset(a.Id, a.Bytes, a.Thumb);
            n++;
        }
        if (n > 0 && _editor != null)
            _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.session.backfilled_assets",
                "Full mode: persisted {0} asset(s) imported earlier.", n));
        // The snapshot is written even when n is 0; only the status line depends on n.
        SaveNow();
    }

    /// <summary>Persist NOW: flush not-yet-stored library blobs + write the doc snapshot.
    /// Reachable via <see cref="EditorServices"/>.</summary>
    public void FlushAndSave() => BackfillLibraryBlobs();

    /// <summary>
    /// During a restore the scene is partial, so quitting then must not overwrite the autosave with
    /// it.
    /// </summary>
    private void OnApplicationQuit() { if (_editor != null && !_restoring) SaveNow(); }
    private void OnApplicationPause(bool pause) { if (pause && _editor != null && !_restoring) SaveNow(); }

    private void Start()
    {
        _started = true;
        // The reset path returns early, so nothing is restored in a session opened with the
        // parameter.
        if (ShouldResetLocalData())
        {
            AutosaveStore.ClearAll();
            ProjectCatalog.Reload();
            ProjectCacheService.Bootstrap();            // bank the defaults for the fresh start too
            if (_editor != null) _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.session.local_data_cleared", "Local data cleared (?resetdata=1) — starting empty."));
            return;
        }
        // Always bootstrap the shipped defaults first, before anything restores or opens.
        ProjectCacheService.Bootstrap();
        // A restore needs the inspector flag, both capabilities, an editor and an existing
        // autosave. If any is missing the session starts with just the bootstrapped defaults.
        if (_restoreOnOpen && EditorMode.Has(EditorCapsExt.RestoreOnOpen) && _editor != null
            && EditorMode.Has(EditorCaps.Persist) && AutosaveStore.HasAutosave())
        {
            RestoreAsync().Forget();
        }
    }

    /// <summary>Open with <c>?resetdata=1</c> in the URL to wipe ALL local editor data before anything else loads
    /// (a clean slate where browser devtools are not available). The param stays in the URL on reload, so each
    /// such open re-wipes as well.</summary>
    private static bool ShouldResetLocalData()
    {
        string u = Application.absoluteURL;
        // This is a case-insensitive substring test anywhere in the URL, so "RESETDATA=1" in the
        // query also triggers the wipe.
        return !string.IsNullOrEmpty(u) && u.IndexOf("resetdata=1", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private void Update()
    {
        if (_editor == null || _restoring || !EditorMode.Has(EditorCaps.Persist) || !EditorMode.Has(EditorCapsExt.Autosave)) return;
        // Unscaled time keeps the autosave ticking when Time.timeScale is 0.
        float dt = Time.unscaledDeltaTime;
        // A frame longer than one second adds nothing. For example, a 3 s load hitch doesn't bring
        // the next save forward.
        if (dt > 1f) return;  // skip hitching frames
        _timer += dt;
        // The timer is zeroed rather than reduced by the interval, so overshoot is dropped. A save
        // at 60.4 s starts the next count from 0.
        if (_timer >= _interval) { _timer = 0f; SaveNow(); }
    }

    public void SaveNow()
    {
        if (_editor == null || _restoring || !EditorMode.Has(EditorCaps.Persist)) return;  // Preview: no storage
        var doc = _editor.Document;
        var data = new Data();
        for (int i = 0; i < doc.Models.Count; i++)
        {
            var ent = doc.Models[i];
            if (ent == null || ent.Root == null) continue;
            var t = ent.Root.transform;
            // A null groupId marks an object at the scene root.
            var group = doc.ParentGroupOf(ent);
            var pos = t.position;
            var rot = t.eulerAngles;
            var scale = t.localScale;
            data.models.Add(new Model
            {
                id = ent.Id, name = ent.DisplayName, ext = ExtOf(ent.SourceFileName), assetId = ent.AssetId,
                hidden = ent.Hidden, groupId = group != null ? group.Id : null,
                prim = ent.PrimitiveType.HasValue ? (int)ent.PrimitiveType.Value : -1,
                px = pos.x, py = pos.y, pz = pos.z, rx = rot.x, ry = rot.y, rz = rot.z,
                sx = scale.x, sy = scale.y, sz = scale.z,
                pvX = ent.PivotChildShift.x, pvY = ent.PivotChildShift.y, pvZ = ent.PivotChildShift.z,
                overrides = SceneSerializer.OverridesToDtos(ent.Overrides),
            });
        }
        // Lights: serialized from their roots, then each gets its owning group.
        var lightRoots = new List<GameObject>();
        var lightObjects = new List<LightObject>();
        var lights = doc.Lights;
        for (int i = 0; i < lights.Count; i++)
        {
            if (lights[i].Root == null) continue;
            lightRoots.Add(lights[i].Root);
            lightObjects.Add(lights[i]);
        }
        data.lights = SceneSerializer.LightsToDtos(lightRoots);
        // Pairs by index: the i-th DTO gets the group of the i-th light kept above. The loop stops
        // at the shorter of the two lists.
        for (int i = 0; i < data.lights.Count && i < lightObjects.Count; i++)
        {
            var lg = doc.ParentGroupOf(lightObjects[i]);
            data.lights[i].groupId = lg != null ? lg.Id : null;
        }
        data.groups = SceneSerializer.GroupsToDtos(doc, false);
        // Behaviour composition (the shared walk).
        var extras = new SceneDocDto();
        SceneSerializer.CollectObjectExtras(doc, extras, false);
        data.interactions = extras.interactions;
        data.colliders = extras.colliders;
        data.useLabels = extras.useLabels;
        data.stateCyclers = extras.stateCyclers;
        data.sequences = extras.sequences;
        data.subModels = extras.subModels;
        var settings = EditorServices.Get<SceneSettings>();
        data.camera = SceneSerializer.CameraToDto(settings);
        data.environment = SceneSerializer.EnvToDto(settings);
        SceneSerializer.SunToDto(data.environment, EditorServices.Get<ModelEnvironmentController>());
        // The asset library: one record per asset; stored blobs of assets no longer in it are pruned.
        var lib = doc.Library;
        var libIds = new HashSet<string>();
        for (int i = 0; i < lib.Assets.Count; i++)
        {
            var a = lib.Assets[i];
            if (a == null) continue;
            data.library.Add(new LibAsset
            {
                id = a.Id, name = a.Name, kind = (int)a.Kind, ext = a.SourceExt,
            });
            libIds.Add(a.Id);
        }
        // Stored blobs whose id is not in the library are deleted, so an empty library prunes
        // every stored blob.
        AutosaveStore.PruneLibExcept(libIds);
        // Placement-only prefab instances.
        var prefabs = doc.Prefabs;
        for (int i = 0; i < prefabs.Count; i++)
        {
            var p = prefabs[i];
            if (p == null || p.Root == null) continue;
            var t = p.Root.transform;
            var rot = t.eulerAngles;
            var group = doc.ParentGroupOf(p);
            data.prefabs.Add(new PrefabInst
            {
                id = p.Id, assetId = p.PrefabAssetId, hidden = p.Hidden, groupId = group != null ? group.Id : null,
                name = p.DisplayName,
                px = t.position.x, py = t.position.y, pz = t.position.z, rx = rot.x, ry = rot.y, rz = rot.z,
                sx = t.localScale.x, sy = t.localScale.y, sz = t.localScale.z,
                pvX = p.PivotChildShift.x, pvY = p.PivotChildShift.y, pvZ = p.PivotChildShift.z,
            });
        }
        // The JSON is written before the model blobs are pruned. live holds the ids of every saved
        // model, primitives and library-backed ones included.
        AutosaveStore.WriteJson(JsonUtility.ToJson(data));
        var live = new HashSet<string>();
        for (int i = 0; i < data.models.Count; i++) live.Add(data.models[i].id);
        AutosaveStore.PruneModelsExcept(live);
        _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.session.saved", "Saved ({0} model(s)).", data.models.Count));
    }

    private async UniTask RestoreCoreAsync()
    {
        _restoring = true;
        BusyOverlay.Show(ModelViewLocalization.Get("model_editor.status.restoring", "Loading scene…"));
        // One frame yield so the overlay is drawn before the re-instantiation blocks.
        await UniTask.Yield();  // let the overlay paint before the heavy re-instantiation
        try
        {
            string json = AutosaveStore.ReadJson();
            Data data = null;
            if (!string.IsNullOrEmpty(json))
            {
                // A parse exception is treated like a null result: the status says unreadable and
                // the restore ends with nothing loaded.
                try { data = JsonUtility.FromJson<Data>(json); }
                catch { data = null; }
                if (data == null)
                    _editor.SetStatusMessage(ModelViewLocalization.Get("model_editor.session.autosave_unreadable", "Autosave was unreadable — starting empty."));
            }
            // Without a models list nothing is restored, not even the library. The finally block
            // still clears _restoring and hides the overlay.
            if (data == null || data.models == null) return;
            // The library comes back BEFORE the models, so model placements can take their bytes from it.
            if (data.library != null)
            {
                var lib = _editor.Document.Library;
                for (int i = 0; i < data.library.Count; i++)
                {
                    LibAsset la = data.library[i];
                    if (la == null || string.IsNullOrEmpty(la.id)) continue;
                    var bytes = await AutosaveStore.ReadLibBlobAsync(la.id);
                    // A record whose blob is missing is dropped, not re-added empty. Models
                    // pointing at it then fall back to the per-model store.
                    if (bytes == null) continue;
                    var thumb = await AutosaveStore.ReadLibThumbAsync(la.id);
                    // Records saved without an extension are treated as "glb".
                    lib.AddRaw(new ProjectAsset { Id = la.id, Kind = (AssetKind)la.kind, Name = la.name, Bytes = bytes, Thumb = thumb, SourceExt = string.IsNullOrEmpty(la.ext) ? "glb" : la.ext });
                }
            }
            int n = 0;
            var sceneController = EditorServices.Get<ModelSceneController>();
            var groupMap = SceneSerializer.RebuildGroups(_editor.Document, data.groups,
                                                         sceneController != null ? sceneController.ModelRoot : null);
            var placed = new List<(SceneObject o, string groupId)>();
            // Saved ids are remapped to the reopened objects so behaviour records can find their
            // targets by the old ids.
            var idMap = new Dictionary<string, SceneObject>();   // doc-layer ref remap: old saved id → reopened object
            var sceneObjects = EditorServices.Get<SceneObjectController>();
            for (int i = 0; i < data.models.Count; i++)
            {
                Model md = data.models[i];
                var overrides = SceneSerializer.DtosToOverrides(md.overrides);
                // Procedural toolbox object (prim ≥ 0): respawn through the shared spawn path.
                if (md.prim >= 0)
                {
                    // Without a SceneObjectController, primitives are skipped and not counted.
                    if (sceneObjects != null)
                    {
                        GameObject go = sceneObjects.SpawnPrimitiveFromData(
                            (PrimitiveType)md.prim, new Vector3(md.px, md.py, md.pz),
                            Quaternion.Euler(md.rx, md.ry, md.rz), new Vector3(md.sx, md.sy, md.sz), overrides, md.name);
                        if (go != null)
                        {
                            var obj = _editor.Document.FindObject(go);
                            if (obj != null)
                            {
                                placed.Add((obj, md.groupId));
                                if (!string.IsNullOrEmpty(md.id)) idMap[md.id] = obj;
                                if (md.hidden) obj.SetHidden(true);
                            }
                        }
                        n++;
                    }
                    continue;
                }
                byte[] bytes = null;
                if (!string.IsNullOrEmpty(md.assetId))
                {
                    // The library asset first; its stored blob otherwise.
                    var asset = _editor.Document.Library.FindById(md.assetId);
                    // A library asset restored above is used first; otherwise its stored blob is
                    // read directly.
                    bytes = asset != null ? asset.Bytes : await AutosaveStore.ReadLibBlobAsync(md.assetId);
                }
                // Falls back to the per-model store when there is no asset id or neither library
                // source had bytes.
                if (bytes == null)
                    bytes = await AutosaveStore.ReadModelAsync(md.id, md.ext);
                // A model with no bytes anywhere is dropped: it is not placed, counted or
                // remapped.
                if (bytes == null) continue;
                // n + 1 is the model about to load. With 2 already restored out of 10 saved this
                // shows "Loading 3/10".
                BusyOverlay.Progress(ModelViewLocalization.Format("model_editor.status.restoring_progress", "Loading {0}/{1} — {2}", n + 1, data.models.Count, md.name));
                if (await _editor.RestoreModelAsync(bytes, md.ext, md.name,
                        new Vector3(md.px, md.py, md.pz), Quaternion.Euler(md.rx, md.ry, md.rz),
                        new Vector3(md.sx, md.sy, md.sz), overrides, md.assetId))
                {
                    n++;
                    var ents = _editor.Document.Models;
                    if (ents.Count > 0)
                    {
                        // The model just restored is taken to be the newest entry in Models.
                        var restored = ents[ents.Count - 1];
                        placed.Add((restored, md.groupId));
                        if (!string.IsNullOrEmpty(md.id)) idMap[md.id] = restored;
                        Vector3 sh = new Vector3(md.pvX, md.pvY, md.pvZ);
                        // A zero shift is skipped, which keeps the default pivot of the reopened
                        // model.
                        if (sh != Vector3.zero)
                        {
                            restored.PivotChildShift = sh;
                            RuntimeModelIo.ApplyPivotShift(restored.Root, sh);
                        }
                        if (md.hidden) restored.SetHidden(true);
                    }
                }
            }
            SceneSerializer.RecreateExtras(data.lights, data.camera, data.environment, groupMap);
            // Prefab instances: same save list, parallel path (source = asset library).
            int pc = 0;
            if (data.prefabs != null)
            {
                for (int i = 0; i < data.prefabs.Count; i++)
                {
                    PrefabInst pi = data.prefabs[i];
                    if (pi == null || string.IsNullOrEmpty(pi.assetId)) continue;
                    if (await _editor.RestorePrefabAsync(pi.assetId,
                            new Vector3(pi.px, pi.py, pi.pz), Quaternion.Euler(pi.rx, pi.ry, pi.rz),
                            new Vector3(pi.sx, pi.sy, pi.sz), pi.name, false))
                    {
                        pc++;
                        var prefabsView = _editor.Document.Prefabs;
                        if (prefabsView.Count > 0)
                        {
                            var placed2 = prefabsView[prefabsView.Count - 1];
                            placed.Add((placed2, pi.groupId));
                            if (!string.IsNullOrEmpty(pi.id)) idMap[pi.id] = placed2;
                            Vector3 sh = new Vector3(pi.pvX, pi.pvY, pi.pvZ);
                            if (sh != Vector3.zero) { placed2.PivotChildShift = sh; RuntimeModelIo.ApplyPivotShift(placed2.Root, sh); }
                            if (pi.hidden) placed2.SetHidden(true);
                        }
                    }
                }
            }
            // Reparenting waits until models and prefabs are both placed, since both go through
            // this one list.
            for (int i = 0; i < placed.Count; i++)   // reopen each object into its recorded group (missing ids → no-op)
                SceneSerializer.ReparentIntoGroup(groupMap, placed[i].o, placed[i].groupId);
            // Hidden groups reopen hidden, and the groups join the remap table.
            if (data.groups != null)
                for (int i = 0; i < data.groups.Count; i++)
                    if (data.groups[i] != null && data.groups[i].hidden && groupMap.TryGetValue(data.groups[i].id, out var ghide)) ghide.SetHidden(true);
            // Group ids are added after the objects, so a group sharing an id with an object
            // replaces it in the table.
            foreach (var kv in groupMap) idMap[kv.Key] = kv.Value;
            // Behaviours on the restored objects.
            SceneSerializer.ApplyObjectExtras(idMap, data.interactions, data.colliders, data.useLabels,
                null, null, null, null, data.sequences, data.stateCyclers, data.subModels);
            string prefabText = pc > 0 ? ModelViewLocalization.Format("model_editor.session.restored_autosave_prefabs", ", {0} prefab(s)", pc) : "";
            _editor.SetStatusMessage(ModelViewLocalization.Format("model_editor.session.restored_autosave", "Restored autosave ({0} model(s){1}).", n, prefabText));
        }
        finally
        {
            _restoring = false;  // success or failure: the guards must not latch on a partial restore
            BusyOverlay.Hide();
        }
    }

    private async UniTaskVoid RestoreAsync()
    {
        await RestoreCoreAsync();
    }

    /// <summary>Re-run restore against the current autosave. Skipped while a restore is running.</summary>
    public async UniTask RestoreNowAsync()
    {
        // Unlike RestoreAsync, a concurrent request here is refused while a restore runs.
        if (_editor == null || _restoring) return;
        await RestoreCoreAsync();
    }

    private static string ExtOf(string fileName)
    {
        // A missing name defaults to "glb". A name without a dot is returned whole and not
        // lowercased, e.g. "Mesh.GLB" → "glb", "mesh" → "mesh".
        if (string.IsNullOrEmpty(fileName)) return "glb";
        int i = fileName.LastIndexOf('.');
        return i < 0 ? fileName : fileName.Substring(i + 1).ToLowerInvariant();
    }

    [Serializable] public class Data
    {
        public int version = 1;
        public List<Model> models = new List<Model>();
        public List<LightDto> lights = new List<LightDto>();
        public CameraDto camera = new CameraDto();  // authoring camera, autosaved alongside the scene
        public EnvironmentDto environment = new EnvironmentDto();  // authoring skybox/fog, autosaved alongside the scene
        // The asset library records (bytes live in the store under each asset's id).
        public List<LibAsset> library = new List<LibAsset>();
        /// <summary>Placement-only prefab instances (catalog asset + transform, no frozen content). Defaults empty so
        /// older autosaves still read.</summary>
        public List<PrefabInst> prefabs = new List<PrefabInst>();
        public List<GroupDto> groups = new List<GroupDto>();  // the outliner's folder structure
        // Interactivity data.
        public List<InteractionDto> interactions = new List<InteractionDto>();
        public List<ColliderDto> colliders = new List<ColliderDto>();
        public List<UseLabelDto> useLabels = new List<UseLabelDto>();
        public List<StateCyclerDto> stateCyclers = new List<StateCyclerDto>();
        public List<SequenceDto> sequences = new List<SequenceDto>();
        public List<SubModelDto> subModels = new List<SubModelDto>();
    }

    /// <summary>One library asset record: id, display name, kind and source extension.</summary>
    [Serializable] public class LibAsset { public string id; public string name; public int kind; public string ext = "glb"; }

    [Serializable] public class PrefabInst
    {
        public string id;        // the instance's save id
        public string assetId;   // the catalog asset
        /// <summary>
        /// Rotations are Euler angles in degrees from eulerAngles, rebuilt with Quaternion.Euler.
        /// </summary>
        public float px, py, pz, rx, ry, rz, sx, sy, sz;
        public bool hidden;      // authored visibility
        public string groupId;   // the group this instance belongs to (empty = scene root)
        // Pivot↔child offset (absent → 0 on deserialize).
        public float pvX, pvY, pvZ;
        public string name;      // display name
    }

    [Serializable] public class Model
    {
        public string id;
        public string name;
        public string ext;
        public string assetId; // library asset the bytes come from (empty → the per-model store)
        public bool hidden;
        public string groupId; // owning group id (empty = scene root) — restore reopens each object under its group
        // Pivot↔child offset: the instance's value rides with the placement record.
        public float pvX, pvY, pvZ;
        public float px, py, pz, rx, ry, rz, sx, sy, sz;
        public int prim = -1;   // PrimitiveType of a procedural (toolbox) object, -1 = model file
        public List<SceneSerializer.OverrideDto> overrides = new List<SceneSerializer.OverrideDto>();
    }
}
