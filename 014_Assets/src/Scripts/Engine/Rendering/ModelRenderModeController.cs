/*
 * Switches every renderer under a chosen root between preview looks: the source look through
 * editable per-renderer material copies, albedo, normals, greyscale, and a wireframe mesh swap. It
 * puts the captured materials and meshes back when the root changes or the component is destroyed.
 * SetTargetRoot snapshots each renderer into a RendererState and registers it in static base
 * tables, and ApplyMode then assigns per-mode material arrays that are built lazily and cached on
 * that state. Material edits go through a flat slot list built on demand and only touch the
 * default-mode copies, never the source assets. Every material created here is tracked in one list
 * so teardown can destroy it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Until SetTargetRoot is given a root, ApplyMode only records the mode and the material setters
/// find no slot to edit.
/// </summary>
public class ModelRenderModeController : MonoBehaviour
{
    /// <summary>
    /// Holds one renderer's snapshot plus its per-mode caches; the three material arrays stay null
    /// until first needed and are set back to null when their instances are destroyed.
    /// </summary>
    [Serializable]
    private sealed class RendererState
    {
        public Renderer Renderer;
        /// <summary>
        /// This is the array read from sharedMaterials at capture; teardown writes it back, and
        /// BuildSlots and the static base table both use it.
        /// </summary>
        public Material[] OriginalMaterials;
        public Material[] DefaultMaterials;
        public Material[] AlbedoMaterials;
        public Material[] GreyscaleMaterials;
        /// <summary>
        /// Stays null when the renderer is neither skinned nor has a MeshFilter mesh; such
        /// renderers never get a mesh swap and show the default look in wireframe mode.
        /// </summary>
        public Mesh OriginalMesh;
        public Mesh WireframeMesh;
        /// <summary>
        /// Set once a wireframe build fails and never cleared for this state, so later wireframe
        /// requests fall back to the default look without retrying.
        /// </summary>
        public bool WireframeUnavailable;
    }

    /// <summary>
    /// If an override is left unassigned, that mode keeps the renderer's original materials,
    /// because the array builders return the source array when the template is null.
    /// </summary>
    [SerializeField] private Material _albedoOverrideMaterial;
    /// <summary>
    /// Not cloned: in normals mode every slot of every renderer points at this one material.
    /// </summary>
    [SerializeField] private Material _normalsOverrideMaterial;
    [SerializeField] private Material _greyscaleOverrideMaterial;
    [SerializeField] private Material _wireframeOverrideMaterial;

    /// <summary>
    /// With this on, each mesh that fails warns at most once per target, tracked in
    /// _loggedWireframeFailures.
    /// </summary>
    [SerializeField] private bool _logWireframeFailures = true;

    /// <summary>
    /// These fields mirror the selected slot: CaptureMaterialParametersFromSource overwrites them
    /// from that slot whenever the root or slot changes, and the setters write them onto that
    /// slot's default-mode copy.
    /// </summary>
    [Header("Default material parameters")]
    [SerializeField, Range(0f, 1f)] private float _smoothness = 0.5f;
    [SerializeField, Range(0f, 1f)] private float _metallic;
    [SerializeField, Range(0f, 2f)] private float _normalStrength = 1f;
    [SerializeField] private bool _doubleSided;
    [SerializeField] private bool _alphaCutout;
    /// <summary>
    /// Never read back from a source material and not part of MaterialParameters; it is written as
    /// the clip threshold each time alpha cutout is applied.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _alphaCutoff = 0.5f;

    [Serializable]
    public struct MaterialParameters
    {
        public float Smoothness;
        public float Metallic;
        public float NormalStrength;
        public bool DoubleSided;
        public bool AlphaCutout;
    }

    /// <summary>
    /// Kept in GetComponentsInChildren order; slot numbers and SlotRef.StateIndex index into this
    /// order, so it must not be reordered while a root is set.
    /// </summary>
    private readonly List<RendererState> _states = new List<RendererState>();
    /// <summary>
    /// Owns every material created with new Material here; entries are destroyed by
    /// ClearGeneratedMaterials or ClearDefaultMaterials.
    /// </summary>
    private readonly List<Material> _generatedMaterials = new List<Material>();
    /// <summary>
    /// Reused by BuildSlots, which clears and refills it on every call, so a list returned earlier
    /// changes under its caller on the next call.
    /// </summary>
    private readonly List<SlotRef> _slotsCache = new List<SlotRef>();
    private readonly HashSet<Mesh> _loggedWireframeFailures = new HashSet<Mesh>();
    private Transform _targetRoot;
    /// <summary>
    /// Survives a root change, so SetTargetRoot reapplies the previous mode to the new model.
    /// </summary>
    private ModelViewerRenderMode _currentMode = ModelViewerRenderMode.Default;
    private int _currentSlot;
    /// <summary>
    /// Computed once per root by WireframeLimits.CountTriangles and left at 0 while there is no
    /// root.
    /// </summary>
    private long _triangles;

    public ModelViewerRenderMode CurrentMode
    {
        get { return _currentMode; }
    }

    public long TriangleCount
    {
        get { return _triangles; }
    }

    public bool WireframeBlocked
    {
        // Derived from the cached count, so it only changes when SetTargetRoot recounts.
        get { return WireframeLimits.Exceeds(_triangles); }
    }

    public MaterialParameters CurrentMaterialParameters
    {
        get
        {
            // Built fresh on each read, so callers receive a copy that later edits do not touch.
            return new MaterialParameters
            {
                Smoothness = _smoothness,
                Metallic = _metallic,
                NormalStrength = _normalStrength,
                DoubleSided = _doubleSided,
                AlphaCutout = _alphaCutout
            };
        }
    }

    /// <summary>
    /// The order matters. Old renderers are restored and unregistered while _states still lists
    /// them, and the copies are destroyed only after restore, so no renderer is left holding a
    /// destroyed material. A null root clears everything and still fires AnyTargetChanged.
    /// </summary>
    public void SetTargetRoot(Transform targetRoot)
    {
        RestoreOriginalState();
        UnregisterBases();
        ClearGeneratedMaterials();

        _targetRoot = targetRoot;
        _states.Clear();
        // Clearing this lets a mesh that failed on the previous target warn again.
        _loggedWireframeFailures.Clear();
        _triangles = 0;

        if (_targetRoot == null)
        {
            ModelRenderModeController.AnyTargetChanged?.Invoke(this);
            return;
        }

        // The true argument includes inactive children, so hidden parts are captured and switched
        // too.
        var renderers = _targetRoot.GetComponentsInChildren<Renderer>(true);
        for (var i = 0; i < renderers.Length; i++)
        {
            var renderer = renderers[i];
            // Renderers carrying an OutlineHull component are left out entirely: never captured,
            // switched or restored.
            if (renderer == null || renderer.GetComponent<OutlineHull>() != null) continue;

            var state = new RendererState
            {
                Renderer = renderer,
                OriginalMaterials = renderer.sharedMaterials
            };
            // Skinned renderers hold their mesh directly; other renderers read it from a
            // MeshFilter on the same object, and without one OriginalMesh stays null.
            if (renderer is SkinnedMeshRenderer skinned)
            {
                state.OriginalMesh = skinned.sharedMesh;
            }
            else
            {
                var filter = renderer.GetComponent<MeshFilter>();
                if (filter != null) state.OriginalMesh = filter.sharedMesh;
            }
            RegisterBase(state);
            _states.Add(state);
        }

        // Counted before ApplyMode so WireframeBlocked is current when the remembered mode is
        // reapplied.
        _triangles = WireframeLimits.CountTriangles(_targetRoot);
        _currentSlot = 0;
        // Runs before ApplyMode while DefaultMaterials is still null, so the fields are read from
        // slot 0's original material.
        CaptureMaterialParametersFromSource();
        ApplyMode(_currentMode);
        ModelRenderModeController.AnyTargetChanged?.Invoke(this);
    }

    /// <summary>
    /// An int outside the enum's named values matches no case in ApplyMode, so it changes
    /// CurrentMode but no renderer.
    /// </summary>
    public void SetMode(int mode)
    {
        ApplyMode((ModelViewerRenderMode)mode);
    }

    public void SetMode(ModelViewerRenderMode mode)
    {
        ApplyMode(mode);
    }

    /// <summary>
    /// Renderers without a mesh are ignored; any mesh that already failed, or that the preprocessor
    /// cannot produce now, makes the whole model ineligible. Unlike TryEnsureWireframeMesh, this
    /// probe neither stores the built mesh nor marks failures.
    /// </summary>
    public bool CanUseWireframe()
    {
        if (_targetRoot == null || WireframeBlocked) return false;

        for (var i = 0; i < _states.Count; i++)
        {
            var state = _states[i];
            if (state == null) continue;
            if (state.OriginalMesh == null) continue;
            if (state.WireframeUnavailable) return false;
            if (state.WireframeMesh == null && !ModelWireframeMeshPreprocessor.TryGetOrCreate(state.OriginalMesh, out _)) return false;
        }
        return true;
    }

    public void ApplyMode(ModelViewerRenderMode mode)
    {
        // A blocked wireframe request is stored as Default, so CurrentMode reports what is
        // actually shown.
        if (mode == ModelViewerRenderMode.Wireframe && WireframeBlocked)
            mode = ModelViewerRenderMode.Default;

        _currentMode = mode;
        if (_targetRoot == null) return;

        // Every branch puts the original mesh back first, either through ApplyDefaultState,
        // ApplyDefaultMesh or a wireframe fallback, so leaving wireframe restores geometry.
        for (var i = 0; i < _states.Count; i++)
        {
            var state = _states[i];
            if (state == null || state.Renderer == null) continue;

            switch (_currentMode)
            {
                case ModelViewerRenderMode.Default:
                    ApplyDefaultState(state);
                    break;

                case ModelViewerRenderMode.Albedo:
                    ApplyDefaultMesh(state);
                    state.Renderer.sharedMaterials = GetOrCreateAlbedoMaterials(state);
                    break;

                case ModelViewerRenderMode.Normals:
                    ApplyDefaultMesh(state);
                    state.Renderer.sharedMaterials = BuildSharedMaterialArray(state.OriginalMaterials, _normalsOverrideMaterial);
                    break;

                case ModelViewerRenderMode.Greyscale:
                    ApplyDefaultMesh(state);
                    state.Renderer.sharedMaterials = GetOrCreateGreyscaleMaterials(state);
                    break;

                case ModelViewerRenderMode.Wireframe:
                    ApplyWireframeState(state);
                    break;
            }
        }
    }

    /// <summary>
    /// Default means the editable copies, not the captured arrays; only a root change and OnDestroy
    /// write the captured arrays back.
    /// </summary>
    public void RestoreDefault()
    {
        ApplyMode(ModelViewerRenderMode.Default);
    }

    /// <summary>
    /// Each setter clamps to its inspector range and edits only the selected slot's default-mode
    /// copy; in other modes the edit shows once Default is applied again.
    /// </summary>
    public void SetMaterialSmoothness(float value)
    {
        _smoothness = Mathf.Clamp01(value);
        ApplyToCurrentSlotMaterial(ApplySmoothness);
    }

    public void SetMaterialMetallic(float value)
    {
        _metallic = Mathf.Clamp01(value);
        ApplyToCurrentSlotMaterial(ApplyMetallic);
    }

    public void SetMaterialNormalStrength(float value)
    {
        // For example, 3 is stored as 2 and -1 as 0.
        _normalStrength = Mathf.Clamp(value, 0f, 2f);
        ApplyToCurrentSlotMaterial(ApplyNormalStrength);
    }

    public void SetMaterialDoubleSided(bool value)
    {
        _doubleSided = value;
        ApplyToCurrentSlotMaterial(ApplyDoubleSided);
    }

    public void SetMaterialAlphaCutout(bool value)
    {
        _alphaCutout = value;
        ApplyToCurrentSlotMaterial(ApplyAlphaCutout);
    }

    /// <summary>
    /// Destroying the default copies first makes GetCurrentSlotSourceMaterial fall back to the
    /// original asset, so the fields are re-read from the source. Outside Default mode, fresh
    /// copies are built on the next edit or switch to Default.
    /// </summary>
    public void ResetMaterialParametersToSource()
    {
        ClearDefaultMaterials();
        CaptureMaterialParametersFromSource();
        if (_currentMode == ModelViewerRenderMode.Default)
            ApplyMode(_currentMode);
    }

    /// <summary>
    /// Renderers with no mesh, or whose build fails, fall back to the default look, so one model
    /// can show wireframe and shaded parts together.
    /// </summary>
    private void ApplyWireframeState(RendererState state)
    {
        if (state.OriginalMesh == null)
        {
            ApplyDefaultState(state);
            return;
        }

        if (!TryEnsureWireframeMesh(state))
        {
            ApplyDefaultState(state);
            return;
        }

        AssignMesh(state, state.WireframeMesh);
        state.Renderer.sharedMaterials = BuildSharedMaterialArray(state.OriginalMaterials, _wireframeOverrideMaterial);
    }

    /// <summary>
    /// When TryGetOrCreate succeeds but returns a null mesh, this returns false without setting
    /// WireframeUnavailable, so the build is attempted again on the next request.
    /// </summary>
    private bool TryEnsureWireframeMesh(RendererState state)
    {
        if (state.WireframeUnavailable) return false;
        if (state.WireframeMesh != null) return true;

        if (ModelWireframeMeshPreprocessor.TryGetOrCreate(state.OriginalMesh, out var mesh))
        {
            state.WireframeMesh = mesh;
            return mesh != null;
        }

        state.WireframeUnavailable = true;
        // HashSet.Add returns false for a mesh already logged, so renderers sharing one mesh
        // produce a single warning.
        if (_logWireframeFailures && state.OriginalMesh != null && _loggedWireframeFailures.Add(state.OriginalMesh))
        {
            Debug.LogWarning($"[ModelRenderMode] Wireframe mesh was not built for '{state.OriginalMesh.name}'. Read/Write must be enabled or the mesh must already be CPU-readable.");
        }
        return false;
    }

    private void ApplyDefaultState(RendererState state)
    {
        ApplyDefaultMesh(state);
        state.Renderer.sharedMaterials = GetOrCreateDefaultMaterials(state);
    }

    /// <summary>
    /// Writes back the captured array itself; it is used only during teardown.
    /// </summary>
    private void ApplyOriginalState(RendererState state)
    {
        ApplyDefaultMesh(state);
        state.Renderer.sharedMaterials = state.OriginalMaterials;
    }

    private void ApplyDefaultMesh(RendererState state)
    {
        if (state.OriginalMesh == null) return;
        AssignMesh(state, state.OriginalMesh);
    }

    /// <summary>
    /// Compares before assigning to avoid redundant writes; a null mesh, or a non-skinned renderer
    /// without a MeshFilter, leaves the renderer unchanged.
    /// </summary>
    private void AssignMesh(RendererState state, Mesh mesh)
    {
        if (mesh == null) return;

        if (state.Renderer is SkinnedMeshRenderer skinned)
        {
            if (skinned.sharedMesh != mesh) skinned.sharedMesh = mesh;
            return;
        }

        var filter = state.Renderer.GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh != mesh) filter.sharedMesh = mesh;
    }

    private Material[] GetOrCreateAlbedoMaterials(RendererState state)
    {
        // Cached per renderer until ClearGeneratedMaterials nulls it, so repeated switches reuse
        // the same copies.
        if (state.AlbedoMaterials != null) return state.AlbedoMaterials;
        state.AlbedoMaterials = BuildClonedMaterials(state.OriginalMaterials, _albedoOverrideMaterial, copyMainTexture: true, copyBaseColor: true);
        return state.AlbedoMaterials;
    }

    private Material[] GetOrCreateGreyscaleMaterials(RendererState state)
    {
        if (state.GreyscaleMaterials != null) return state.GreyscaleMaterials;
        state.GreyscaleMaterials = BuildClonedMaterials(state.OriginalMaterials, _greyscaleOverrideMaterial, copyMainTexture: true, copyBaseColor: true);
        return state.GreyscaleMaterials;
    }

    private Material[] GetOrCreateDefaultMaterials(RendererState state)
    {
        // Also cleared by ClearDefaultMaterials, after which the next use builds fresh copies of
        // the sources.
        if (state.DefaultMaterials != null) return state.DefaultMaterials;
        state.DefaultMaterials = BuildDefaultMaterialInstances(state.OriginalMaterials);
        return state.DefaultMaterials;
    }

    /// <summary>
    /// Each copy takes the source's shader and property values; null source slots stay null in the
    /// output, and an empty or null array is returned as is.
    /// </summary>
    private Material[] BuildDefaultMaterialInstances(Material[] originalMaterials)
    {
        if (originalMaterials == null || originalMaterials.Length == 0) return originalMaterials;

        var output = new Material[originalMaterials.Length];
        for (var i = 0; i < originalMaterials.Length; i++)
        {
            var original = originalMaterials[i];
            if (original == null) continue;

            var instance = new Material(original);
            _generatedMaterials.Add(instance);
            output[i] = instance;
        }
        return output;
    }

    /// <summary>
    /// No copies are made here, so nothing is added to _generatedMaterials.
    /// </summary>
    private Material[] BuildSharedMaterialArray(Material[] originalMaterials, Material sharedMaterial)
    {
        if (originalMaterials == null || originalMaterials.Length == 0) return originalMaterials;
        if (sharedMaterial == null) return originalMaterials;

        var output = new Material[originalMaterials.Length];
        for (var i = 0; i < output.Length; i++)
            output[i] = sharedMaterial;
        return output;
    }

    /// <summary>
    /// Tried in order; the first present property holding a non-null texture wins.
    /// </summary>
    private static readonly string[] TextureProps = { "_BaseMap", "_MainTex", "baseColorTexture" };
    /// <summary>
    /// The first property that exists wins, whatever colour it holds.
    /// </summary>
    private static readonly string[] ColorProps = { "_BaseColor", "_Color", "baseColorFactor" };
    private static Texture FirstTexture(Material m, string[] props)
    {
        for (var t = 0; t < props.Length; t++)
        {
            if (!m.HasProperty(props[t])) continue;
            var tex = m.GetTexture(props[t]);
            if (tex != null) return tex;
        }
        return null;
    }

    private static bool FirstColor(Material m, string[] props, out Color color)
    {
        for (var c = 0; c < props.Length; c++)
        {
            if (!m.HasProperty(props[c])) continue;
            color = m.GetColor(props[c]);
            return true;
        }
        // Returns white and false when no listed property exists; the caller then leaves the
        // template's colour alone.
        color = Color.white;
        return false;
    }

    /// <summary>
    /// Makes one template copy per slot, including null source slots, which keep the template's
    /// values. The texture goes to _BaseMap if the template has it, otherwise to _MainTex. A source
    /// with only _MainTex set and a template with _BaseMap therefore gets its texture in _BaseMap.
    /// A null texture is still written, replacing the template's texture.
    /// </summary>
    private Material[] BuildClonedMaterials(Material[] originalMaterials, Material template, bool copyMainTexture, bool copyBaseColor)
    {
        if (originalMaterials == null || originalMaterials.Length == 0) return originalMaterials;
        if (template == null) return originalMaterials;

        var output = new Material[originalMaterials.Length];
        for (var i = 0; i < originalMaterials.Length; i++)
        {
            var original = originalMaterials[i];
            var instance = new Material(template);

            if (original != null)
            {
                if (copyMainTexture)
                {
                    var mainTexture = FirstTexture(original, TextureProps);
                    if (instance.HasProperty("_BaseMap")) instance.SetTexture("_BaseMap", mainTexture);
                    else if (instance.HasProperty("_MainTex")) instance.SetTexture("_MainTex", mainTexture);
                }

                if (copyBaseColor && FirstColor(original, ColorProps, out var col))
                {
                    if (instance.HasProperty("_BaseColor")) instance.SetColor("_BaseColor", col);
                    else if (instance.HasProperty("_Color")) instance.SetColor("_Color", col);
                }
            }

            _generatedMaterials.Add(instance);
            output[i] = instance;
        }

        return output;
    }

    /// <summary>
    /// Runs while _states still holds the previous target's entries, so it must come before _states
    /// is cleared.
    /// </summary>
    private void RestoreOriginalState()
    {
        for (var i = 0; i < _states.Count; i++)
        {
            var state = _states[i];
            if (state == null || state.Renderer == null) continue;
            ApplyOriginalState(state);
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame; the caches are nulled at once, so the next mode
    /// switch rebuilds instead of reusing destroyed materials.
    /// </summary>
    private void ClearGeneratedMaterials()
    {
        for (var i = 0; i < _generatedMaterials.Count; i++)
        {
            var material = _generatedMaterials[i];
            if (material != null) Destroy(material);
        }
        _generatedMaterials.Clear();

        for (var i = 0; i < _states.Count; i++)
        {
            var state = _states[i];
            if (state == null) continue;
            state.DefaultMaterials = null;
            state.AlbedoMaterials = null;
            state.GreyscaleMaterials = null;
        }
    }

    /// <summary>
    /// Runs backwards so RemoveAt(i) never shifts an unchecked entry; membership is tested by
    /// reference against every state's DefaultMaterials array.
    /// </summary>
    private void ClearDefaultMaterials()
    {
        // Remove only default-mode instances from _generatedMaterials (albedo/greyscale stay intact).
        for (var i = _generatedMaterials.Count - 1; i >= 0; i--)
        {
            var mat = _generatedMaterials[i];
            var isDefaultInstance = false;
            for (var s = 0; s < _states.Count && !isDefaultInstance; s++)
            {
                var st = _states[s];
                if (st?.DefaultMaterials == null) continue;
                for (var m = 0; m < st.DefaultMaterials.Length; m++)
                {
                    if (st.DefaultMaterials[m] != mat) continue;
                    isDefaultInstance = true;
                    break;
                }
            }
            if (!isDefaultInstance) continue;

            if (mat != null) Destroy(mat);
            _generatedMaterials.RemoveAt(i);
        }

        // Set to null so GetOrCreateDefaultMaterials rebuilds from the source on next use.
        for (var i = 0; i < _states.Count; i++)
        {
            if (_states[i] != null) _states[i].DefaultMaterials = null;
        }
    }

    /// <summary>
    /// Creates the selected renderer's default copies if missing, edits the copy at the slot's
    /// material index, and reapplies only in Default mode. With renderer A holding 2 materials and
    /// renderer B holding 3, slot 3 maps to StateIndex 1, MatIndex 1.
    /// </summary>
    private void ApplyToCurrentSlotMaterial(System.Action<Material> apply)
    {
        var slots = BuildSlots();
        if (_currentSlot < 0 || _currentSlot >= slots.Count) return;
        var slot = slots[_currentSlot];
        if (slot.StateIndex < 0 || slot.StateIndex >= _states.Count) return;
        var state = _states[slot.StateIndex];
        if (state == null) return;

        var defaults = GetOrCreateDefaultMaterials(state);
        if (defaults != null && slot.MatIndex >= 0 && slot.MatIndex < defaults.Length && defaults[slot.MatIndex] != null)
            apply(defaults[slot.MatIndex]);

        if (_currentMode == ModelViewerRenderMode.Default)
            ApplyMode(_currentMode);
    }

    /// <summary>
    /// Renderers with a null material array add no slots, while null entries inside an array still
    /// count as slots.
    /// </summary>
    private List<SlotRef> BuildSlots()
    {
        _slotsCache.Clear();
        for (var s = 0; s < _states.Count; s++)
        {
            var state = _states[s];
            if (state == null || state.OriginalMaterials == null) continue;
            for (var m = 0; m < state.OriginalMaterials.Length; m++)
                _slotsCache.Add(new SlotRef { StateIndex = s, MatIndex = m });
        }
        return _slotsCache;
    }

    /// <summary>
    /// Rebuilds the slot list on every read.
    /// </summary>
    public int SlotCount { get { return BuildSlots().Count; } }
    public int CurrentSlot { get { return _currentSlot; } }

    public List<string> GetSlotNames()
    {
        var slots = BuildSlots();
        var list = new List<string>(slots.Count);
        for (var i = 0; i < slots.Count; i++)
        {
            var s = _states[slots[i].StateIndex];
            var mat = s.OriginalMaterials != null && slots[i].MatIndex < s.OriginalMaterials.Length
                ? s.OriginalMaterials[slots[i].MatIndex]
                : null;
            // The fallback name uses the flat slot number, so the fifth slot overall is numbered
            // 4.
            list.Add(mat != null ? mat.name : ModelViewLocalization.Format("model_view.material.slot_fallback_name", "Material {0}", i));
        }
        return list;
    }

    /// <summary>
    /// Clamps into range, so 7 with 5 slots selects 4 and a negative index selects 0, then reloads
    /// the parameter fields from that slot.
    /// </summary>
    public void SetCurrentSlot(int index)
    {
        var slots = BuildSlots();
        _currentSlot = slots.Count > 0 ? Mathf.Clamp(index, 0, slots.Count - 1) : 0;
        CaptureMaterialParametersFromSource();
    }

    /// <summary>
    /// Prefers the slot's default copy, so earlier edits are what the fields reload.
    /// </summary>
    private Material GetCurrentSlotSourceMaterial()
    {
        var slots = BuildSlots();
        if (_currentSlot < 0 || _currentSlot >= slots.Count) return null;
        var slot = slots[_currentSlot];
        var state = _states[slot.StateIndex];
        if (state.DefaultMaterials != null && slot.MatIndex < state.DefaultMaterials.Length && state.DefaultMaterials[slot.MatIndex] != null)
            return state.DefaultMaterials[slot.MatIndex];
        return state.OriginalMaterials != null && slot.MatIndex < state.OriginalMaterials.Length ? state.OriginalMaterials[slot.MatIndex] : null;
    }

    /// <summary>
    /// Writes under both property names so shaders using either one pick up the value; absent
    /// properties are skipped.
    /// </summary>
    private void ApplySmoothness(Material material)
    {
        SetFloatIfPresent(material, "_Smoothness", _smoothness);
        SetFloatIfPresent(material, "_Glossiness", _smoothness);
    }

    private void ApplyMetallic(Material material)
    {
        SetFloatIfPresent(material, "_Metallic", _metallic);
    }

    private void ApplyNormalStrength(Material material)
    {
        SetFloatIfPresent(material, "_BumpScale", _normalStrength);
        SetFloatIfPresent(material, "_NormalScale", _normalStrength);
    }

    /// <summary>
    /// Sets culling and the double-sided toggles under several shader conventions, together with
    /// keywords and doubleSidedGI, so the chosen state reaches whichever of them the shader reads.
    /// </summary>
    private void ApplyDoubleSided(Material material)
    {
        var cull = _doubleSided ? 0f : 2f; // Off=0, Back=2
        SetFloatIfPresent(material, "_Cull", cull);
        SetFloatIfPresent(material, "_CullMode", cull);
        SetFloatIfPresent(material, "_CullModeForward", cull);
        SetFloatIfPresent(material, "_TransparentCullMode", cull);
        SetFloatIfPresent(material, "_DoubleSidedEnable", _doubleSided ? 1f : 0f);
        SetFloatIfPresent(material, "_TransparentBackfaceEnable", _doubleSided ? 1f : 0f);
        material.doubleSidedGI = _doubleSided;

        if (_doubleSided)
        {
            material.EnableKeyword("_DOUBLESIDED_ON");
            material.EnableKeyword("TransparentBackface");
        }
        else
        {
            material.DisableKeyword("_DOUBLESIDED_ON");
            material.DisableKeyword("TransparentBackface");
        }
    }

    /// <summary>
    /// Enabling forces an opaque surface with depth writes and the AlphaTest queue (2450);
    /// disabling clears the tag and sets the queue to -1, which makes the material use its shader's
    /// queue, while _Surface and _ZWrite keep their values.
    /// </summary>
    private void ApplyAlphaCutout(Material material)
    {
        if (material == null) return;
        SetFloatIfPresent(material, "_AlphaClip", _alphaCutout ? 1f : 0f);
        SetFloatIfPresent(material, "_AlphaClipThreshold", _alphaCutoff);
        SetFloatIfPresent(material, "_Cutoff", _alphaCutoff);

        if (_alphaCutout)
        {
            material.EnableKeyword("_ALPHATEST_ON");
            material.SetOverrideTag("RenderType", "TransparentCutout");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
            SetFloatIfPresent(material, "_Surface", 0f); // Opaque
            SetFloatIfPresent(material, "_ZWrite", 1f);
        }
        else
        {
            material.DisableKeyword("_ALPHATEST_ON");
            material.SetOverrideTag("RenderType", string.Empty);
            material.renderQueue = -1;
        }
    }

    private static void SetFloatIfPresent(Material material, string property, float value)
    {
        if (material.HasProperty(property)) material.SetFloat(property, value);
    }

    /// <summary>
    /// With no slot or a null material the fields keep their current values; the fallbacks 0.5, 0
    /// and 1 match the field initialisers.
    /// </summary>
    private void CaptureMaterialParametersFromSource()
    {
        var material = GetCurrentSlotSourceMaterial();
        if (material == null) return;

        _smoothness = ReadFloat(material, 0.5f, "_Smoothness", "_Glossiness");
        _metallic = ReadFloat(material, 0f, "_Metallic");
        _normalStrength = ReadFloat(material, 1f, "_BumpScale", "_NormalScale");
        _doubleSided = IsDoubleSided(material);
        _alphaCutout = IsAlphaCutout(material);
    }

    private Material FindFirstSourceMaterial()
    {
        for (var i = 0; i < _states.Count; i++)
        {
            var mats = _states[i] != null ? _states[i].OriginalMaterials : null;
            if (mats == null) continue;
            for (var j = 0; j < mats.Length; j++)
            {
                if (mats[j] != null) return mats[j];
            }
        }
        return null;
    }

    /// <summary>
    /// The first listed property that exists supplies the value; the fallback is used only when
    /// none exist.
    /// </summary>
    private static float ReadFloat(Material material, float fallback, params string[] properties)
    {
        for (var i = 0; i < properties.Length; i++)
        {
            if (material.HasProperty(properties[i])) return material.GetFloat(properties[i]);
        }
        return fallback;
    }

    /// <summary>
    /// Any one sign counts: an enable toggle above 0.5, or a cull value of 0, which means culling
    /// is off.
    /// </summary>
    private static bool IsDoubleSided(Material material)
    {
        if (material.HasProperty("_DoubleSidedEnable") && material.GetFloat("_DoubleSidedEnable") > 0.5f) return true;
        if (material.HasProperty("_TransparentBackfaceEnable") && material.GetFloat("_TransparentBackfaceEnable") > 0.5f) return true;
        if (material.HasProperty("_Cull") && Mathf.Approximately(material.GetFloat("_Cull"), 0f)) return true;
        if (material.HasProperty("_CullMode") && Mathf.Approximately(material.GetFloat("_CullMode"), 0f)) return true;
        return false;
    }

    /// <summary>
    /// Any of three signs counts: the clip toggle, the keyword, or a render queue equal to
    /// AlphaTest.
    /// </summary>
    private static bool IsAlphaCutout(Material material)
    {
        if (material.HasProperty("_AlphaClip") && material.GetFloat("_AlphaClip") > 0.5f) return true;
        if (material.IsKeywordEnabled("_ALPHATEST_ON")) return true;
        return material.renderQueue == (int)UnityEngine.Rendering.RenderQueue.AlphaTest;
    }

    private struct SlotRef
    {
        public int StateIndex;
        public int MatIndex;
    }

    /// <summary>
    /// Shared by all instances; registration keeps the first entry for a renderer, so when two
    /// controllers capture the same renderer the earlier snapshot stays.
    /// </summary>
    private static readonly Dictionary<Renderer, Material[]> s_BaseMaterials = new Dictionary<Renderer, Material[]>();
    private static readonly Dictionary<Renderer, Mesh> s_BaseMeshes = new Dictionary<Renderer, Mesh>();
    /// <summary>
    /// Raised at the end of every SetTargetRoot call, including calls with a null root.
    /// </summary>
    public static event System.Action<ModelRenderModeController> AnyTargetChanged;

    public static Material[] GetBaseMaterials(Renderer renderer)
    {
        if (renderer == null) return null;
        // An unregistered renderer, or one registered with a null array, falls back to whatever it
        // currently shows.
        return s_BaseMaterials.TryGetValue(renderer, out var mats) && mats != null ? mats : renderer.sharedMaterials;
    }

    public static Mesh GetBaseMesh(Renderer renderer)
    {
        if (renderer == null) return null;
        if (s_BaseMeshes.TryGetValue(renderer, out var m) && m != null) return m;
        if (renderer is SkinnedMeshRenderer sk) return sk.sharedMesh;
        var f = renderer.GetComponent<MeshFilter>();
        return f != null ? f.sharedMesh : null;
    }

    /// <summary>
    /// Entries are only added when absent, so re-capturing an already overridden renderer never
    /// replaces its first snapshot.
    /// </summary>
    private void RegisterBase(RendererState state)
    {
        if (state?.Renderer != null && !s_BaseMaterials.ContainsKey(state.Renderer))
            s_BaseMaterials[state.Renderer] = state.OriginalMaterials;
        if (state?.Renderer != null && state.OriginalMesh != null && !s_BaseMeshes.ContainsKey(state.Renderer))
            s_BaseMeshes[state.Renderer] = state.OriginalMesh;
    }

    /// <summary>
    /// Removes only entries this instance registered, matched by array or mesh reference, leaving
    /// another controller's registration. The object casts compare references without Unity's
    /// overloaded equality, which treats destroyed objects as null.
    /// </summary>
    private void UnregisterBases()
    {
        for (var i = 0; i < _states.Count; i++)
        {
            var st = _states[i];
            if (st?.Renderer == null) continue;
            if (s_BaseMaterials.TryGetValue(st.Renderer, out var mats) && mats == st.OriginalMaterials)
                s_BaseMaterials.Remove(st.Renderer);
            if (s_BaseMeshes.TryGetValue(st.Renderer, out var mesh) && (object)mesh == (object)st.OriginalMesh)
                s_BaseMeshes.Remove(st.Renderer);
        }
    }

    /// <summary>
    /// Same teardown as the start of SetTargetRoot, so renderers keep their captured materials and
    /// meshes after the component goes.
    /// </summary>
    private void OnDestroy()
    {
        RestoreOriginalState();
        UnregisterBases();
        ClearGeneratedMaterials();
    }
}
