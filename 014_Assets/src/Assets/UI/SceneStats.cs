using UnityEngine;
using UnityEngine.Profiling;
using System.Collections.Generic;

// Aggregate stats + soft-budget thresholds for the loaded model.
// Single source of truth — both the in-panel widget (SceneStatsPanel) and
// the floating top overlay (both sourced from here).
public static class SceneStats
{
    /// <summary>
    /// Soft budgets. Going over one only turns a panel bar red and adds a warning entry. Nothing is
    /// blocked.
    /// </summary>
    public const long VertexBudget   = 500_000;
    public const long TextureByteBudget = 200L * 1024L * 1024L;   // 200 MB
    public const int  MaterialBudget = 75;

    public static SceneStatsData Compute(System.Collections.Generic.IReadOnlyList<GameObject> models)
    {
        var data = new SceneStatsData();
        if (models == null) return data;

        // These sets are shared across all models, so a mesh, material or texture used by several
        // models is counted only once.
        var seenMaterials = new HashSet<Material>();
        var seenTextures  = new HashSet<Texture>();
        var seenMeshes    = new HashSet<Mesh>();

        for (int k = 0; k < models.Count; k++)
        {
            var go = models[k];
            if (go == null) continue;
            data.Models++;

            var renderers = go.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                if (r == null) continue;
                // Selection hulls carry the outline material, so counting them would make the
                // totals change with the selection.
                if (r.GetComponent<OutlineHull>() != null || MaterialSlots.IsEditorHelper(r)) continue;

                // Vertex count — dedupe shared meshes across renderers
                var m = ModelRenderModeController.GetBaseMesh(r);
                if (m != null && seenMeshes.Add(m))
                    data.Vertices += m.vertexCount;

                // Materials and their texture slots (Built-in or URP Lit).
                var mats = r.sharedMaterials;
                for (int j = 0; j < mats.Length; j++)
                {
                    var mat = mats[j];
                    // Add returns false for a material already seen, so a repeated material is
                    // skipped along with its textures.
                    if (mat == null || !seenMaterials.Add(mat)) continue;
                    data.Materials++;
                    CollectTextures(mat, seenTextures, ref data.TextureBytes);
                }
            }
        }
        return data;
    }

    // Returns a human string of the broken budgets, or null if all clear.
    // Used by the floating top-overlay budget pill.
    public static string OverBudgetWarning(System.Collections.Generic.IReadOnlyList<GameObject> models)
    {
        var d   = Compute(models);
        var bad = new System.Collections.Generic.List<string>();
        if (d.Vertices     > VertexBudget)
            bad.Add(ModelViewLocalization.Format("model_editor.stats.over_budget_verts", "verts {0}/{1}", d.Vertices.ToString("N0"), VertexBudget.ToString("N0")));
        if (d.TextureBytes > TextureByteBudget)
            bad.Add(ModelViewLocalization.Format("model_editor.stats.over_budget_textures", "tex {0}/{1} MB", d.TextureBytes / (1024 * 1024), TextureByteBudget / (1024 * 1024)));
        if (d.Materials    > MaterialBudget)
            bad.Add(ModelViewLocalization.Format("model_editor.stats.over_budget_materials", "mats {0}/{1}", d.Materials, MaterialBudget));
        return bad.Count == 0 ? null : string.Join(", ", bad);
    }

    static void CollectTextures(Material mat, HashSet<Texture> seen, ref long bytes)
    {
        // Iterate all texture slots so Built-in's _MainTex/_BumpMap/_EmissionMap
        // and URP Lit's _BaseMap/_BumpMap/_EmissionMap are all counted.
        var ids = mat.GetTexturePropertyNameIDs();
        for (int i = 0; i < ids.Length; i++)
        {
            var t = mat.GetTexture(ids[i]);
            if (t == null || !seen.Add(t)) continue;
            // Bytes as reported by the runtime profiler.
            bytes += Profiler.GetRuntimeMemorySizeLong(t);
        }
    }
}
