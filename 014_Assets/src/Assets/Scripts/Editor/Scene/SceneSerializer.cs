/*
 * Converts between the live editor scene and plain serializable DTOs, and between those DTOs and
 * JSON text through Unity's JsonUtility. On save, BuildDto and the ToDto helpers read models,
 * groups, lights, camera, environment, sun and per-object components (click actions, state
 * cyclers, sequences, colliders, labels, sub-models) into a SceneDocDto, and Serialize or
 * SerializeDto turns it into text. On open, Deserialize parses the text and stamps its version.
 * RebuildGroups or RebuildGroupGos create group containers, ReparentIntoGroup can move objects
 * into them, ApplyObjectExtras or ApplyObjectExtrasToGos reattach components by object id, and
 * RecreateExtras restores lights, camera and environment. Objects are matched only through their
 * string ids, so ids must stay stable between save and open. Per-feature controls such as variant
 * switchers and pose or clip cyclers are folded into StateCycler on load and are saved back only
 * in the general state-cycler form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Plain-text scene format v2: a scene references the
/// server-synced model library by id (no embedded geometry), rigs roundtrip, and
/// library/prefab/group/light/camera/environment membership is stored explicitly.
/// Missing v1 fields default.
public static class SceneSerializer
{
    /// <summary>
    /// Written into every new SceneDocDto. Migrate raises any lower stored version to this value
    /// and keeps a higher stored version as it was read.
    /// </summary>
    public const int CurrentVersion = 2;

    /// <summary>
    /// Root of the JSON text. JsonUtility writes public fields by name, so renaming a field leaves
    /// that key unread in saved files. A key missing from the text keeps the initializer shown
    /// here, which is how older files load with empty lists and default settings.
    /// </summary>
    [Serializable]
    public class SceneDocDto
    {
        /// <summary>
        /// Text with no version key also reads as CurrentVersion, because the initializer runs
        /// before JsonUtility fills the fields; only an explicit lower number is changed by
        /// Migrate.
        /// </summary>
        public int version = CurrentVersion;
        public List<ModelDto> models = new List<ModelDto>();
        public List<LightDto> lights = new List<LightDto>();
        public CameraDto camera = new CameraDto();
        public EnvironmentDto environment = new EnvironmentDto();
        public List<LibAssetDto> library = new List<LibAssetDto>();
        public List<PrefabInstDto> prefabs = new List<PrefabInstDto>();
        public List<GroupDto> groups = new List<GroupDto>();
        /// <summary>
        /// The lists from interactions to subModels are keyed by object id and applied by
        /// ApplyObjectExtras or ApplyObjectExtrasToGos. CollectObjectExtras never fills
        /// variantSwitchers, visToggles, poseCyclers or animCyclers: it writes click actions to
        /// interactions and all cycling state to stateCyclers.
        /// </summary>
        public List<InteractionDto> interactions = new List<InteractionDto>();
        public List<ColliderDto> colliders = new List<ColliderDto>();
        public List<UseLabelDto> useLabels = new List<UseLabelDto>();
        public List<VariantSwitcherDto> variantSwitchers = new List<VariantSwitcherDto>();
        public List<VisToggleDto> visToggles = new List<VisToggleDto>();
        public List<PoseCyclerDto> poseCyclers = new List<PoseCyclerDto>();
        public List<AnimCyclerDto> animCyclers = new List<AnimCyclerDto>();
        public List<SequenceDto> sequences = new List<SequenceDto>();
        public List<StateCyclerDto> stateCyclers = new List<StateCyclerDto>();
        public List<SubModelDto> subModels = new List<SubModelDto>();
    }

    /// <summary>
    /// Per-object sub-model tag. On load, index and name go to SubModel.Index and Label and
    /// fallback goes to SubModel.Fallback. On save, fallback takes the object's display name, and a
    /// missing index key reads as 1.
    /// </summary>
    [Serializable] public class SubModelDto { public string id; public int index = 1; public string name = ""; public string fallback = ""; }

    /// <summary>
    /// Keeps a stored click action within 0 to 3 and turns anything else into 0, which
    /// CollectObjectExtras treats as no action and does not save. For example, 2 stays 2, while 5
    /// or -1 become 0.
    /// </summary>
    private static int ClampAction(int a)
    {
        if (a < 0 || a > 3) return 0;
        return a;
    }
    /// <summary>
    /// Mirror of a UseLabel component: r, g, b, a form PanelColor and tr, tg, tb, ta form
    /// TextColor. size maps to TextSize, labelSize to LabelSize, and source is the integer value of
    /// LabelSource. bg and font hold a sprite id and a font name, saved as empty strings rather
    /// than null.
    /// </summary>
    [Serializable] public class UseLabelDto
    {
        public string id; public string text;
        public float r, g, b; public int source;
        public float size = 28f;
        public float labelSize = 1f;
        public float a = 0.85f;
        public string bg = "";
        public string font = "";
        public float tr = 1f, tg = 1f, tb = 1f, ta = 1f;
    }
    /// <summary>
    /// One ClickAction per object id. On load, action passes through ClampAction and on sets the
    /// component's enabled flag; a missing on key reads as enabled.
    /// </summary>
    [Serializable] public class InteractionDto { public string id; public int action; public bool on = true; }
    // State sets (authored by hand). No spin / player-proximity on purpose.
    /// A slot's colour or diffuse-map override, captured per-slot (like overrides).
    [Serializable] public class VariantSlotDto { public int slot; public bool hasColor; public float r, g, b, a = 1f; public bool hasMap; public string mapId; }
    /// <summary>
    /// On load, each variant becomes a StateCycler state with HasMaterials set and its slots copied
    /// in order; a null name becomes an empty string.
    /// </summary>
    [Serializable] public class VariantDto { public string name; public List<VariantSlotDto> slots = new List<VariantSlotDto>(); }
    /// <summary>
    /// Per-feature switcher. index goes to StateCycler.Index exactly as stored, and on sets whether
    /// the cycler is enabled.
    /// </summary>
    [Serializable] public class VariantSwitcherDto { public string id; public bool on; public int index; public List<VariantDto> variants = new List<VariantDto>(); }
    /// <summary>
    /// On load this becomes a ClickAction with Action 1, not a state cycler, so it shares the
    /// click-action component with InteractionDto.
    /// </summary>
    [Serializable] public class VisToggleDto { public string id; public bool on; }
    /// <summary>
    /// Rotation is stored as raw quaternion components, not Euler angles. rw and the scale default
    /// to 1, so a pose with absent keys reads as identity rotation at unit scale.
    /// </summary>
    [Serializable] public class PoseStateDto { public string name; public float px, py, pz; public float rx, ry, rz, rw = 1f; public float sx = 1f, sy = 1f, sz = 1f; }
    /// <summary>
    /// On load, each pose becomes a transform-only state, and pingpong, easing and duration are
    /// copied onto the StateCycler unchanged.
    /// </summary>
    [Serializable] public class PoseCyclerDto { public string id; public bool on; public int index; public bool pingpong; public int easing; public float duration = 0.5f; public List<PoseStateDto> states = new List<PoseStateDto>(); }
    /// <summary>
    /// targets holds object ids, not references; ApplyInteractionComponents resolves them against
    /// whatever objects are live at load time.
    /// </summary>
    [Serializable] public class SeqStepDto { public string name; public List<string> targets = new List<string>(); }   // step = several models at once
    /// <summary>
    /// index defaults to -1 and is copied to InteractionSequence.Index unchanged, without being
    /// checked against the step count.
    /// </summary>
    [Serializable] public class SequenceDto { public string id; public bool on; public int index = -1; public List<SeqStepDto> steps = new List<SeqStepDto>(); }
    /// <summary>
    /// Each clip name becomes a state that carries only Clip, with a null entry read as an empty
    /// string.
    /// </summary>
    [Serializable] public class AnimCyclerDto { public string id; public bool on; public List<string> clips = new List<string>(); }
    // General state cycler: each state = vis + transform + materials + clip.
    [Serializable] public class StateDto
    {
        /// <summary>
        /// Flags gate each part of a state: the transform fields apply only when hasTransform is
        /// set, and slots only when hasMaterials is set. A null clip is read back as an empty
        /// string.
        /// </summary>
        public string name;
        /// <summary>
        /// Rotation is quaternion x, y, z, w. rw defaults to 1 along with the unit scale, so absent
        /// keys give an identity transform.
        /// </summary>
        public bool hasTransform; public float px, py, pz; public float rx, ry, rz; public float rw = 1f, sx = 1f, sy = 1f, sz = 1f;
        public bool hasMaterials; public List<VariantSlotDto> slots = new List<VariantSlotDto>();
        public string clip = "";
    }
    /// <summary>
    /// The only cycler form written on save. On load, index is clamped to the valid state range:
    /// index 4 with 3 states becomes 2, and any index with no states becomes 0.
    /// </summary>
    [Serializable] public class StateCyclerDto
    {
        public string id; public bool on; public int index;
        public bool pingpong; public int easing; public float duration = 0.5f;
        public List<StateDto> states = new List<StateDto>();
    }

    // Editor-authored colliders on a level object (not the model's own MeshColliders).
    [Serializable] public class ColliderDto
    {
        /// <summary>
        /// kind is the integer value of ColliderKind. Only the fields for the matching collider
        /// shape are read or written, and the others keep these defaults in both directions.
        /// </summary>
        public string id; public int kind;
        public float cx, cy, cz;
        public float sx = 1f, sy = 1f, sz = 1f; // box size
        public float radius = 0.5f;             // sphere / capsule
        public float height = 2f;               // capsule
        public int direction = 1;               // capsule axis 0 x,1 y,2 z
        public bool trigger;
    }

    [Serializable]
    public class LibAssetDto
    {
        public string id; public string name; public int kind; public string ext = "glb";
    }

    [Serializable]
    public class PrefabInstDto
    {
        /// <summary>
        /// One placed library asset: assetId names the asset, groupId the owning group, and pv the
        /// pivot offset. The rotation is three Euler angles.
        /// </summary>
        public string id; public string assetId;
        public float px, py, pz, rx, ry, rz; public float sx = 1f, sy = 1f, sz = 1f;
        public string groupId;
        public float pvX, pvY, pvZ;
        public string name;
    }

    [Serializable]
    public class GroupDto
    {
        /// <summary>
        /// parentId names another GroupDto's id, or is null for a top-level group. Position and
        /// Euler rotation are world-space and scale is local, matching what GroupsToDtos reads and
        /// what the rebuild methods write.
        /// </summary>
        public string id; public string name; public string parentId;
        public float px, py, pz, rx, ry, rz; public float sx = 1f, sy = 1f, sz = 1f;
        public bool hidden;
    }

    [Serializable]
    public class LightDto
    {
        public int kind; // LightType
        /// <summary>
        /// Rotation is world Euler degrees taken from eulerAngles.
        /// </summary>
        public float px, py, pz, rx, ry, rz;
        public float cr = 1f, cg = 1f, cb = 1f, intensity = 1f, range = 10f, spotAngle = 45f;
        // v2: shadows is no longer forced-on; hidden/group/name are new.
        public bool shadows, hidden;
        /// <summary>
        /// name is the GameObject's name; LightsToDtos does not fill groupId.
        /// </summary>
        public string groupId, name;
    }

    [Serializable]
    public class CameraDto
    {
        /// <summary>
        /// has stays false unless a camera pose was recorded, and RecreateExtras ignores the other
        /// fields while it is false.
        /// </summary>
        public bool has;
        public float px, py, pz, rx, ry, rz, fov = 60f;
    }

    [Serializable]
    public class EnvironmentDto
    {
        /// <summary>
        /// exposure and rotation go to the skybox material's _Exposure and _Rotation when the
        /// shader has them, ambient goes to RenderSettings.ambientIntensity, and tr, tg, tb form
        /// the sky tint.
        /// </summary>
        public float exposure = 1f, rotation, ambient = 1f;
        public float tr = 0.5f, tg = 0.5f, tb = 0.55f;
        // v2: authored sky/fog fields now round-trip (previously dropped by this codec).
        public int preset = -1;
        /// <summary>
        /// Post-processing block. On load it is copied field by field into SceneSettings and then
        /// pushed to the Volume profile.
        /// </summary>
        public PostDto post = new PostDto();
        public bool fog;
        public int fogMode = 1;
        public float fogR = 0.6f, fogG = 0.65f, fogB = 0.7f, fogDen = 0.02f, fogStart = 10f, fogEnd = 80f;
        public GridDto grid = new GridDto();
        /// <summary>
        /// sun is true only after SunToDto has run; while it is false, ApplySun does nothing and
        /// the current light is left as it is.
        /// </summary>
        public bool sun; public float sunYaw, sunVert, sunR = 1f, sunG = 1f, sunB = 1f, sunInt = 1f;
    }
    /// <summary>
    /// Editor grid. on, size, cell and the colour go to GridController.Build on load, and the
    /// colour's alpha defaults to 0.25.
    /// </summary>
    [Serializable]
    public class GridDto { public bool on; public float size = 20f, cell = 1f; public float r = 1f, g = 1f, b = 1f, a = 0.25f; }
    [Serializable]
    public class PostDto
    {
        /// <summary>
        /// Flat set of toggles and values, one for each SceneSettings post property. Each group
        /// starts with its bool toggle, and RecreateExtras copies all of them into settings before
        /// PostFxApplier.Apply reads the settings object.
        /// </summary>
        public bool on; public bool bloom; public float bloomInt = 0.6f, bloomThr = 0.9f, bloomScatter = 0.7f, bloomClamp = 65472f, bloomDirt;
        public float btR = 1f, btG = 1f, btB = 1f;
        public bool wb; public float wbTemp, wbTint;
        public bool color; public float exposure, contrast, saturation, hue;
        public float cfR = 1f, cfG = 1f, cfB = 1f, colorFilterIntensity = 1f;
        public bool tonemap; public int tonemapMode = 1;
        public bool vig; public float viR, viG, viB, vInt = 0.3f, vSmooth = 0.4f; public bool vRounded;
        public bool dof; public int dofMode;
        public float dofGS = 10f, dofGE = 30f, dofGR = 1f, dofFD = 10f, dofFL = 50f, dofAp = 5.6f;
        public bool grain; public int grainType; public float grainInt = 0.3f, grainResp = 0.8f;
        public bool cab; public float cabInt = 0.2f;
        public bool lens; public float lensInt, lensScale = 1f;
        public bool mblur; public float mbInt = 0.5f, mbClamp = 0.05f;
        public bool panini; public float panDist = 0.5f, panCrop = 1f;
        public bool split; public float ssR = 0.5f, ssG = 0.5f, ssB = 0.5f, shR = 0.5f, shG = 0.5f, shB = 0.5f, splitBal;
        public bool smh;
        public float smhSR = 1f, smhSG = 1f, smhSB = 1f, smhSW, smhMR = 1f, smhMG = 1f, smhMB = 1f, smhMW;
        public float smhHR = 1f, smhHG = 1f, smhHB = 1f, smhHW;
        public bool lgg;
        public float liftR = 1f, liftG = 1f, liftB = 1f, liftW, gamR = 1f, gamG = 1f, gamB = 1f, gamW, gainR = 1f, gainG = 1f, gainB = 1f, gainW;
        public bool mixer;
        /// <summary>
        /// The same-channel terms mixRR, mixGG and mixBB default to 100 and all cross terms to 0,
        /// so a file without these keys loads with that diagonal setting.
        /// </summary>
        public float mixRR = 100f, mixRG, mixRB, mixGR, mixGG = 100f, mixGB, mixBR, mixBG, mixBB = 100f;
    }

    [Serializable]
    public class ModelDto
    {
        public string id;            // stable per-placement id (multi-instance, v2)
        public string name;          // display / hierarchy name
        public string sourceHash;    // content hash of the library file
        public string assetId;       // assigned on export once the model is in the library
        public float px, py, pz, rx, ry, rz;
        public float sx = 1f, sy = 1f, sz = 1f;
        public string groupId;       // owning group/parent
        public float pvX, pvY, pvZ;  // pivot offset relative to the object root
        public int prim = -1;        // primitive type builtin library id, or -1 (showcase geometry)
        public List<OverrideDto> overrides = new List<OverrideDto>(); // PBR overrides
    }

    [Serializable]
    public class OverrideDto
    {
        /// <summary>
        /// Each has flag records whether its value is set. A false flag with a value of 0 means no
        /// override, not an override to 0. slot and slotKey identify the material slot, and the map
        /// ids refer to texture library assets.
        /// </summary>
        public int slot; public string slotKey;
        public bool hasBaseColor; public float bcR, bcG, bcB, bcA;
        public bool hasMetallic; public float metallic;
        public bool hasSmoothness; public float smoothness;
        public bool hasEmission; public float emR, emG, emB, emA;
        public bool hasCutoff; public float cutoff;
        public bool hasSurface; public int surface;
        public bool hasOpacity; public float opacity;
        public bool hasEmissionInt; public float emissionInt;
        public bool hasNormalScale; public float normalScale;
        public bool hasOcclusion; public float occlusion;
        public bool hasTiling; public float tileX, tileY;
        public bool hasDoubleSided; public bool doubleSided;
        public bool hasShader; public int shaderMode;
        public string baseMapId;   // texture library asset id
        public string normalMapId;
        public string emissionMapId;
    }

    /// <summary>
    /// The text covers only what BuildDto collects, so lights, camera, environment, library and
    /// prefabs stay at their defaults; the save path that needs them builds the DTO itself and
    /// calls SerializeDto.
    /// </summary>
    public static string Serialize(SceneDocument doc)
        => JsonUtility.ToJson(BuildDto(doc));

    /// Serialize an already-built DTO (save path, which adds library/group/light data).
    public static string SerializeDto(SceneDocDto dto) => JsonUtility.ToJson(dto);

    /// Build the scene-model part of the DTO from the visible objects only.
    public static SceneDocDto BuildDto(SceneDocument doc)
    {
        // A null document gives an empty DTO that still carries the current version, not null.
        // Library, prefabs, lights, camera and environment are never filled by this method.
        var dto = new SceneDocDto();
        if (doc == null) return dto;
        for (int i = 0; i < doc.Models.Count; i++)
        {
            var m = doc.Models[i];
            // Hidden models, models inactive in the hierarchy and models whose Root is gone are
            // all skipped, so the output describes only what is currently visible.
            if (m == null || m.Root == null || m.Hidden || !m.Root.activeInHierarchy) continue;
            // sourceHash takes SourceFileName, and prim holds the cast PrimitiveType value, or -1
            // when the model has none.
            var md = new ModelDto { id = m.Id, name = m.DisplayName, sourceHash = m.SourceFileName,
                                    prim = m.PrimitiveType.HasValue ? (int)m.PrimitiveType.Value : -1 };
            // groupId is the id of the direct parent group, or null when the model sits at the top
            // level.
            var pg = doc.ParentGroupOf(m);
            md.groupId = pg != null ? pg.Id : null;
            for (int j = 0; j < m.Overrides.Count; j++)
            {
                // Empty overrides are dropped. The flag-per-value mapping below is the same one
                // OverridesToDtos uses: a flag is set only for values that are present.
                var o = m.Overrides[j]; if (o == null || o.IsEmpty) continue;
                var od = new OverrideDto { slot = o.SlotIndex, slotKey = o.SlotKey };
                if (o.BaseColor.HasValue) { od.hasBaseColor = true; var c = o.BaseColor.Value; od.bcR = c.r; od.bcG = c.g; od.bcB = c.b; od.bcA = c.a; }
                if (o.Metallic.HasValue)     { od.hasMetallic = true;     od.metallic = o.Metallic.Value; }
                if (o.Smoothness.HasValue)   { od.hasSmoothness = true;   od.smoothness = o.Smoothness.Value; }
                if (o.EmissionColor.HasValue){ od.hasEmission = true;     var e = o.EmissionColor.Value; od.emR = e.r; od.emG = e.g; od.emB = e.b; od.emA = e.a; }
                if (o.AlphaCutoff.HasValue)  { od.hasCutoff = true;       od.cutoff = o.AlphaCutoff.Value; }
                if (o.SurfaceMode.HasValue)  { od.hasSurface = true;      od.surface = o.SurfaceMode.Value; }
                if (o.Opacity.HasValue)      { od.hasOpacity = true;      od.opacity = o.Opacity.Value; }
                if (o.EmissionIntensity.HasValue){ od.hasEmissionInt = true; od.emissionInt = o.EmissionIntensity.Value; }
                if (o.NormalScale.HasValue)  { od.hasNormalScale = true;  od.normalScale = o.NormalScale.Value; }
                if (o.Occlusion.HasValue)    { od.hasOcclusion = true;    od.occlusion = o.Occlusion.Value; }
                if (o.Tiling.HasValue)       { od.hasTiling = true;       od.tileX = o.Tiling.Value.x; od.tileY = o.Tiling.Value.y; }
                if (o.DoubleSided.HasValue)  { od.hasDoubleSided = true;  od.doubleSided = o.DoubleSided.Value; }
                if (o.ShaderMode.HasValue)   { od.hasShader = true;       od.shaderMode = o.ShaderMode.Value; }
                // Texture ids are copied even when null or empty; DtosToOverrides, which reverses
                // this mapping, treats empty ids as no map.
                od.baseMapId = o.BaseMapId; od.normalMapId = o.NormalMapId; od.emissionMapId = o.EmissionMapId;
                md.overrides.Add(od);
            }
            dto.models.Add(md);
        }
        // Replaces the default empty list with the visible groups only, then adds the components
        // of visible models, prefabs and groups in export mode.
        dto.groups = GroupsToDtos(doc, true);
        CollectObjectExtras(doc, dto, true);
        return dto;
    }

    /// Resolve a control's TargetRefs by scene id into live GameObjects (play-time wiring).
    static void ApplyInteractionComponents(System.Func<string, GameObject> resolve,
        List<VariantSwitcherDto> variants, List<VisToggleDto> visToggles, List<PoseCyclerDto> poseCyclers,
        List<AnimCyclerDto> animCyclers, List<SequenceDto> sequences, List<StateCyclerDto> stateCyclers)
    {
        // Records the objects already converted in this call. The first per-feature control to
        // reach an object clears its StateCycler states and later controls append to them. For
        // example, a variant switcher with 2 variants and a pose cycler with 3 poses on the same
        // id give 5 states, and enabled comes from the last control applied.
        var converted = new System.Collections.Generic.HashSet<GameObject>();
        // Finds or adds the StateCycler on the resolved object. It returns null for an empty id or
        // for an id that does not resolve, and the caller then skips that DTO.
        StateCycler Migrate(string id)
        {
            var go = !string.IsNullOrEmpty(id) ? resolve(id) : null;
            if (go == null) return null;
            var sc = go.GetComponent<StateCycler>(); if (sc == null) sc = go.AddComponent<StateCycler>();
            if (converted.Add(go)) sc.States.Clear();
            return sc;
        }
        // Order matters: variant, pose and clip states are appended in that order, visibility
        // toggles then go to ClickAction, full state cyclers replace any state list on their
        // object, and sequences come last.
        if (variants != null) for (int i = 0; i < variants.Count; i++)
        {
            var dto = variants[i]; if (dto == null) continue;
            var sc = Migrate(dto.id); if (sc == null) continue;
            // Index is copied as stored, before any of this switcher's states exist.
            sc.enabled = dto.on; sc.Index = dto.index;
            for (int v = 0; v < dto.variants.Count; v++)
            {
                var vd = dto.variants[v];
                var st = new StateCycler.State { Name = vd.name ?? "", HasMaterials = true };
                for (int s = 0; s < vd.slots.Count; s++) { var sl = vd.slots[s]; st.Slots.Add(new StateCycler.SlotState { Slot = sl.slot, HasColor = sl.hasColor, Color = new Color(sl.r, sl.g, sl.b, sl.a), HasMap = sl.hasMap, MapId = sl.mapId ?? "" }); }
                sc.States.Add(st);
            }
        }
        if (poseCyclers != null) for (int i = 0; i < poseCyclers.Count; i++)
        {
            var p = poseCyclers[i]; if (p == null) continue;
            var sc = Migrate(p.id); if (sc == null) continue;
            sc.enabled = p.on; sc.Duration = p.duration; sc.PingPong = p.pingpong; sc.Easing = p.easing;
            for (int t = 0; t < p.states.Count; t++)
            {
                var sd = p.states[t];
                sc.States.Add(new StateCycler.State { Name = sd.name ?? "", HasTransform = true,
                    Position = new Vector3(sd.px, sd.py, sd.pz), Rotation = new Quaternion(sd.rx, sd.ry, sd.rz, sd.rw), Scale = new Vector3(sd.sx, sd.sy, sd.sz) });
            }
            // The clamp runs after the poses are appended and uses the whole list, including any
            // variant states added earlier; for example, index 5 with 3 states in total becomes 2.
            sc.Index = Mathf.Clamp(p.index, 0, Mathf.Max(0, sc.States.Count - 1));
        }
        if (animCyclers != null) for (int i = 0; i < animCyclers.Count; i++)
        {
            var a = animCyclers[i]; if (a == null) continue;
            // Migrate runs before the clip-list check, so a null clip list still adds the
            // component and, on the first touch, clears its states.
            var sc = Migrate(a.id); if (sc == null || a.clips == null) continue;
            sc.enabled = a.on;
            for (int j = 0; j < a.clips.Count; j++) sc.States.Add(new StateCycler.State { Clip = a.clips[j] ?? "" });
        }
        if (visToggles != null) for (int i = 0; i < visToggles.Count; i++)
        {
            var v = visToggles[i]; if (v == null) continue;
            var go = !string.IsNullOrEmpty(v.id) ? resolve(v.id) : null; if (go == null) continue;
            // Reuses any existing ClickAction and overwrites its action with 1.
            var ca = go.GetComponent<ClickAction>();
            if (ca == null) ca = go.AddComponent<ClickAction>();
            ca.Action = 1; ca.enabled = v.on; // identical feature to the click picker
        }
        if (stateCyclers != null) for (int i = 0; i < stateCyclers.Count; i++)
        {
            var d = stateCyclers[i]; if (d == null) continue;
            var go = !string.IsNullOrEmpty(d.id) ? resolve(d.id) : null; if (go == null) continue;
            // This path does not go through Migrate, so the list is always cleared here, and a
            // full state cycler replaces whatever per-feature controls built on the same object
            // earlier in this call.
            var sc = go.GetComponent<StateCycler>(); if (sc == null) sc = go.AddComponent<StateCycler>();
            sc.enabled = d.on; sc.Duration = d.duration; sc.PingPong = d.pingpong; sc.Easing = d.easing;
            sc.States.Clear();
            for (int s = 0; s < d.states.Count; s++)
            {
                var sd = d.states[s];
                var st = new StateCycler.State { Name = sd.name ?? "", HasTransform = sd.hasTransform,
                    Position = new Vector3(sd.px, sd.py, sd.pz), Rotation = new Quaternion(sd.rx, sd.ry, sd.rz, sd.rw),
                    Scale = new Vector3(sd.sx, sd.sy, sd.sz), HasMaterials = sd.hasMaterials, Clip = sd.clip ?? "" };
                if (sd.slots != null) for (int k = 0; k < sd.slots.Count; k++)
                { var sl = sd.slots[k]; st.Slots.Add(new StateCycler.SlotState { Slot = sl.slot, HasColor = sl.hasColor, Color = new Color(sl.r, sl.g, sl.b, sl.a), HasMap = sl.hasMap, MapId = sl.mapId ?? "" }); }
                sc.States.Add(st);
            }
            // Same clamp as the pose path, so with no states the index becomes 0.
            sc.Index = Mathf.Clamp(d.index, 0, Mathf.Max(0, sc.States.Count - 1));
        }
        if (sequences != null) for (int i = 0; i < sequences.Count; i++)
        {
            var q = sequences[i]; if (q == null) continue;
            var go = !string.IsNullOrEmpty(q.id) ? resolve(q.id) : null; if (go == null) continue;
            var seq = go.GetComponent<InteractionSequence>(); if (seq == null) seq = go.AddComponent<InteractionSequence>();
            // Steps are rebuilt from scratch on each load, and the stored index is used unchanged.
            seq.enabled = q.on; seq.Index = q.index; seq.Steps.Clear();
            for (int s = 0; s < q.steps.Count; s++)
            {
                var st = new InteractionSequence.Step { Name = q.steps[s].name ?? "" };
                if (q.steps[s].targets != null) for (int t = 0; t < q.steps[s].targets.Count; t++)
                {
                    // Persist ids; resolve to objects against whatever is live now.
                    var tid = q.steps[s].targets[t]; st.TargetIds.Add(tid);
                    // A target that does not resolve keeps its id in TargetIds but adds nothing to
                    // Targets, so the two lists can differ in length, and the ids are still
                    // written out on the next save.
                    var tgt = resolve(tid); if (tgt != null) st.Targets.Add(tgt);
                }
                seq.Steps.Add(st);
            }
        }
    }

    /// <summary>
    /// Version of ApplyObjectExtras keyed by GameObject. Entries whose id is missing or empty, or
    /// whose object is absent or destroyed, are skipped without error. Sub-models are applied
    /// first, then click actions, colliders and labels, then cycler and sequence wiring.
    /// </summary>
    public static void ApplyObjectExtrasToGos(Dictionary<string, GameObject> map, List<InteractionDto> interactions, List<ColliderDto> colliders = null, List<UseLabelDto> useLabels = null, List<VariantSwitcherDto> variants = null, List<VisToggleDto> visToggles = null, List<PoseCyclerDto> poseCyclers = null, List<AnimCyclerDto> animCyclers = null, List<SequenceDto> sequences = null, List<StateCyclerDto> stateCyclers = null, List<SubModelDto> subModels = null)
    {
        if (map == null) return;
        // The resolver treats a destroyed object still held in the map as absent, because Unity's
        // null comparison is true for destroyed objects.
        ApplySubModels(id => { GameObject g; return (map.TryGetValue(id, out g) && g != null) ? g : null; }, subModels);
        if (interactions != null)
            for (int i = 0; i < interactions.Count; i++)
            {
                var d = interactions[i]; if (d == null || string.IsNullOrEmpty(d.id)) continue;
                GameObject go;
                if (!map.TryGetValue(d.id, out go) || go == null) continue;
                var ca = go.GetComponent<ClickAction>();
                if (ca == null) ca = go.AddComponent<ClickAction>();
                // The stored action is clamped to 0 through 3, so an out-of-range value loads as 0
                // and is not written again on the next save.
                ca.Action = ClampAction(d.action); ca.enabled = d.on;
            }
        if (colliders != null)
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i]; if (c == null || string.IsNullOrEmpty(c.id)) continue;
                GameObject go;
                // Each entry adds another collider through EditorColliderSet.Add, with its wire
                // hidden, so an object can end up with several colliders.
                if (map.TryGetValue(c.id, out go) && go != null) ApplyCollider(go, c, true);
            }
        if (useLabels != null)
            for (int i = 0; i < useLabels.Count; i++)
            {
                var u = useLabels[i]; if (u == null || string.IsNullOrEmpty(u.id)) continue;
                GameObject go;
                if (map.TryGetValue(u.id, out go) && go != null) ApplyUseLabel(go, u);
            }
        // Runs after the interactions loop, so a visibility toggle on an object that also has an
        // interaction entry overwrites that ClickAction's action with 1.
        ApplyInteractionComponents(id => { GameObject g; return (map.TryGetValue(id, out g) && g != null) ? g : null; },
            variants, visToggles, poseCyclers, animCyclers, sequences, stateCyclers);
    }

    /// <summary>
    /// Finds or adds the UseLabel, copies every stored field onto it, builds the label and then
    /// hides it.
    /// </summary>
    static void ApplyUseLabel(GameObject go, UseLabelDto u)
    {
        var ul = go.GetComponent<UseLabel>();
        if (ul == null) ul = go.AddComponent<UseLabel>();
        ul.Text = u.text;
        ul.TextSize = u.size;
        ul.LabelSize = u.labelSize;
        ul.PanelColor = new Color(u.r, u.g, u.b, u.a);
        ul.Source = (LabelSource)u.source;
        ul.BgSpriteId = u.bg ?? "";
        ul.FontName = u.font ?? "";
        ul.TextColor = new Color(u.tr, u.tg, u.tb, u.ta);
        ul.EnsureLabel();
        ul.SetVisible(false); // gaze-driven at runtime
    }

    /// Rebuild an editor-authored collider from DTO data on an object; the
    /// runtime-picking wire cube (which spawns even inside EditorColliderSet's
    /// Awake) is hidden on reopen — collider viz only exists at edit time.
    static void ApplyCollider(GameObject go, ColliderDto c, bool hideWire)
    {
        var set = go.GetComponent<EditorColliderSet>();
        if (set == null) set = go.AddComponent<EditorColliderSet>();
        // kind is cast straight to ColliderKind, and Add creates a new marker for this entry.
        var kind = (ColliderKind)c.kind;
        var m = set.Add(kind); // creates the collider + its interactable wire outline
        // If Add produced no marker or no collider, the method returns without changing anything.
        if (m == null || m.Col == null) return;
        var center = new Vector3(c.cx, c.cy, c.cz);
        var box = m.Col as BoxCollider;
        // Only the branch that matches the created collider's type runs; a collider that is not a
        // box, sphere or capsule keeps the centre and shape Add gave it.
        if (box != null) { box.center = center; box.size = new Vector3(c.sx, c.sy, c.sz); }
        else if (m.Col is SphereCollider sp) { sp.center = center; sp.radius = c.radius; }
        else if (m.Col is CapsuleCollider cap) { cap.center = center; cap.radius = c.radius; cap.height = c.height; cap.direction = c.direction; }
        // The trigger flag is set after the shape, whatever the collider type.
        m.Col.isTrigger = c.trigger;
        if (m.Wire != null)
        {
            m.Wire.Rebuild();                 // rebuild the wire to match the edited size/pos
            if (hideWire) m.Wire.SetVisible(false); // collider viz only exists at edit time
        }
    }

    /// Collect component extras from the live rigs by object id.
    public static void CollectObjectExtras(SceneDocument doc, SceneDocDto dto, bool exportMode)
    {
        // Reads one object's components and appends one DTO per feature it finds, all keyed by the
        // object's Id. In exportMode a hidden or inactive object adds nothing, while a call with
        // exportMode false includes such objects.
        void Collect(SceneObject o)
        {
            if (o == null || o.Root == null) return;
            if (exportMode && (o.Hidden || !o.Root.activeInHierarchy)) return;
            var ca = o.Root.GetComponent<ClickAction>();
            // Action 0 is the no-action value, so an object whose click action is 0 produces no
            // interaction entry.
            if (ca != null && ca.Action != 0)
                dto.interactions.Add(new InteractionDto { id = o.Id, action = ca.Action, on = ca.enabled });
            var sc = o.Root.GetComponent<StateCycler>();
            // An empty StateCycler is not saved, so on reopen that object gets no cycler at all.
            if (sc != null && sc.States.Count > 0)
            {
                // Always written in the general form, which is why objects loaded from variant,
                // pose or clip lists are saved back as state cyclers.
                var sdto = new StateCyclerDto { id = o.Id, on = sc.enabled, index = sc.Index,
                    duration = sc.Duration, pingpong = sc.PingPong, easing = sc.Easing };
                for (int i = 0; i < sc.States.Count; i++)
                {
                    var st = sc.States[i];
                    var sd = new StateDto { name = st.Name, hasTransform = st.HasTransform,
                        px = st.Position.x, py = st.Position.y, pz = st.Position.z,
                        rx = st.Rotation.x, ry = st.Rotation.y, rz = st.Rotation.z, rw = st.Rotation.w,
                        sx = st.Scale.x, sy = st.Scale.y, sz = st.Scale.z,
                        hasMaterials = st.HasMaterials, clip = st.Clip };
                    for (int k = 0; k < st.Slots.Count; k++)
                    { var sl = st.Slots[k]; sd.slots.Add(new VariantSlotDto { slot = sl.Slot, hasColor = sl.HasColor, r = sl.Color.r, g = sl.Color.g, b = sl.Color.b, a = sl.Color.a, hasMap = sl.HasMap, mapId = sl.MapId }); }
                    sdto.states.Add(sd);
                }
                dto.stateCyclers.Add(sdto);
            }
            var seq = o.Root.GetComponent<InteractionSequence>();
            if (seq != null && seq.Steps.Count > 0)
            {
                var q = new SequenceDto { id = o.Id, on = seq.enabled, index = seq.Index };
                for (int s = 0; s < seq.Steps.Count; s++)
                {
                    var sd = new SeqStepDto { name = seq.Steps[s].Name };
                    // Copies the id list rather than the resolved Targets, so ids that did not
                    // resolve at load time survive a save.
                    sd.targets = new List<string>(seq.Steps[s].TargetIds);
                    q.steps.Add(sd);
                }
                dto.sequences.Add(q);
            }
            var cs = o.Root.GetComponent<EditorColliderSet>();
            if (cs != null)
                foreach (var m in cs.Items())
                {
                    var dt = ColliderToDto(o.Id, m);
                    if (dt != null) dto.colliders.Add(dt);
                }
            var ul = o.Root.GetComponent<UseLabel>();
            // A null sprite id or font name is written as an empty string.
            if (ul != null)
                dto.useLabels.Add(new UseLabelDto { id = o.Id, text = ul.Text, size = ul.TextSize, labelSize = ul.LabelSize, r = ul.PanelColor.r, g = ul.PanelColor.g, b = ul.PanelColor.b, a = ul.PanelColor.a, source = (int)ul.Source, bg = ul.BgSpriteId ?? "", font = ul.FontName ?? "", tr = ul.TextColor.r, tg = ul.TextColor.g, tb = ul.TextColor.b, ta = ul.TextColor.a });
            var subm = o.Root.GetComponent<SubModel>();
            // fallback records the object's display name at save time.
            if (subm != null) dto.subModels.Add(new SubModelDto { id = o.Id, index = subm.Index, name = subm.Label ?? "", fallback = o.DisplayName ?? "" });
        }
        if (doc == null || dto == null) return;
        // Models are visited first, then prefabs, then groups, so within each list the entries
        // follow that order and the document's order within each kind.
        for (int i = 0; i < doc.Models.Count; i++) Collect(doc.Models[i]);
        for (int i = 0; i < doc.Prefabs.Count; i++) Collect(doc.Prefabs[i]);
        for (int i = 0; i < doc.Groups.Count; i++) Collect(doc.Groups[i]);
    }

    /// Restore SubModel parts (index + label + fallback name) by object id.
    static void ApplySubModels(Func<string, GameObject> resolve, List<SubModelDto> subModels)
    {
        if (subModels == null) return;
        for (int i = 0; i < subModels.Count; i++)
        {
            // i counts every list position, including skipped entries, so the Order values set
            // below can have gaps.
            var d = subModels[i]; if (d == null || string.IsNullOrEmpty(d.id)) continue;
            var go = resolve(d.id); if (go == null) continue;
            var sm = go.GetComponent<SubModel>();
            if (sm == null) sm = go.AddComponent<SubModel>();
            // Overwrites the fields of an existing SubModel instead of adding a second component.
            sm.Index = d.index; sm.Label = d.name ?? ""; sm.Fallback = d.fallback ?? "";
            sm.Order = i; // preserve relative order on one node
        }
    }

    /// <summary>
    /// kind and trigger come from the marker, not the collider. Shape fields that do not match the
    /// collider type keep the DTO defaults; for example, a sphere entry carries its own radius
    /// while sx, sy and sz stay at 1.
    /// </summary>
    static ColliderDto ColliderToDto(string id, EditorColliderMarker m)
    {
        // A missing marker or collider gives null, and the caller drops it.
        if (m == null || m.Col == null) return null;
        var d = new ColliderDto { id = id, kind = (int)m.Kind, trigger = m.IsTrigger };
        if (m.Col is BoxCollider box) { d.cx = box.center.x; d.cy = box.center.y; d.cz = box.center.z; d.sx = box.size.x; d.sy = box.size.y; d.sz = box.size.z; }
        else if (m.Col is SphereCollider sp) { d.cx = sp.center.x; d.cy = sp.center.y; d.cz = sp.center.z; d.radius = sp.radius; }
        else if (m.Col is CapsuleCollider cap) { d.cx = cap.center.x; d.cy = cap.center.y; d.cz = cap.center.z; d.radius = cap.radius; d.height = cap.height; d.direction = cap.direction; }
        return d;
    }

    /// Apply saved extras onto imported rigs by object id (reopen path).
    public static void ApplyObjectExtras(Dictionary<string, SceneObject> map, List<InteractionDto> interactions, List<ColliderDto> colliders = null, List<UseLabelDto> useLabels = null, List<VariantSwitcherDto> variants = null, List<VisToggleDto> visToggles = null, List<PoseCyclerDto> poseCyclers = null, List<AnimCyclerDto> animCyclers = null, List<SequenceDto> sequences = null, List<StateCyclerDto> stateCyclers = null, List<SubModelDto> subModels = null)
    {
        // Version of ApplyObjectExtrasToGos keyed by SceneObject, with the same order and the same
        // skips; an object whose Root is gone is also skipped.
        if (map == null) return;
        ApplySubModels(id => { SceneObject o; return (map.TryGetValue(id, out o) && o != null) ? o.Root : null; }, subModels);
        if (interactions != null)
            for (int i = 0; i < interactions.Count; i++)
            {
                var d = interactions[i]; if (d == null || string.IsNullOrEmpty(d.id)) continue;
                SceneObject o;
                if (!map.TryGetValue(d.id, out o) || o == null || o.Root == null) continue;
                var ca = o.Root.GetComponent<ClickAction>();
                if (ca == null) ca = o.Root.AddComponent<ClickAction>();
                ca.Action = ClampAction(d.action); ca.enabled = d.on;
            }
        if (colliders != null)
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i]; if (c == null || string.IsNullOrEmpty(c.id)) continue;
                SceneObject o;
                if (map.TryGetValue(c.id, out o) && o != null && o.Root != null) ApplyCollider(o.Root, c, true);
            }
        if (useLabels != null)
            for (int i = 0; i < useLabels.Count; i++)
            {
                var u = useLabels[i]; if (u == null || string.IsNullOrEmpty(u.id)) continue;
                SceneObject o;
                if (map.TryGetValue(u.id, out o) && o != null && o.Root != null) ApplyUseLabel(o.Root, u);
            }
        // As in the GameObject version, this runs after the interactions loop, so a visibility
        // toggle overrides a stored click action on the same object.
        ApplyInteractionComponents(id => { SceneObject o; return (map.TryGetValue(id, out o) && o != null) ? o.Root : null; },
            variants, visToggles, poseCyclers, animCyclers, sequences, stateCyclers);
    }
    /// Document groups as DTOs (parent before child). In exportMode only visible groups.
    public static List<GroupDto> GroupsToDtos(SceneDocument doc, bool exportMode)
    {
        var list = new List<GroupDto>();
        if (doc == null) return list;
        for (int i = 0; i < doc.Groups.Count; i++)
        {
            var g = doc.Groups[i]; if (g == null || g.Root == null) continue;
            // With exportMode false, hidden groups are kept and their hidden flag is recorded.
            if (exportMode && (g.Hidden || !g.Root.activeInHierarchy)) continue;
            // Position and rotation are read in world space and scale as local, and RebuildGroups
            // and RebuildGroupGos set them back the same way.
            var t = g.Root.transform; var e = t.eulerAngles;
            var pg = doc.ParentGroupOf(g);
            list.Add(new GroupDto { id = g.Id, name = g.DisplayName, parentId = pg != null ? pg.Id : null,
                                    hidden = g.Hidden,
                                    px = t.position.x, py = t.position.y, pz = t.position.z,
                                    rx = e.x, ry = e.y, rz = e.z,
                                    sx = t.localScale.x, sy = t.localScale.y, sz = t.localScale.z });
        }
        return list;
    }

    /// Create group objects from DTOs onto `defaultParent`, nesting children under
    /// their parents (multi-pass until resolved). Returns id → new GroupObject.
    public static Dictionary<string, GroupObject> RebuildGroups(SceneDocument doc,
        List<GroupDto> groups, Transform defaultParent)
    {
        // Each pass builds every pending group whose parent already exists, walking backwards so
        // RemoveAt does not shift entries not yet visited. With [C with parent A, A], pass 1
        // builds A at index 1 and then C. With [A, C with parent A], pass 1 skips C and builds A,
        // and pass 2 builds C.
        var map = new Dictionary<string, GroupObject>();
        if (doc == null || groups == null || groups.Count == 0) return map;
        var pending = new List<GroupDto>(groups);
        int guard = 0;
        // At most 64 passes. A group whose parentId never appears, or that is part of a parent
        // cycle, stays pending and is never created or returned.
        while (pending.Count > 0 && guard++ < 64)
        {
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var d = pending[i];
                GroupObject parent = null;
                // An empty parentId places the group at the top level, under defaultParent.
                if (!string.IsNullOrEmpty(d.parentId) && !map.TryGetValue(d.parentId, out parent))
                    continue; // parent not built yet
                var go = new GameObject(string.IsNullOrEmpty(d.name) ? "Group" : d.name);
                // The group is parented without keeping its world pose and then given the saved
                // world position and rotation, so that pose is restored whatever the parent's
                // transform; scale is set as local, as it was saved.
                go.transform.SetParent(parent != null ? parent.Root.transform : defaultParent, false);
                go.transform.position = new Vector3(d.px, d.py, d.pz);
                go.transform.rotation = Quaternion.Euler(d.rx, d.ry, d.rz);
                go.transform.localScale = new Vector3(d.sx, d.sy, d.sz);
                // Registers the container with the document. The returned GroupObject is what
                // children find through the map and what ReparentIntoGroup uses.
                var gobj = doc.AddGroup(go.name, go);
                // A duplicate id overwrites the earlier map entry, though both containers are
                // still created.
                map[d.id] = gobj;
                pending.RemoveAt(i);
            }
        }
        return map;
    }

    /// Rebuild group containers from DTOs, nesting children under parents
    /// (editor content root in, returns id → container go). Only the containers
    /// are created; the editor handles selection + SceneObject adoption.
    public static Dictionary<string, GameObject> RebuildGroupGos(List<GroupDto> groups, Transform defaultParent)
    {
        // Same multi-pass build as RebuildGroups, but the containers are not registered with any
        // document.
        var map = new Dictionary<string, GameObject>();
        if (groups == null || groups.Count == 0) return map;
        var pending = new List<GroupDto>(groups);
        int guard = 0;
        while (pending.Count > 0 && guard++ < 64)
        {
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var d = pending[i];
                // Null entries are removed at once instead of being left pending.
                if (d == null) { pending.RemoveAt(i); continue; }
                GameObject parent = null;
                if (!string.IsNullOrEmpty(d.parentId) && !map.TryGetValue(d.parentId, out parent))
                    continue;
                var go = new GameObject(string.IsNullOrEmpty(d.name) ? "Group" : d.name);
                go.transform.SetParent(parent != null ? parent.transform : defaultParent, false);
                go.transform.position = new Vector3(d.px, d.py, d.pz);
                go.transform.rotation = Quaternion.Euler(d.rx, d.ry, d.rz);
                go.transform.localScale = new Vector3(d.sx, d.sy, d.sz);
                // A group with no id is still created, but children and callers cannot find it
                // through the map.
                if (!string.IsNullOrEmpty(d.id)) map[d.id] = go;
                pending.RemoveAt(i);
            }
        }
        return map;
    }

    /// Parent a scene object's root under the restored GroupObject it named,
    /// preserving its world transform (operate-in-place reopen, v2).
    public static void ReparentIntoGroup(Dictionary<string, GroupObject> map, SceneObject obj, string groupId)
    {
        // Does nothing for a null map, object or root, an empty id, or an id that was not rebuilt;
        // in those cases the object stays under its current parent.
        if (obj == null || obj.Root == null || string.IsNullOrEmpty(groupId) || map == null) return;
        GroupObject g;
        // Keeping the world position means the object's world pose does not change when it moves
        // into the group.
        if (map.TryGetValue(groupId, out g) && g != null && g.Root != null)
            obj.Root.transform.SetParent(g.Root.transform, true);
    }

    public static List<LightDto> LightsToDtos(IList<GameObject> lights)
    {
        // Each entry must carry a Light component; null entries and entries without one are
        // skipped, so the output can be shorter than the input.
        var list = new List<LightDto>();
        if (lights == null) return list;
        for (int i = 0; i < lights.Count; i++)
        {
            var go = lights[i]; if (go == null) continue;
            var l = go.GetComponent<Light>(); if (l == null) continue;
            var t = go.transform; var e = t.eulerAngles; var c = l.color;
            // shadows records only whether shadows are on, not their type. hidden uses activeSelf,
            // so a light under an inactive parent still reads as shown, and groupId is left null
            // here.
            list.Add(new LightDto { kind = (int)l.type,
                             px = t.position.x, py = t.position.y, pz = t.position.z,
                             rx = e.x, ry = e.y, rz = e.z,
                             cr = c.r, cg = c.g, cb = c.b,
                             intensity = l.intensity, range = l.range, spotAngle = l.spotAngle,
                             shadows = l.shadows != LightShadows.None,
                             hidden = !go.activeSelf, name = go.name });
        }
        return list;
    }

    public static CameraDto CameraToDto(SceneSettings s)
    {
        // Without settings or a recorded camera, the DTO keeps has false, and RecreateExtras then
        // leaves the camera alone.
        var d = new CameraDto();
        if (s != null && s.HasCamera)
        {
            d.has = true;
            d.px = s.CamPos.x; d.py = s.CamPos.y; d.pz = s.CamPos.z;
            // Rotation is stored as Euler degrees taken from the quaternion and is rebuilt with
            // Quaternion.Euler on load.
            var e = s.CamRot.eulerAngles; d.rx = e.x; d.ry = e.y; d.rz = e.z;
            d.fov = s.CamFov;
        }
        return d;
    }

    /// Authored Editor ▸ Sky settings (Scattering values are fed post-load from
    /// presets, so they're not stored — sunYaw/Vert + exposure/ambient carry it).
    public static EnvironmentDto EnvToDto(SceneSettings s)
    {
        // Null settings give the defaults from EnvironmentDto's initializers. The sun fields are
        // not set here; SunToDto adds them separately.
        var d = new EnvironmentDto();
        if (s != null)
        {
            d.exposure = s.Exposure; d.rotation = s.Rotation; d.ambient = s.Ambient;
            d.tr = s.Tint.r; d.tg = s.Tint.g; d.tb = s.Tint.b;
            d.preset = s.PresetIndex;
            // A new PostDto replaces the default instance. Each SceneSettings value is copied into
            // its paired field, the same pairing RecreateExtras reverses on load.
            d.post = new PostDto { on = s.PostEnabled, bloom = s.BloomEnabled, bloomInt = s.BloomIntensity, bloomThr = s.BloomThreshold,
                bloomScatter = s.BloomScatter, bloomClamp = s.BloomClamp, bloomDirt = s.BloomDirtIntensity,
                btR = s.BloomTint.r, btG = s.BloomTint.g, btB = s.BloomTint.b,
                wb = s.WhiteBalanceEnabled, wbTemp = s.WhiteBalanceTemperature, wbTint = s.WhiteBalanceTint,
                color = s.ColorAdjustmentsEnabled, exposure = s.ColorPostExposure, contrast = s.ColorContrast,
                saturation = s.ColorSaturation, hue = s.ColorHueShift,
                cfR = s.ColorFilter.r, cfG = s.ColorFilter.g, cfB = s.ColorFilter.b, colorFilterIntensity = s.ColorFilterIntensity,
                tonemap = s.TonemappingEnabled, tonemapMode = s.TonemapMode,
                vig = s.VignetteEnabled, viR = s.VignetteColor.r, viG = s.VignetteColor.g, viB = s.VignetteColor.b,
                vInt = s.VignetteIntensity, vSmooth = s.VignetteSmoothness, vRounded = s.VignetteRounded,
                dof = s.DofEnabled, dofMode = s.DofMode, dofGS = s.DofGaussStart, dofGE = s.DofGaussEnd,
                dofGR = s.DofGaussMaxRadius, dofFD = s.DofFocusDistance, dofFL = s.DofFocalLength, dofAp = s.DofAperture,
                grain = s.GrainEnabled, grainType = s.GrainType, grainInt = s.GrainIntensity, grainResp = s.GrainResponse,
                cab = s.ChromAbEnabled, cabInt = s.ChromAbIntensity,
                lens = s.LensDistortionEnabled, lensInt = s.LensDistortionIntensity, lensScale = s.LensDistortionScale,
                mblur = s.MotionBlurEnabled, mbInt = s.MotionBlurIntensity, mbClamp = s.MotionBlurClamp,
                panini = s.PaniniEnabled, panDist = s.PaniniDistance, panCrop = s.PaniniCrop,
                split = s.SplitToningEnabled, ssR = s.SplitShadows.r, ssG = s.SplitShadows.g, ssB = s.SplitShadows.b,
                shR = s.SplitHighlights.r, shG = s.SplitHighlights.g, shB = s.SplitHighlights.b, splitBal = s.SplitBalance,
                smh = s.SmhEnabled, smhSR = s.SmhShadows.r, smhSG = s.SmhShadows.g, smhSB = s.SmhShadows.b, smhSW = s.SmhShadowsWeight,
                smhMR = s.SmhMidtones.r, smhMG = s.SmhMidtones.g, smhMB = s.SmhMidtones.b, smhMW = s.SmhMidtonesWeight,
                smhHR = s.SmhHighlights.r, smhHG = s.SmhHighlights.g, smhHB = s.SmhHighlights.b, smhHW = s.SmhHighlightsWeight,
                lgg = s.LggEnabled,
                liftR = s.LggLift.r, liftG = s.LggLift.g, liftB = s.LggLift.b, liftW = s.LggLiftWeight,
                gamR = s.LggGamma.r, gamG = s.LggGamma.g, gamB = s.LggGamma.b, gamW = s.LggGammaWeight,
                gainR = s.LggGain.r, gainG = s.LggGain.g, gainB = s.LggGain.b, gainW = s.LggGainWeight,
                mixer = s.MixerEnabled,
                mixRR = s.MixRedR, mixRG = s.MixRedG, mixRB = s.MixRedB,
                mixGR = s.MixGreenR, mixGG = s.MixGreenG, mixGB = s.MixGreenB,
                mixBR = s.MixBlueR, mixBG = s.MixBlueG, mixBB = s.MixBlueB
            };
            // Fog and grid are copied alongside the post block so they come back together with the
            // rest of the authored environment.
            d.fog = s.FogEnabled; d.fogMode = s.FogMode;
            d.fogR = s.FogColor.r; d.fogG = s.FogColor.g; d.fogB = s.FogColor.b;
            d.fogDen = s.FogDensity; d.fogStart = s.FogStart; d.fogEnd = s.FogEnd;
            d.grid = new GridDto { on = s.GridEnabled, size = s.GridSize, cell = s.GridCellSize,
                r = s.GridColor.r, g = s.GridColor.g, b = s.GridColor.b, a = s.GridColor.a };
        }
        return d;
    }

    /// Record the current directional sun into the DTO (export path; the GLB
    /// trilibrary pass may overwrite with its own authored FBX light).
    public static void SunToDto(EnvironmentDto dto, ModelEnvironmentController env)
    {
        // sun is set to true whenever a controller is given, so the saved file re-aims the light
        // on open even if its values are unchanged.
        if (dto == null || env == null) return;
        var c = env.GetDirectionalLightColor();
        dto.sun = true; dto.sunR = c.r; dto.sunG = c.g; dto.sunB = c.b;
        dto.sunYaw = env.GetDirectionalLightYaw();
        dto.sunVert = env.GetDirectionalLightVertical();
        dto.sunInt = env.GetDirectionalLightIntensity();
    }

    /// Reopen path: re-aim the sun the authored way (color+yaw+vertical+intensity),
    /// AFTER SceneLoader's asset-import pass so it wins over a co-authored FBX
    /// light. No-op when the scene has no sun data / no env controller.
    public static void ApplySun(EnvironmentDto dto, ModelEnvironmentController env)
    {
        // The colour is built from r, g and b only, so its alpha is 1 whatever was saved.
        if (dto == null || !dto.sun || env == null) return;
        env.SetDirectionalLightColor(new Color(dto.sunR, dto.sunG, dto.sunB));
        env.SetDirectionalLightYaw(dto.sunYaw);
        env.SetDirectionalLightVertical(dto.sunVert);
        env.SetDirectionalLightIntensity(dto.sunInt);
    }

    /// Recreate extras shared by the open paths: lights via
    /// SceneObjectController, camera fallback (the OpenAsset-style per-imported-camera
    /// rebind still wins), environment by direct authored-field application.
    public static void RecreateExtras(List<LightDto> lights, CameraDto camera, EnvironmentDto env,
                                      Dictionary<string, GroupObject> groupMap = null)
    {
        // Each light DTO goes to SceneObjectController together with the rebuilt group map;
        // without that controller no lights are created.
        var soc = EditorServices.Get<SceneObjectController>();
        if (soc != null && lights != null)
            for (int i = 0; i < lights.Count; i++) soc.SpawnLightFromDto(lights[i], groupMap);

        var s = EditorServices.Get<SceneSettings>();
        if (camera != null && camera.has)
        {
            var cp = new Vector3(camera.px, camera.py, camera.pz);
            var cr = Quaternion.Euler(camera.rx, camera.ry, camera.rz);
            // The pose is written to both the settings and the main camera, so later reads of
            // SceneSettings match the view; without a main camera only the settings change.
            if (s != null) { s.HasCamera = true; s.CamPos = cp; s.CamRot = cr; s.CamFov = camera.fov; }
            var cam = Camera.main;
            if (cam != null)
            {
                cam.transform.SetPositionAndRotation(cp, cr);
                cam.fieldOfView = camera.fov;
            }
        }

        if (env != null)
        {
            if (s != null)
            {
                // Settings are updated first, then the live skybox, ambient, post, fog, grid and
                // sun, each using the value just stored.
                s.Exposure = env.exposure; s.Rotation = env.rotation; s.Ambient = env.ambient;
                s.Tint = new Color(env.tr, env.tg, env.tb); s.PresetIndex = env.preset;
            }
            var mat = RenderSettings.skybox;
            if (mat != null)
            {
                // The HasProperty checks leave sky shaders that lack these properties untouched
                // instead of writing to them.
                if (mat.HasProperty("_Exposure")) mat.SetFloat("_Exposure", env.exposure);
                if (mat.HasProperty("_Rotation")) mat.SetFloat("_Rotation", env.rotation);
                SceneSettingsOps.ApplySkyTint(mat, new Color(env.tr, env.tg, env.tb));
                // Reopen preset: the "_Tex" cubemap is generated content (not an asset);
                // rebuild it so the skybox shows the saved preset.
                if (env.preset >= 0 && mat.HasProperty("_Tex"))
                {
                    var cube = CubemapBuilder.BuildPreset(env.preset);
                    if (cube != null) mat.SetTexture("_Tex", cube);
                }
            }
            RenderSettings.ambientIntensity = env.ambient;

            if (s != null && env.post != null)
            {
                // Migrate-safe: a DTO written before scattering/filter fields keeps
                // the SceneSettingsOps defaults for absent fields.
                var p = env.post;
                s.PostEnabled = p.on; s.BloomEnabled = p.bloom; s.BloomIntensity = p.bloomInt;
                s.BloomThreshold = p.bloomThr; s.BloomScatter = p.bloomScatter; s.BloomClamp = p.bloomClamp;
                s.BloomDirtIntensity = p.bloomDirt; s.BloomTint = new Color(p.btR, p.btG, p.btB);
                s.WhiteBalanceEnabled = p.wb; s.WhiteBalanceTemperature = p.wbTemp; s.WhiteBalanceTint = p.wbTint;
                s.ColorAdjustmentsEnabled = p.color; s.ColorPostExposure = p.exposure; s.ColorContrast = p.contrast;
                s.ColorSaturation = p.saturation; s.ColorHueShift = p.hue;
                s.ColorFilter = new Color(p.cfR, p.cfG, p.cfB);
                s.ColorFilterIntensity = p.colorFilterIntensity;
                s.TonemappingEnabled = p.tonemap; s.TonemapMode = p.tonemapMode;
                s.VignetteEnabled = p.vig; s.VignetteColor = new Color(p.viR, p.viG, p.viB);
                s.VignetteIntensity = p.vInt; s.VignetteSmoothness = p.vSmooth; s.VignetteRounded = p.vRounded;
                s.DofEnabled = p.dof; s.DofMode = p.dofMode; s.DofGaussStart = p.dofGS; s.DofGaussEnd = p.dofGE;
                s.DofGaussMaxRadius = p.dofGR; s.DofFocusDistance = p.dofFD; s.DofFocalLength = p.dofFL; s.DofAperture = p.dofAp;
                s.GrainEnabled = p.grain; s.GrainType = p.grainType; s.GrainIntensity = p.grainInt; s.GrainResponse = p.grainResp;
                s.ChromAbEnabled = p.cab; s.ChromAbIntensity = p.cabInt;
                s.LensDistortionEnabled = p.lens; s.LensDistortionIntensity = p.lensInt; s.LensDistortionScale = p.lensScale;
                s.MotionBlurEnabled = p.mblur; s.MotionBlurIntensity = p.mbInt; s.MotionBlurClamp = p.mbClamp;
                s.PaniniEnabled = p.panini; s.PaniniDistance = p.panDist; s.PaniniCrop = p.panCrop;
                s.SplitToningEnabled = p.split; s.SplitShadows = new Color(p.ssR, p.ssG, p.ssB); s.SplitHighlights = new Color(p.shR, p.shG, p.shB); s.SplitBalance = p.splitBal;
                s.SmhEnabled = p.smh; s.SmhShadows = new Color(p.smhSR, p.smhSG, p.smhSB); s.SmhShadowsWeight = p.smhSW;
                s.SmhMidtones = new Color(p.smhMR, p.smhMG, p.smhMB); s.SmhMidtonesWeight = p.smhMW;
                s.SmhHighlights = new Color(p.smhHR, p.smhHG, p.smhHB); s.SmhHighlightsWeight = p.smhHW;
                s.LggEnabled = p.lgg; s.LggLift = new Color(p.liftR, p.liftG, p.liftB); s.LggLiftWeight = p.liftW;
                s.LggGamma = new Color(p.gamR, p.gamG, p.gamB); s.LggGammaWeight = p.gamW;
                s.LggGain = new Color(p.gainR, p.gainG, p.gainB); s.LggGainWeight = p.gainW;
                s.MixerEnabled = p.mixer;
                s.MixRedR = p.mixRR; s.MixRedG = p.mixRG; s.MixRedB = p.mixRB;
                s.MixGreenR = p.mixGR; s.MixGreenG = p.mixGG; s.MixGreenB = p.mixGB;
                s.MixBlueR = p.mixBR; s.MixBlueG = p.mixBG; s.MixBlueB = p.mixBB;
                // Apply reads the settings object, so it must come after the copies above; without
                // a Volume service the settings still change but no profile is updated.
                var vol = EditorServices.Get<UnityEngine.Rendering.Volume>();
                if (vol != null) PostFxApplier.Apply(vol.sharedProfile, s);
            }

            if (s != null)
            {
                s.FogEnabled = env.fog; s.FogMode = env.fogMode;
                s.FogColor = new Color(env.fogR, env.fogG, env.fogB);
                s.FogDensity = env.fogDen; s.FogStart = env.fogStart; s.FogEnd = env.fogEnd;
                // ApplyFog reads the fog values just stored in the settings, so it has to run
                // after them.
                PostFxApplier.ApplyFog(s);
            }

            if (s != null && env.grid != null)
            {
                var g = env.grid;
                s.GridEnabled = g.on; s.GridSize = g.size; s.GridCellSize = g.cell;
                s.GridColor = new Color(g.r, g.g, g.b, g.a);
                var gc = EditorServices.Get<GridController>();
                // The grid is rebuilt from the stored settings values, so a grid that is off is
                // passed to Build as disabled rather than skipped.
                if (gc != null) gc.Build(s.GridEnabled, s.GridSize, s.GridCellSize, s.GridColor);
            }

            // Applied after the skybox and ambient changes, so the authored sun is what remains
            // when the method ends.
            ApplySun(env, EditorServices.Get<ModelEnvironmentController>());

            // Refreshes environment lighting after the skybox, tint and ambient changes made
            // above.
            DynamicGI.UpdateEnvironment();
        }
    }

    public static SceneDocDto Deserialize(string json)
    {
        // Blank text, or JSON that JsonUtility cannot parse, gives null instead of an exception,
        // so callers must check the result for null.
        if (string.IsNullOrWhiteSpace(json)) return null;
        SceneDocDto dto;
        try { dto = JsonUtility.FromJson<SceneDocDto>(json); }
        catch { return null; }

        // Version gate + defaults. v1 → v2: all new fields default via their
        // serializable initializers (JsonUtility leaves absent fields at those
        // defaults), so bumping the number is the whole migration today.
        if (dto == null) return null;
        Migrate(dto);
        return dto;
    }

    private static void Migrate(SceneDocDto dto)
    {
        // A version at or above CurrentVersion is left as stored; a lower version is only
        // restamped, so 1 becomes 2 with no other field changed.
        if (dto.version >= CurrentVersion) return;
        dto.version = CurrentVersion;
    }

    public static List<OverrideDto> OverridesToDtos(List<MaterialOverride> overrides)
    {
        // Null and empty overrides are skipped, so the output can be shorter than the input and
        // indexes do not line up.
        var list = new List<OverrideDto>();
        if (overrides == null) return list;
        for (int i = 0; i < overrides.Count; i++)
        {
            var o = overrides[i]; if (o == null || o.IsEmpty) continue;
            var d = new OverrideDto { slot = o.SlotIndex, slotKey = o.SlotKey };
            if (o.BaseColor.HasValue) { d.hasBaseColor = true; var c = o.BaseColor.Value; d.bcR = c.r; d.bcG = c.g; d.bcB = c.b; d.bcA = c.a; }
            if (o.Metallic.HasValue)     { d.hasMetallic = true;   d.metallic = o.Metallic.Value; }
            if (o.Smoothness.HasValue)   { d.hasSmoothness = true; d.smoothness = o.Smoothness.Value; }
            if (o.EmissionColor.HasValue){ d.hasEmission = true;   var e = o.EmissionColor.Value; d.emR = e.r; d.emG = e.g; d.emB = e.b; d.emA = e.a; }
            if (o.AlphaCutoff.HasValue)  { d.hasCutoff = true;     d.cutoff = o.AlphaCutoff.Value; }
            if (o.SurfaceMode.HasValue)  { d.hasSurface = true;    d.surface = o.SurfaceMode.Value; }
            if (o.Opacity.HasValue)      { d.hasOpacity = true;    d.opacity = o.Opacity.Value; }
            if (o.EmissionIntensity.HasValue){ d.hasEmissionInt = true; d.emissionInt = o.EmissionIntensity.Value; }
            if (o.NormalScale.HasValue)  { d.hasNormalScale = true; d.normalScale = o.NormalScale.Value; }
            if (o.Occlusion.HasValue)    { d.hasOcclusion = true;  d.occlusion = o.Occlusion.Value; }
            if (o.Tiling.HasValue)       { d.hasTiling = true;     d.tileX = o.Tiling.Value.x; d.tileY = o.Tiling.Value.y; }
            if (o.DoubleSided.HasValue)  { d.hasDoubleSided = true; d.doubleSided = o.DoubleSided.Value; }
            if (o.ShaderMode.HasValue)   { d.hasShader = true;     d.shaderMode = o.ShaderMode.Value; }
            // Map ids are copied as they are, null or empty included.
            d.baseMapId = o.BaseMapId; d.normalMapId = o.NormalMapId; d.emissionMapId = o.EmissionMapId;
            list.Add(d);
        }
        return list;
    }

    public static List<MaterialOverride> DtosToOverrides(List<OverrideDto> dtos)
    {
        // Rebuilds only the properties whose flag is set and leaves the others unset on each new
        // override.
        var list = new List<MaterialOverride>();
        if (dtos == null) return list;
        for (int i = 0; i < dtos.Count; i++)
        {
            var d = dtos[i];
            var o = new MaterialOverride { SlotIndex = d.slot, SlotKey = d.slotKey };
            if (d.hasBaseColor)  o.BaseColor = new Color(d.bcR, d.bcG, d.bcB, d.bcA);
            if (d.hasMetallic)   o.Metallic = d.metallic;
            if (d.hasSmoothness) o.Smoothness = d.smoothness;
            if (d.hasEmission)   o.EmissionColor = new Color(d.emR, d.emG, d.emB, d.emA);
            if (d.hasCutoff)     o.AlphaCutoff = d.cutoff;
            if (d.hasSurface)    o.SurfaceMode = d.surface;
            if (d.hasOpacity)    o.Opacity = d.opacity;
            if (d.hasEmissionInt) o.EmissionIntensity = d.emissionInt;
            if (d.hasNormalScale) o.NormalScale = d.normalScale;
            if (d.hasOcclusion)  o.Occlusion = d.occlusion;
            if (d.hasTiling)     o.Tiling = new Vector2(d.tileX, d.tileY);
            if (d.hasDoubleSided) o.DoubleSided = d.doubleSided;
            if (d.hasShader)     o.ShaderMode = d.shaderMode;
            // Empty map ids are treated as no map and left unset.
            if (!string.IsNullOrEmpty(d.baseMapId)) o.BaseMapId = d.baseMapId;
            if (!string.IsNullOrEmpty(d.normalMapId)) o.NormalMapId = d.normalMapId;
            if (!string.IsNullOrEmpty(d.emissionMapId)) o.EmissionMapId = d.emissionMapId;
            list.Add(o);
        }
        return list;
    }

    // Live import code (SceneLoader) doesn't ship a SceneObject per model, so restoring a
    // saved entry's overrides afterwards is done directly on an id-matched ModelEntry.
    public static void ApplyToEntry(ModelDto dto, ModelEntry entry)
    {
        // An empty saved name keeps the entry's current display name.
        if (dto == null || entry == null) return;
        if (!string.IsNullOrEmpty(dto.name)) entry.DisplayName = dto.name;
        // The list is cleared before the null check, so a DTO without an override list leaves the
        // entry with no overrides at all.
        entry.Overrides.Clear();
        if (dto.overrides == null) return;
        for (int i = 0; i < dto.overrides.Count; i++)
        {
            var d = dto.overrides[i];
            // Same flag-gated rebuild as DtosToOverrides, with each override added straight onto
            // the entry in the stored order.
            var o = new MaterialOverride { SlotIndex = d.slot, SlotKey = d.slotKey };
            if (d.hasBaseColor) o.BaseColor = new Color(d.bcR, d.bcG, d.bcB, d.bcA);
            if (d.hasMetallic) o.Metallic = d.metallic;
            if (d.hasSmoothness) o.Smoothness = d.smoothness;
            if (d.hasEmission) o.EmissionColor = new Color(d.emR, d.emG, d.emB, d.emA);
            if (d.hasCutoff) o.AlphaCutoff = d.cutoff;
            if (d.hasSurface) o.SurfaceMode = d.surface;
            if (d.hasOpacity) o.Opacity = d.opacity;
            if (d.hasEmissionInt) o.EmissionIntensity = d.emissionInt;
            if (d.hasNormalScale) o.NormalScale = d.normalScale;
            if (d.hasOcclusion) o.Occlusion = d.occlusion;
            if (d.hasTiling) o.Tiling = new Vector2(d.tileX, d.tileY);
            if (d.hasDoubleSided) o.DoubleSided = d.doubleSided;
            if (d.hasShader) o.ShaderMode = d.shaderMode;
            if (!string.IsNullOrEmpty(d.baseMapId)) o.BaseMapId = d.baseMapId;
            if (!string.IsNullOrEmpty(d.normalMapId)) o.NormalMapId = d.normalMapId;
            if (!string.IsNullOrEmpty(d.emissionMapId)) o.EmissionMapId = d.emissionMapId;
            entry.Overrides.Add(o);
        }
    }
}
