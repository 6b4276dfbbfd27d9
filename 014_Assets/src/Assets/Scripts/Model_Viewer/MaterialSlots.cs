using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Material-slot helpers shared by the inspector's material editor and the background thumbnail capturer:
/// resolving a material's main texture regardless of which render pipeline shader names the property, and
/// enumerating a model's editable material slots (skipping outline hulls and editor helpers).
/// </summary>
public static class MaterialSlots
{
    /// <summary>
    /// One entry of a renderer's sharedMaterials array. Index addresses that array, and Name is
    /// only for display.
    /// </summary>
    public struct Slot
    {
        public Renderer Renderer;
        public int      Index;
        public string   Name;
    }

    /// <summary>
    /// A material's main albedo texture across shader conventions: the built-in/URP <c>_MainTex</c> property when the shader
    /// has one, then URP Lit's <c>_BaseMap</c>, then the glTF-imported property <c>baseColorTexture</c> (used by
    /// glTFast, which ships its own shader with no URP Lit-style properties). Null when nothing's bound.
    /// </summary>
    public static Texture MainTextureOf(Material m)
    {
        if (m == null) return null;
        // The first property the shader declares wins, even when nothing is bound to it. A
        // material with _MainTex left empty returns null without checking _BaseMap.
        if (m.HasProperty("_MainTex")) return m.GetTexture("_MainTex");
        if (m.HasProperty("_BaseMap")) return m.GetTexture("_BaseMap");
        if (m.HasProperty("baseColorTexture")) return m.GetTexture("baseColorTexture");
        return null;
    }

    /// <summary>
    /// True for renderers that are part of the app's own rendered dressing rather than the customer's model: selection
    /// icons, the light-direction gizmo, and export collider markers.
    /// </summary>
    public static bool IsEditorHelper(Renderer rend)
        => rend != null &&
           (rend.GetComponentInParent<HelperIcon>()           != null ||
            rend.GetComponentInParent<LightDirectionGizmo>()   != null ||
            rend.GetComponentInParent<ColliderWireframe>()    != null ||
            rend.GetComponentInParent<EditorColliderMarker>() != null);

    /// <summary>
    /// The model's editable material slots: every renderer's material entries, skipping outline hulls and editor
    /// helpers, each paired with its slot index and a display name.
    /// </summary>
    public static List<Slot> Collect(GameObject model)
    {
        var result = new List<Slot>();
        if (model == null) return result;
        // Includes inactive children, so hidden parts of the model still list their slots.
        foreach (var rend in model.GetComponentsInChildren<Renderer>(true))
        {
            if (rend == null || rend.GetComponent<OutlineHull>() != null || IsEditorHelper(rend)) continue;
            // sharedMaterials is read so that enumerating does not create per-renderer material
            // instances, as reading .materials would.
            var mats = rend.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                result.Add(new Slot
                {
                    Renderer = rend,
                    Index    = i,
                    Name     = mats[i] != null ? mats[i].name : $"Material {i}",
                });
            }
        }
        return result;
    }
}
