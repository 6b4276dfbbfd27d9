/*
 * Outlines this object's collider with a line-topology mesh shown on a child object. Rebuild
 * creates the child and its material on first call, swaps in a mesh built from the current
 * collider shape, destroys the previous one and sets the child's active state from the stored
 * visibility flag. SetVisible only stores that flag and toggles an existing child, so a call made
 * before the first Rebuild takes effect once the child is created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Draws the collider on this GameObject as a line mesh on a child object (box edges, sphere rings, capsule
/// rings and sides, or a mesh collider's bounds). Hidden until <see cref="SetVisible"/> turns it on.</summary>
public class ColliderWireframe : MonoBehaviour
{
    /// <summary>
    /// Segments per ring: each circle gets 24 vertices joined by 24 lines.
    /// </summary>
    private const int Seg = 24;
    /// <summary>
    /// Corner index is x*4 + y*2 + z, each bit 0 on the minus side, matching AddBox's order; every
    /// pair differs in exactly one bit, giving the twelve edges.
    /// </summary>
    private static readonly int[,] BoxEdges =
    {
        { 0, 1 }, { 0, 2 }, { 0, 4 }, { 1, 3 }, { 1, 5 }, { 2, 3 },
        { 2, 6 }, { 3, 7 }, { 4, 5 }, { 4, 6 }, { 5, 7 }, { 6, 7 },
    };
    private GameObject _lineGo;
    private Material _mat;
    /// <summary>
    /// Kept so that a Rebuild never changes whether the wireframe is shown.
    /// </summary>
    private bool _visible;

    /// <summary>Show or hide the wireframe.</summary>
    public void SetVisible(bool on)
    {
        _visible = on;
        if (_lineGo != null) _lineGo.SetActive(on);
    }

    /// <summary>Rebuild the line mesh from the current collider shape.</summary>
    public void Rebuild()
    {
        var col = GetComponent<Collider>(); if (col == null) return;
        if (_lineGo == null)
        {
            _lineGo = new GameObject("__Wire");
            // The child keeps an identity local transform, so collider-local coordinates serve
            // directly as vertices.
            _lineGo.transform.SetParent(transform, false);
            // The first shader found wins, and the material is tinted green.
            Shader s = Shader.Find("DORVILIN/WireOverlay");
            if (s == null) s = Shader.Find("Universal Render Pipeline/Unlit");
            if (s == null) s = Shader.Find("Unlit/Color");
            _mat = new Material(s) { color = new Color(0.2f, 1f, 0.45f, 1f) };
        }
        var filter = _lineGo.GetComponent<MeshFilter>();
        if (filter == null) filter = _lineGo.AddComponent<MeshFilter>();
        var r = _lineGo.GetComponent<MeshRenderer>();
        if (r == null) r = _lineGo.AddComponent<MeshRenderer>();
        r.sharedMaterial = _mat; r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
        // The old mesh is destroyed after the swap, so repeated Rebuilds during a drag don't pile
        // up mesh objects.
        var old = filter.sharedMesh;
        filter.sharedMesh = BuildMesh(col);
        if (old != null) Destroy(old);
        _lineGo.SetActive(_visible);
    }

    private static Mesh BuildMesh(Collider col)
    {
        var verts = new List<Vector3>();
        var idx = new List<int>();
        switch (col)
        {
            case BoxCollider b:
                AddBox(verts, idx, b.center, b.size * 0.5f);
                break;
            case SphereCollider s:
                for (int plane = 0; plane < 3; plane++) AddCircle(verts, idx, s.center, s.radius, plane);
                break;
            case CapsuleCollider c:
            {
                // Distance from center to each end ring: height 2 and radius 0.5 give 0.5; it
                // clamps to 0 when height is below the diameter.
                float half = Mathf.Max(0f, c.height * 0.5f - c.radius);
                Vector3 dir = c.direction == 0 ? Vector3.right : c.direction == 2 ? Vector3.forward : Vector3.up;
                Vector3 top = c.center + dir * half, bottom = c.center - dir * half;
                // Ring planes per direction: Y uses XY and XZ, X uses XY and YZ, Z uses XZ and YZ.
                AddCircle(verts, idx, top, c.radius, PerpPlane(c.direction, 0));
                AddCircle(verts, idx, top, c.radius, PerpPlane(c.direction, 1));
                AddCircle(verts, idx, bottom, c.radius, PerpPlane(c.direction, 0));
                AddCircle(verts, idx, bottom, c.radius, PerpPlane(c.direction, 1));
                // u and v are both perpendicular to the axis (right and forward for Y); the four
                // side lines run between the rings at plus and minus radius along each.
                Vector3 u = c.direction == 0 ? Vector3.up : Vector3.right;
                Vector3 v = c.direction == 2 ? Vector3.up : Vector3.forward;
                AddLine(verts, idx, top + u * c.radius, bottom + u * c.radius);
                AddLine(verts, idx, top - u * c.radius, bottom - u * c.radius);
                AddLine(verts, idx, top + v * c.radius, bottom + v * c.radius);
                AddLine(verts, idx, top - v * c.radius, bottom - v * c.radius);
                break;
            }
            // A mesh collider without a mesh, or any other collider type, leaves the lists empty
            // and yields an empty mesh.
            case MeshCollider mc when mc.sharedMesh != null:
            {
                Bounds bounds = mc.sharedMesh.bounds;
                AddBox(verts, idx, bounds.center, bounds.extents);
                break;
            }
        }
        // 16-bit indices are enough: the largest case, a capsule, uses 4 × 24 + 8 = 104 vertices.
        var mesh = new Mesh { indexFormat = IndexFormat.UInt16 };
        mesh.SetVertices(verts);
        mesh.SetIndices(idx.ToArray(), MeshTopology.Lines, 0);
        mesh.RecalculateBounds();
        return mesh;
    }

    // Eight corners ordered x, then y, then z (each -1 then +1), joined by the twelve box edges.
    private static void AddBox(List<Vector3> v, List<int> idx, Vector3 center, Vector3 extents)
    {
        int start = v.Count;
        for (int x = -1; x <= 1; x += 2)
            for (int y = -1; y <= 1; y += 2)
                for (int z = -1; z <= 1; z += 2)
                    v.Add(center + new Vector3(x * extents.x, y * extents.y, z * extents.z));
        for (int e = 0; e < BoxEdges.GetLength(0); e++)
        {
            idx.Add(start + BoxEdges[e, 0]);
            idx.Add(start + BoxEdges[e, 1]);
        }
    }

    // plane 0 = XY, 1 = XZ, 2 = YZ.
    private static void AddCircle(List<Vector3> v, List<int> idx, Vector3 c, float r, int plane)
    {
        int start = v.Count;
        for (int i = 0; i < Seg; i++)
        {
            float angle = i / (float)Seg * Mathf.PI * 2f;
            float x = Mathf.Cos(angle) * r, y = Mathf.Sin(angle) * r;
            Vector3 offset = plane == 0 ? new Vector3(x, y, 0f) : plane == 1 ? new Vector3(x, 0f, y) : new Vector3(0f, x, y);
            v.Add(c + offset);
        }
        for (int i = 0; i < Seg; i++)
        {
            idx.Add(start + i);
            // The modulo joins the last vertex back to the first, closing the ring.
            idx.Add(start + (i + 1) % Seg);
        }
    }

    private static void AddLine(List<Vector3> v, List<int> idx, Vector3 a, Vector3 b)
    {
        // Each line gets two fresh vertices, shared with nothing else.
        idx.Add(v.Count); v.Add(a);
        idx.Add(v.Count); v.Add(b);
    }

    private static int PerpPlane(int direction, int n)
    {
        if (direction == 1) return n == 0 ? 0 : 1;
        if (direction == 0) return n == 0 ? 0 : 2;
        return n == 0 ? 1 : 2;
    }
}
