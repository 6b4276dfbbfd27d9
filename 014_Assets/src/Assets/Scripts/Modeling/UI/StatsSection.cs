/*
 * Builds a read-only statistics text for the selected objects each time the section is bound. Bind
 * walks every non-null target and its children, including inactive ones. It sums vertex counts and
 * index-derived triangle counts from MeshFilter and SkinnedMeshRenderer meshes and collects
 * distinct materials and their textures, skipping any component whose object carries an
 * OutlineHull. It then totals the textures' runtime memory, merges the targets' bounds through
 * ArrangeTools.TryGetBounds, writes one localized line per figure and resizes the label's layout
 * row to fit the new text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

/// <summary>
/// Read-only inspector section showing mesh statistics for the current selection
/// (weld volumes excluded):
/// triangles, vertices, materials (unique), textures (unique) + their runtime memory,
/// and the combined world bounds size in meters. Shown for any selection; refreshed on selection bind.
/// </summary>
public class StatsSection : InspectorSection
{
    [SerializeField] private TMP_Text _label;

    /// <summary>
    /// Every selection qualifies, since the counts need no particular component; an empty or null
    /// target list simply yields zeros.
    /// </summary>
    public override bool AppliesTo(InspectorContext ctx)
    {
        return ctx.IsSelection;
    }

    public override void Bind(InspectorContext ctx)
    {
        if (_label == null) return;

        // Kept as long so the sums over large selections cannot overflow; they are shown with
        // thousands separators.
        long tris = 0;
        long verts = 0;
        // Unique materials/textures across the whole selection.
        HashSet<Material> mats = new HashSet<Material>();
        HashSet<Texture> texs = new HashSet<Texture>();
        int objects = 0;

        IReadOnlyList<GameObject> targets = ctx.Targets;
        for (int t = 0; targets != null && t < targets.Count; t++)
        {
            GameObject go = targets[t];
            if (go == null) continue;
            objects++;

            // The true argument includes inactive children, so hidden parts still count, and a
            // mesh shared by several filters adds its counts once per filter.
            MeshFilter[] filters = go.GetComponentsInChildren<MeshFilter>(true);
            for (int f = 0; f < filters.Length; f++)
            {
                if (filters[f] == null || filters[f].sharedMesh == null) continue;
                if (filters[f].GetComponent<OutlineHull>() != null) continue;   // weld volume
                CountMesh(filters[f].sharedMesh, ref tris, ref verts);
            }
            SkinnedMeshRenderer[] skinnedMeshes = go.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int s = 0; s < skinnedMeshes.Length; s++)
            {
                if (skinnedMeshes[s] == null || skinnedMeshes[s].sharedMesh == null) continue;
                if (skinnedMeshes[s].GetComponent<OutlineHull>() != null) continue;   // weld volume
                CountMesh(skinnedMeshes[s].sharedMesh, ref tris, ref verts);
            }

            // Materials are gathered from all renderers, not only the mesh holders above, and a
            // material's textures are read only on its first sighting, so each material is scanned
            // once.
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                if (renderers[r] == null || renderers[r].GetComponent<OutlineHull>() != null) continue;
                Material[] mm = renderers[r].sharedMaterials;
                for (int i = 0; i < mm.Length; i++)
                {
                    Material m = mm[i];
                    if (m == null || !mats.Add(m)) continue;   // already counted
                    // Every texture property the shader declares is checked, and the texture set
                    // keeps a texture shared between materials from being counted twice.
                    int[] ids = m.GetTexturePropertyNameIDs();
                    for (int p = 0; p < ids.Length; p++)
                    {
                        Texture tx = m.GetTexture(ids[p]);
                        if (tx != null) { texs.Add(tx); }
                    }
                }
            }
        }

        // Memory is summed after collection so each distinct texture counts once; for example
        // 3,145,728 bytes is displayed as 3.0 MB.
        long texBytes = 0;
        foreach (Texture tx in texs)
        {
            texBytes += Profiler.GetRuntimeMemorySizeLong(tx);
        }

        bool haveBounds = false;
        Bounds combined = default(Bounds);
        for (int t = 0; targets != null && t < targets.Count; t++)
        {
            if (targets[t] == null) continue;
            Bounds b;
            if (!ArrangeTools.TryGetBounds(targets[t], out b)) continue;
            // The first usable bounds replace the default value instead of being merged into it,
            // because encapsulating into a zero-size box at the origin would stretch the size
            // toward the origin.
            if (!haveBounds) { combined = b; haveBounds = true; }
            else { combined.Encapsulate(b); }
        }

        // The size line appears only when at least one target supplied bounds.
        _label.text = ModelViewLocalization.Format("model_editor.stats.objects", "Objects: {0}", objects)
            + "\n" + ModelViewLocalization.Format("model_editor.stats.triangles", "Triangles: {0}", tris.ToString("N0"))
            + "\n" + ModelViewLocalization.Format("model_editor.stats.vertices", "Vertices: {0}", verts.ToString("N0"))
            + "\n" + ModelViewLocalization.Format("model_editor.stats.materials", "Materials: {0}", mats.Count)
            + "\n" + ModelViewLocalization.Format("model_editor.stats.textures_mb", "Textures: {0}  ({1} MB)", texs.Count, (texBytes / (1024f * 1024f)).ToString("0.0"))
            + (haveBounds ? ("\n" + ModelViewLocalization.Format("model_editor.stats.size", "Size: {0} × {1} × {2} m", combined.size.x.ToString("0.00"), combined.size.y.ToString("0.00"), combined.size.z.ToString("0.00"))) : "");

        // Keep the row height in sync with the text.
        LayoutElement le = _label.GetComponent<LayoutElement>();
        // Falls back to a LayoutElement on the label's parent when the label itself has none.
        if (le == null && _label.transform.parent != null)
            le = _label.transform.parent.GetComponent<LayoutElement>();
        if (le != null)
        {
            // Measures the text wrapped at the label's current width and adds 12 units of padding.
            le.preferredHeight = _label.GetPreferredValues(_label.text,
                _label.rectTransform.rect.width, 0).y + 12f;
        }
    }

    private static void CountMesh(Mesh mesh, ref long tris, ref long verts)
    {
        // Counted directly from the index buffers instead of singleTriangleCount.
        verts += mesh.vertexCount;
        // Each submesh contributes its index count divided by three, so a submesh with 36 indices
        // adds 12 triangles.
        for (int s = 0; s < mesh.subMeshCount; s++) tris += (long)mesh.GetIndexCount(s) / 3;
    }
}
