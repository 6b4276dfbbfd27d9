/*
 * Guards the wireframe render mode by summing triangle counts under a transform and comparing the
 * sum with a fixed cap; it also builds the localized refusal text.
 */
using UnityEngine;

/// <summary>Wireframe needs a per-triangle mesh copy: above this many triangles the mode is refused.</summary>
public static class WireframeLimits
{
    public const long MaxTriangles = 1000000;

    /// <summary>
    /// The comparison is strict, so a model of exactly 1,000,000 triangles is still allowed.
    /// </summary>
    public static bool Exceeds(long triangles) => triangles > MaxTriangles;

    public static long CountTriangles(Transform root)
    {
        long count = 0;
        if (root == null) return 0;
        // Passing true includes inactive children, so hidden parts count toward the limit.
        foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            var mesh = ModelRenderModeController.GetBaseMesh(renderer);
            if (mesh == null) continue;
            // Only submeshes with Triangles topology count; an index count of 300 adds 100, while
            // line or point submeshes add nothing.
            for (int i = 0; i < mesh.subMeshCount; i++)
                if (mesh.GetTopology(i) == MeshTopology.Triangles) count += mesh.GetIndexCount(i) / 3L;
        }
        return count;
    }

    /// <summary>
    /// {0} receives the model's count and {1} the cap.
    /// </summary>
    public static string TooManyTrianglesText(long triangles) =>
        ModelViewLocalization.Format("model_view.render_mode.wireframe_too_many_triangles",
            "Wireframe is off for models over {1:N0} triangles (this one has {0:N0}).", triangles, MaxTriangles);
}
