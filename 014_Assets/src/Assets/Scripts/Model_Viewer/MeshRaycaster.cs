using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Editor-time raycasts against a model's visible mesh geometry: bounds broad-phase, then per-triangle
/// Möller–Trumbore on CPU-readable meshes (GLB imports keep a CPU copy), with a bounds-distance fallback
/// for meshes whose geometry is no longer CPU-readable.
/// </summary>
public static class MeshRaycaster
{
    /// <summary>
    /// These buffers are shared across calls to avoid allocations, so they are only valid for
    /// single-threaded, non-reentrant use.
    /// </summary>
    private static readonly List<Vector3> _verts = new List<Vector3>();
    private static readonly List<int>     _tris  = new List<int>();

    /// <summary>
    /// Nearest visible-geometry hit on the model under <c>model</c>: accurate against readable meshes,
    /// falling back to the nearest bounds hit (also for meshes whose geometry is no longer CPU-readable).
    /// </summary>
    public static bool Raycast(GameObject model, Ray ray, out float distance)
    {
        distance = float.MaxValue;
        if (model == null) return false;

        bool   found        = false;
        float  boundsOnly   = float.MaxValue;

        foreach (var mf in model.GetComponentsInChildren<MeshFilter>())
        {
            if (mf == null || mf.sharedMesh == null || mf.GetComponent<OutlineHull>() != null) continue;
            var rend = mf.GetComponent<Renderer>();
            if (rend == null || !rend.enabled || rend.forceRenderingOff || !rend.gameObject.activeInHierarchy) continue;
            // Broad phase against the world AABB. boxDist is kept as a fallback distance.
            if (!rend.bounds.IntersectRay(ray, out var boxDist)) continue;

            // A readable mesh that misses every triangle adds nothing. Only unreadable meshes fall
            // back to their bounds.
            if (RaycastMesh(mf.sharedMesh, mf.transform, ray, out var meshDist))
            {
                if (meshDist < distance) { distance = meshDist; found = true; }
            }
            else if (!mf.sharedMesh.isReadable && boxDist < boundsOnly)
            {
                boundsOnly = boxDist;
            }
        }

        foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            if (smr == null || smr.sharedMesh == null || !smr.enabled || smr.forceRenderingOff || !smr.gameObject.activeInHierarchy) continue;
            if (smr.GetComponent<OutlineHull>() != null) continue;
            if (!smr.bounds.IntersectRay(ray, out var boxDist)) continue;

            // The current skinned pose is baked so the triangle test matches what is on screen.
            // The temporary mesh is destroyed each call.
            var baked = new Mesh();
            smr.BakeMesh(baked);
            bool hit = RaycastMesh(baked, smr.transform, ray, out var meshDist);
            Object.Destroy(baked);
            if (hit)
            {
                if (meshDist < distance) { distance = meshDist; found = true; }
            }
            else if (boxDist < boundsOnly)
            {
                boundsOnly = boxDist;
            }
        }

        // Bounds distances are used only when no triangle hit was found anywhere on the model.
        if (!found && boundsOnly < float.MaxValue)
        {
            distance = boundsOnly;
            found = true;
        }
        return found;
    }

    /// <summary>True nearest (not closest-to-first-component) hit across all CPU-readable submesh triangles of a single mesh.</summary>
    private static bool RaycastMesh(Mesh mesh, Transform tr, Ray worldRay, out float distance)
    {
        distance = float.MaxValue;
        if (mesh == null || !mesh.isReadable || tr == null) return false;

        // The direction is transformed without normalizing. The local hit parameter then equals
        // the world-space distance along the normalized world ray, so hits from different meshes
        // compare directly.
        var w2l  = tr.worldToLocalMatrix;
        var orig = w2l.MultiplyPoint3x4(worldRay.origin);
        var dir  = w2l.MultiplyVector(worldRay.direction);

        mesh.GetVertices(_verts);
        bool found = false;
        int  subMeshes = mesh.subMeshCount;
        for (int sm = 0; sm < subMeshes; sm++)
        {
            // Lines, points and quads are skipped; only triangle lists are tested.
            if (mesh.GetTopology(sm) != MeshTopology.Triangles) continue;
            mesh.GetTriangles(_tris, sm);
            // The t + 2 bound ignores a trailing incomplete triangle.
            for (int t = 0; t + 2 < _tris.Count; t += 3)
            {
                if (RayTriangle(orig, dir, _verts[_tris[t]], _verts[_tris[t + 1]], _verts[_tris[t + 2]], out float d))
                {
                    if (d < distance) { distance = d; found = true; }
                }
            }
        }
        return found;
    }

    private static bool RayTriangle(Vector3 origin, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2, out float t)
    {
        t = 0f;
        var e1 = v1 - v0;
        var e2 = v2 - v0;
        var p  = Vector3.Cross(dir, e2);
        var det = Vector3.Dot(e1, p);
        // A near-zero determinant means the ray is parallel to the triangle. The symmetric test
        // means both front and back faces can be hit.
        if (det > -1e-7f && det < 1e-7f) return false;
        float invDet = 1f / det;
        var tv = origin - v0;
        float u = Vector3.Dot(tv, p) * invDet;
        if (u < 0f || u > 1f) return false;
        var q = Vector3.Cross(tv, e1);
        float v = Vector3.Dot(dir, q) * invDet;
        if (v < 0f || u + v > 1f) return false;
        float dist = Vector3.Dot(e2, q) * invDet;
        // Hits at or behind the ray origin are rejected.
        if (dist <= 1e-7f) return false;
        t = dist;
        return true;
    }
}
