using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

// Code based selection outlines.
//  Every visible renderer of a selected model gets a child hull that shares its mesh
//  and draws only the outline material.
//  Multiple selection is supported: hulls are built for every selected model.


public class SelectionOutline : MonoBehaviour
{
    [SerializeField] RuntimeModelIo _editor;
    [SerializeField] Material _outlineMaterial;
    /// <summary>
    /// Renderers above this vertex count get no hull, which limits the cost of duplicating very
    /// heavy meshes.
    /// </summary>
    [SerializeField] int _maxVertsPerRenderer = 1000000;

    // Subscribes to selection and editor mode changes and builds the initial hulls.
    void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_editor != null) {
            _selection = _editor.Selection;
            _selection.SelectionChanged += Rebuild;
            Rebuild();
        }
        // Subscribed even without an editor, so hulls are dropped when entering compact mode.
        EditorMode.Changed += Rebuild;  // outlines vanish in compact mode
    }
    void OnDisable()
    {
        EditorMode.Changed -= Rebuild;
        if (_selection != null) _selection.SelectionChanged -= Rebuild;
        ClearHulls();
    }

    readonly List<GameObject> _hulls = new List<GameObject>();
    SelectionService _selection;

    // Drops all hulls and builds new ones for the current selection.
    void Rebuild()
    {
        // Always cleared first, so compact mode or a missing outline material leaves no hulls
        // behind.
        ClearHulls();
        if (_selection == null || _outlineMaterial == null || EditorMode.IsCompact) return;

        var sel = _selection.Selected;
        for (var k = 0; k < sel.Count; k++)
        {
            if (sel[k] == null) continue;
            BuildHullsFor(sel[k]);
        }
    }

    void BuildHullsFor(GameObject model)
    {
        // MeshFilter-based renderers
        var meshFilters = model.GetComponentsInChildren<MeshFilter>(false);
        for (var i = 0; i < meshFilters.Length; i++)
        {
            var mf = meshFilters[i];
            if (mf == null || mf.sharedMesh == null) continue;
            // A MeshFilter without a MeshRenderer gives null, which ShouldOutline rejects.
            var mr = mf.GetComponent<MeshRenderer>();
            if (!ShouldOutline(mr)) continue;
            if (mf.sharedMesh.vertexCount > _maxVertsPerRenderer) continue;
            CreateMeshHull(mr, mf.sharedMesh);
        }

        // skinned mesh renderers
        var skinned = model.GetComponentsInChildren<SkinnedMeshRenderer>(false);
        for (var i = 0; i < skinned.Length; i++)
        {
            var smr = skinned[i];
            if (smr == null || smr.sharedMesh == null) continue;
            if (!ShouldOutline(smr)) continue;
            if (smr.sharedMesh.vertexCount > _maxVertsPerRenderer) continue;
            CreateSkinnedHull(smr);
        }
    }

    // A renderer is not outlined when it
    //     is missing or not enabled, or forced off
    //     sits on an inactive object
    //     already has an "OutlineHull" component (avoids re-outlining its own outline)
    //     is an editor helper
    //     casts shadows only
    //     has only fully transparent materials
    static bool ShouldOutline(Renderer r)
    {
        if (r == null || !r.enabled || r.forceRenderingOff) return false;
        if (!r.gameObject.activeInHierarchy) return false;
        // Destroy is deferred to the end of the frame, so old hulls are still children during a
        // same-frame rebuild. Without this check they would get hulls of their own.
        if (r.GetComponent<OutlineHull>() != null) return false;
        if (MaterialSlots.IsEditorHelper(r)) return false;
        if (r.shadowCastingMode == ShadowCastingMode.ShadowsOnly) return false;
        return !AllMaterialsInvisible(r.sharedMaterials);
    }

    // True only if there is at least one material and every one is fully transparent.
    static bool AllMaterialsInvisible(Material[] materials)
    {
        bool anyMaterial = false;
        for (var i = 0; i < materials.Length; i++)
        {
            var m = materials[i];
            if (m == null) continue;
            anyMaterial = true;
            if (!IsFullyTransparent(m)) return false;
        }
        // An empty or all-null material list returns false, so such a renderer is still outlined.
        return anyMaterial;
    }

    // Base colour alpha (URP Lit, glTF, Built-in) below 0.01.
    static bool IsFullyTransparent(Material m)
    {
        // The first property found decides. A material with none of these properties counts as
        // visible.
        if (m.HasProperty("_BaseColor"))
            return m.GetColor("_BaseColor").a < 0.01f;
        if (m.HasProperty("baseColorFactor")) //glTF
            return m.GetColor("baseColorFactor").a < 0.01f;
        if (m.HasProperty("_Color"))
            return m.GetColor("_Color").a < 0.01f;
        return false;
    }

    void CreateMeshHull(Renderer source, Mesh mesh)
    {
        var go = NewHullObject(source.transform);
        var mf = go.AddComponent<MeshFilter>();
        mf.sharedMesh = mesh;

        var mr = go.AddComponent<MeshRenderer>();
        ConfigureHull(mr, mesh.subMeshCount);

        go.GetComponent<OutlineHull>().Bind(source, mr);
    }

    void CreateSkinnedHull(SkinnedMeshRenderer source)
    {
        var go = NewHullObject(source.transform);
        var smr = go.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = source.sharedMesh;
        // The hull uses the source's bones so it deforms with the same skeleton.
        smr.bones = source.bones;
        smr.rootBone = source.rootBone;

        // keep the source's bounds
        smr.localBounds = source.localBounds;
        // Keeps the hull skinning even when it is culled, so it stays in step with the source.
        smr.updateWhenOffscreen = true;
        smr.quality = source.quality;
        smr.skinnedMotionVectors = false;   //no motion vectors to prevent ghosting

        ConfigureHull(smr, source.sharedMesh.subMeshCount);
        go.GetComponent<OutlineHull>().Bind(source, smr);
    }

    // New GameObject with the OutlineHull component,
    //		parented to the source with an identity local transform
     GameObject NewHullObject(Transform parent)
    {
        var go = new GameObject("SelectionHull");
        go.AddComponent<OutlineHull>();
        var t = go.transform;
        // Parented without keeping world position and given an identity local transform, so the
        // hull overlaps the source exactly.
        t.SetParent(parent, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale    = Vector3.one;
        _hulls.Add(go);
        return go;
    }

    // outline material on every submesh, no shadow casting/receiving
    void ConfigureHull(Renderer hull, int subMeshCount)
    {
        // At least one slot, even for a mesh that reports zero submeshes.
        var mats = new Material[Mathf.Max(1, subMeshCount)];
        for (var i = 0; i < mats.Length; i++) mats[i] = _outlineMaterial;
        hull.sharedMaterials = mats;
        hull.shadowCastingMode = ShadowCastingMode.Off;
        hull.receiveShadows = false;
    }

    // Destroy hulls in list and clear list
    void ClearHulls()
    {
        for (var i = 0; i < _hulls.Count; i++)
            if (_hulls[i] != null) Destroy(_hulls[i]);
        _hulls.Clear();
    }
}
