/*
 * Parses the scene document carried as extension bytes of a loaded model and applies it to the
 * wrapper object the import landed under. PrepareObjects pairs the wrapper's children with the
 * document's model entries by index, rebuilds groups, attaches the per-object extras, and marks
 * the wrapper with a ViewerObjectMap so later calls only reuse the stored map. Apply runs
 * PrepareObjects and then replaces the spawned lights and sets camera, skybox, sun, post effects
 * and fog before raising Applied. Clear resets lights, post effects and fog to a default
 * environment and forgets the model roots and wrapper.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

// Applies a loaded scene document inside the viewer: rebuilds its groups and
// per-object extras, spawns its lights, applies its camera, skybox and post effects.
public class SceneViewerExtras : MonoBehaviour
{
    /// <summary>
    /// When false, Apply leaves the main camera's pose and field of view untouched.
    /// </summary>
    [SerializeField] bool _applyCamera = true;

    /// <summary>
    /// Lights owned by this component; every Apply and Clear destroys them all before anything new
    /// is spawned.
    /// </summary>
    readonly List<GameObject> _spawnedLights = new List<GameObject>();
    readonly List<GameObject> _modelRoots    = new List<GameObject>();

    // Model roots of the last multi-model load; empty for a single model.
    public IReadOnlyList<GameObject> LastModelRoots => _modelRoots;

    public event System.Action Applied;          // fires after extras are written
    /// <summary>
    /// Set only when a document parses and the wrapper is non-null; Clear resets it to null.
    /// </summary>
    public GameObject LastWrapper { get; private set; }
    [SerializeField] Material _skybox;           // applied as the scene skybox; cubemap bound if Baked environment
    [SerializeField] Transform _lightRoot;

    [SerializeField] VolumeProfile _postProfile;  // volume the panel edits — applied per scene ext

    static SceneSerializer.SceneDocDto Parse(byte[] extBytes)
    {
        if (extBytes == null || extBytes.Length == 0) return null;
        // Trailing NUL and space padding is trimmed before deserializing; null or empty bytes give
        // null, which makes callers return early.
        var txt = Encoding.UTF8.GetString(extBytes).TrimEnd('\0', ' ');
        return SceneSerializer.Deserialize(txt);
    }

    // Rebuilds groups and per-object extras once per wrapper and records
    // the model roots of a multi-model scene.
    public void PrepareObjects(byte[] extBytes, GameObject wrapper)
    {
        var dto = Parse(extBytes);
        if (dto == null || wrapper == null) return;
        LastWrapper = wrapper;

        // A wrapper already processed keeps its groups and extras; only the model-root list is
        // rebuilt, so nothing is reparented or attached twice.
        var existing = wrapper.GetComponent<ViewerObjectMap>();
        if (existing != null && existing.Applied)
        {
            FillModelRoots(existing.Map, dto, wrapper);
            return;
        }

        // Several models may arrive under one extra import root.
        var root = wrapper.transform;
        // Example: a document listing 3 models, with the wrapper holding one child that has 3 or
        // more children, descends into that child. With 3 direct children, or too few
        // grandchildren, the wrapper itself stays the root.
        if (dto.models != null && dto.models.Count > 1 && root.childCount == 1 && root.GetChild(0).childCount >= dto.models.Count)
            root = root.GetChild(0);

        var map    = new Dictionary<string, GameObject>();
        var models = new List<GameObject>();
        if (dto.models != null)
        {
            // Pairing is by index: the i-th child matches the i-th model entry, and surplus
            // children or entries are ignored. Entries without an id are still grouped but cannot
            // be found in the map.
            for (var i = 0; i < dto.models.Count && i < root.childCount; i++)
            {
                var go = root.GetChild(i).gameObject;
                models.Add(go);
                if (!string.IsNullOrEmpty(dto.models[i].id)) map[dto.models[i].id] = go;
            }
        }

        // Groups are created under root first so the models can move into them; passing true to
        // SetParent keeps each model's world placement.
        var groups = SceneSerializer.RebuildGroupGos(dto.groups, root);
        for (var i = 0; i < models.Count; i++)
        {
            var groupId = dto.models[i].groupId;
            if (!string.IsNullOrEmpty(groupId) && groups.TryGetValue(groupId, out var group))
                models[i].transform.SetParent(group.transform, true);
        }
        // Group ids go in after model ids, so a group sharing an id with a model replaces that
        // model in the map.
        foreach (var pair in groups) map[pair.Key] = pair.Value;

        SceneSerializer.ApplyObjectExtrasToGos(map, dto.interactions, dto.colliders, dto.useLabels, dto.variantSwitchers, dto.visToggles,
                                               dto.poseCyclers, dto.animCyclers, dto.sequences, dto.stateCyclers, dto.subModels);

        // This marker is what makes a second PrepareObjects call on the same wrapper take the
        // early-return branch.
        var objectMap = wrapper.AddComponent<ViewerObjectMap>();
        objectMap.Map = map;
        objectMap.Applied = true;
        FillModelRoots(map, dto, wrapper);
        SceneContentSignal.Bump();
    }

    void FillModelRoots(Dictionary<string, GameObject> map, SceneSerializer.SceneDocDto dto, GameObject wrapper)
    {
        _modelRoots.Clear();
        // A single-model or model-less document leaves the list empty, as LastModelRoots promises.
        if (map == null || dto.models == null || dto.models.Count <= 1) return;
        for (var i = 0; i < dto.models.Count; i++)
        {
            var id = dto.models[i].id;
            // Objects that were destroyed or no longer sit under the wrapper are skipped.
            if (!string.IsNullOrEmpty(id) && map.TryGetValue(id, out var go) && go != null && go.transform.IsChildOf(wrapper.transform))
                _modelRoots.Add(go);
        }
    }

    // Applies the whole scene document: objects, lights, camera, skybox,
    // sun, post effects and fog.
    public void Apply(byte[] extBytes, GameObject wrapper)
    {
        var dto = Parse(extBytes);
        // A document that does not parse leaves everything as it was, including previously spawned
        // lights.
        if (dto == null) return;

        PrepareObjects(extBytes, wrapper);

        // Clearing first keeps repeated Apply calls from accumulating duplicate lights.
        ClearLights();
        SpawnLights(dto.lights);
        if (_applyCamera) ApplyCamera(dto.camera);

        ApplySkybox(dto.environment, wrapper);
        SceneSerializer.ApplySun(dto.environment, EditorServices.Get<ModelEnvironmentController>());

        // Post effects need both the edited profile and an environment; fog needs only the
        // environment. Without one, both keep their previous settings.
        if (_postProfile != null && dto.environment != null)
            PostFxApplier.Apply(_postProfile, dto.environment.post);
        if (dto.environment != null) PostFxApplier.ApplyFog(dto.environment);
        DynamicGI.UpdateEnvironment();
        // Raised even when the wrapper was null and no objects were prepared.
        Applied?.Invoke();
    }

    // The empty-launch and "New scene" path remove saved presentation, not the
    // user's live tool settings (camera projection, transform/key bindings).
    public void Clear()
    {
        ClearLights();
        // A default-constructed environment supplies the reset values; skybox, sun and camera are
        // left as they are.
        var defEnv = new SceneSerializer.EnvironmentDto();
        if (_postProfile != null) PostFxApplier.Apply(_postProfile, defEnv.post);
        PostFxApplier.ApplyFog(defEnv);
        DynamicGI.UpdateEnvironment();
        _modelRoots.Clear();
        LastWrapper = null;
        Applied?.Invoke();
    }

    // ─── Skybox ──────────

    void ApplySkybox(SceneSerializer.EnvironmentDto e, GameObject wrapper)
    {
        // Without a skybox material, ambient intensity below is not applied either.
        if (_skybox == null) return;
        RenderSettings.skybox = _skybox;
        // Source priority: skybox baked into the model → viewer preset by
        // index → flat preset.
        var cube = ExtractBakedSkybox(wrapper);
        // A negative preset index means none; a skybox baked into the model wins over the
        // document's preset.
        if (cube == null && e != null && e.preset >= 0)
            cube = CubemapBuilder.BuildPreset(e.preset);
        if (cube == null) cube = CubemapBuilder.BuildPreset(CubemapBuilder.FlatPresetIndex);
        // The cubemap is bound only if the skybox shader exposes _Tex.
        if (cube != null && _skybox.HasProperty("_Tex"))
            _skybox.SetTexture("_Tex", cube);
        if (e != null)
        {
            if (_skybox.HasProperty("_Exposure")) _skybox.SetFloat("_Exposure", e.exposure);
            if (_skybox.HasProperty("_Rotation")) _skybox.SetFloat("_Rotation", e.rotation);
            SceneSettingsOps.ApplySkyTint(_skybox, new Color(e.tr, e.tg, e.tb));
            RenderSettings.ambientIntensity = e.ambient;
        }
    }

    // A model may carry its skybox as a "SkyboxCarrier" child whose material
    // holds a horizontal strip. Pull the pixels back to the CPU, remove the
    // carrier and build a cubemap from the strip.
    static Cubemap ExtractBakedSkybox(GameObject wrapper)
    {
        if (wrapper == null) return null;
        Transform carrier = null;
        // Only direct children are checked, and the first name containing the marker wins.
        foreach (Transform child in wrapper.transform)
            if (child != null && child.name.Contains("SkyboxCarrier"))
            {
                carrier = child; break;
            }
        if (carrier == null) return null;
        var r   = carrier.GetComponentInChildren<Renderer>();
        var tex = r != null ? MaterialSlots.MainTextureOf(r.sharedMaterial) : null;
        // The carrier is removed even without a texture, so the strip object never stays visible
        // in the scene.
        if (tex == null) { Object.Destroy(carrier.gameObject); return null; }
        // Blitting into a temporary ARGB32 target lets ReadPixels copy the strip to the CPU
        // whatever the source texture's format.
        var rt  = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(tex, rt);
        // ReadPixels reads from RenderTexture.active, so the previous target is saved here and
        // restored afterwards.
        var prev = RenderTexture.active;
        RenderTexture.active = rt;
        var tex2d = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false)
        {
            name = "SkyboxStrip"
        };
        tex2d.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tex2d.Apply();
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);
        Object.Destroy(carrier.gameObject);
        return CubemapBuilder.FromHorizontalStrip(tex2d);
    }

    // ─── Lights ───────────────────────────

    void ClearLights()
    {
        for (var i = 0; i < _spawnedLights.Count; i++)
            if (_spawnedLights[i] != null) Destroy(_spawnedLights[i]);
        _spawnedLights.Clear();
    }

    void SpawnLights(List<SceneSerializer.LightDto> lights)
    {
        if (lights == null) return;
        var parent = _lightRoot != null ? _lightRoot : transform;
        for (var i = 0; i < lights.Count; i++)
        {
            var L = lights[i];
            if (L == null) continue;
            var go = new GameObject("SceneLight");
            _spawnedLights.Add(go);
            // Parenting without keeping world position, then setting the world pose, means the
            // stored light positions are world-space.
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(new Vector3(L.px, L.py, L.pz),
                                                Quaternion.Euler(L.rx, L.ry, L.rz));
            var light = go.AddComponent<Light>();
            // The stored kind is cast straight to LightType, so its integer values must match that
            // enum.
            light.type      = (LightType)L.kind;
            light.color     = new Color(L.cr, L.cg, L.cb);
            light.intensity = L.intensity;
            light.range     = L.range;
            light.spotAngle = L.spotAngle;
            // Shadows map to soft or none; hard shadows are never produced.
            light.shadows   = L.shadows ? LightShadows.Soft : LightShadows.None;
        }
    }

    // ─── Camera ───────────────────────────

    void ApplyCamera(SceneSerializer.CameraDto cam)
    {
        if (cam == null || !cam.has) return;
        var c = Camera.main;
        if (c == null) return;
        c.transform.SetPositionAndRotation(new Vector3(cam.px, cam.py, cam.pz),
                                           Quaternion.Euler(cam.rx, cam.ry, cam.rz));
        // Only pose and field of view are applied; projection mode stays as the user set it.
        c.fieldOfView = cam.fov;
    }

}
