using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

/// <summary>
/// Computes a "read-only health / stats" line for a loaded model: render cost
/// (triangles, vertices), texture memory, and a few quality warnings (no
/// normals, no UVs, oversized textures). Pure analysis — no UI, no GPU
/// uploads — so it's cheap to call once per model right after load.
/// </summary>
public static class ModelHealthReport
{
    // Thresholds — rough "web-friendly" ceilings; warnings, not hard failures.
    private const long TriWarn = 250_000;
    private const long VertWarn = 300_000;
    private const int TexSizeWarn = 2048;
    private const long TexMemWarnMb = 100;

    public struct Result
    {
        public string Name;
        public string Text;       // multi-line, rich-text
        public int Warnings;      // number of warning lines (for summing the badge)
    }

    /// <summary>Analyzes a loaded model root, including inactive children.</summary>
    public static Result Analyze(GameObject root, string name)
    {
        var result = new Result { Name = name };
        if (root == null)
        {
            result.Text = ModelViewLocalization.Format("model_editor.stats.health_no_object", "{0}: <no object>", name);
            return result;
        }

        // These are long so totals over many large meshes can't overflow.
        long tris = 0, verts = 0;
        int meshCount = 0, missingNormals = 0, missingUv = 0;

        // Walk every renderer + its base (pre-LOD) mesh; materials and
        // textures are deduped so shared ones count once.
        var seenMats = new HashSet<Material>();
        var seenTex = new HashSet<Texture>();

        // MeshFilters (the model's submeshes)
        foreach (var mf in root.GetComponentsInChildren<MeshFilter>(true))
        {
            // Objects carrying an OutlineHull are skipped in the mesh, skinned and material passes
            // alike.
            if (mf == null || mf.sharedMesh == null || mf.GetComponent<OutlineHull>() != null) continue;
            CountMesh(BaseMesh(mf.GetComponent<Renderer>(), mf.sharedMesh));
        }
        foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            if (smr == null || smr.sharedMesh == null || smr.GetComponent<OutlineHull>() != null) continue;
            CountMesh(BaseMesh(smr, smr.sharedMesh));
        }

        // Materials + textures (max side, for the "huge texture" warning)
        int maxTexSize = 0;
        foreach (var r in root.GetComponentsInChildren<Renderer>(true))
        {
            if (r == null || r.GetComponent<OutlineHull>() != null) continue;
            // HashSet.Add returns false for a repeat, so a shared material's textures are read
            // only once.
            foreach (var m in r.sharedMaterials)
            {
                if (m == null || !seenMats.Add(m)) continue;
                // Every texture property is checked, not just the main texture.
                var ids = m.GetTexturePropertyNameIDs();
                for (int i = 0; i < ids.Length; i++)
                {
                    var tex = m.GetTexture(ids[i]);
                    // A texture used by several materials counts once toward the count, the memory
                    // and the max side.
                    if (tex == null || !seenTex.Add(tex)) continue;
                    maxTexSize = Mathf.Max(maxTexSize, Mathf.Max(tex.width, tex.height));
                }
            }
        }

        long texBytes = 0;
        foreach (var tex in seenTex)
            texBytes += Profiler.GetRuntimeMemorySizeLong(tex);
        // Integer division truncates. 104,857,599 bytes gives 99 MB, and the warning below needs
        // at least 101 MB.
        long texMb = texBytes / (1024 * 1024);

        var warnings = new List<string>();
        // All thresholds are strict. Exactly 250,000 triangles gives no warning.
        if (tris > TriWarn) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_triangles", "High triangle count ({0}) — consider a decimated version for the web.", tris.ToString("N0")));
        if (verts > VertWarn) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_vertices", "High vertex count ({0}).", verts.ToString("N0")));
        if (maxTexSize > TexSizeWarn) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_texture_size", "Textures up to {0}px — the export cap (2048) will downscale them; consider resizing at the source.", maxTexSize));
        if (texMb > TexMemWarnMb) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_texture_memory", "Texture memory {0} MB — heavy for WebGL.", texMb));
        if (missingNormals > 0) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_missing_normals", "{0} mesh(es) without normals — lighting may look flat.", missingNormals));
        if (missingUv > 0) warnings.Add(ModelViewLocalization.Format("model_editor.stats.health_warn_missing_uvs", "{0} mesh(es) without UVs — textures can't map onto them.", missingUv));

        var sb = new StringBuilder();
        sb.Append(ModelViewLocalization.Format("model_editor.stats.health_summary", "<b>{0}</b>", name)).Append('\n');
        sb.Append("Tris ").Append(tris.ToString("N0"))
          .Append("  ·  Verts ").Append(verts.ToString("N0"))
          .Append("  ·  Meshes ").Append(meshCount)
          .Append("  ·  Mats ").Append(seenMats.Count)
          .Append("  ·  Tex ").Append(seenTex.Count).Append(" (").Append(texMb).Append(" MB)");
        for (int i = 0; i < warnings.Count; i++)
            sb.Append("\n! ").Append(warnings[i]);

        result.Text = sb.ToString();
        // This equals the number of "!" lines appended above.
        result.Warnings = warnings.Count;
        return result;

        void CountMesh(Mesh mesh)
        {
            meshCount++;
            verts += mesh.vertexCount;
            for (int s = 0; s < mesh.subMeshCount; s++)
                tris += (long)mesh.GetIndexCount(s) / 3;
            // Meshes are not deduplicated. One mesh shared by two renderers is counted twice.
            if (!mesh.HasVertexAttribute(VertexAttribute.Normal)) missingNormals++;
            if (!mesh.HasVertexAttribute(VertexAttribute.TexCoord0)) missingUv++;
        }
    }

    // The model's own (original) mesh, regardless of an LOD clone — prefer the
    // captured pre-LOD mesh over whatever is currently rendered.
    private static Mesh BaseMesh(Renderer renderer, Mesh current)
    {
        // Without a renderer there is nothing to look up, so the current mesh is used.
        if (renderer == null) return current;
        return ModelRenderModeController.GetBaseMesh(renderer) ?? current;
    }
}
