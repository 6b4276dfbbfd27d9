/*
 * Builds and tracks physical colliders for one model, each on its own child object. Add creates
 * the child, puts it on the editor collider layer when that layer exists, and fits a box, sphere,
 * capsule or convex mesh collider to the model's combined renderer bounds. A marker on the child
 * links the shape kind, the collider and a wireframe that draws it. Items, Remove and
 * SetEditVisible work on the markers found under the set's object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>A physical collider belonging to one model, drawn as a wireframe + editable.</summary>
public class EditorColliderMarker : MonoBehaviour
{
    /// <summary>
    /// Kind is the requested shape, Col is the collider that Add created, and Wire is the wireframe
    /// on the same child object.
    /// </summary>
    public ColliderKind Kind;
    public Collider Col;
    public ColliderWireframe Wire;

    public bool IsTrigger
    {
        // With no collider attached, IsTrigger reads false and writes are ignored.
        get => Col != null && Col.isTrigger;
        set { if (Col != null) Col.isTrigger = value; }
    }
}

/// <summary>
/// Owns the editor colliders of one model (child container + layer): items are
/// added, removed and shown or hidden.
/// </summary>
public class EditorColliderSet : MonoBehaviour
{
    public const string ChildName = "__EditorCollider";
    public const string LayerName = "EditorCollider";

    public List<EditorColliderMarker> Items()
    {
        var list = new List<EditorColliderMarker>();
        // With includeInactive false, markers on inactive children are left out, so the list holds
        // only active markers.
        GetComponentsInChildren<EditorColliderMarker>(includeInactive: false, list);
        return list;
    }

    /// <summary>Add a new solid collider fitted to the model's bounds.</summary>
    public EditorColliderMarker Add(ColliderKind kind)
    {
        var go = new GameObject(ChildName);
        // Passing worldPositionStays false puts the child at the root's local origin with no
        // rotation and unit local scale. The center and size from LocalBounds are in the root's
        // local frame, so they apply to the collider unchanged.
        go.transform.SetParent(transform, worldPositionStays: false);
        int layer = LayerMask.NameToLayer(LayerName);
        // NameToLayer returns -1 for an undefined layer; in that case the child keeps its default
        // layer.
        if (layer >= 0) go.layer = layer;

        var marker = go.AddComponent<EditorColliderMarker>();
        marker.Kind = kind;

        LocalBounds(gameObject, out var center, out var size);
        // Zero-sized bounds fall back to a unit size, so every shape gets a usable extent.
        if (size == Vector3.zero) size = Vector3.one;

        Collider col;
        switch (kind)
        {
            case ColliderKind.Sphere:
                var sp = go.AddComponent<SphereCollider>();
                sp.center = center;
                // The sphere radius is half the largest extent: size (2, 5, 1) gives a radius of
                // 2.5. The 0.01 floor keeps the radius positive.
                sp.radius = Mathf.Max(0.01f, Max3(size) * 0.5f);
                col = sp; break;
            case ColliderKind.Capsule:
                var cap = go.AddComponent<CapsuleCollider>();
                cap.center = center;
                cap.direction = 1; // Y
                // With size (2, 5, 1) the radius is max(2, 1) * 0.5 = 1 and the height is max(2 *
                // 1, 5) = 5. The height is never less than the diameter.
                cap.radius = Mathf.Max(0.01f, Mathf.Max(size.x, size.z) * 0.5f);
                cap.height = Mathf.Max(cap.radius * 2f, size.y);
                col = cap; break;
            case ColliderKind.Mesh:
                var mc = go.AddComponent<MeshCollider>();
                var mf = GetComponentInChildren<MeshFilter>();
                // The mesh comes from the first MeshFilter found under the model and is assigned
                // only when it is readable.
                if (mf != null && mf.sharedMesh != null && mf.sharedMesh.isReadable)
                    mc.sharedMesh = mf.sharedMesh;
                mc.convex = true;
                col = mc; break;
            default:
                var bc = go.AddComponent<BoxCollider>();
                bc.center = center;
                bc.size = size;
                col = bc; break;
        }
        col.isTrigger = false;
        marker.Col = col;
        marker.Wire = go.AddComponent<ColliderWireframe>();
        marker.Wire.Rebuild();
        return marker;
    }

    public void Remove(EditorColliderMarker m)
    {
        // Destroy takes effect at the end of the frame, so Items called later in the same frame
        // can still return this marker.
        if (m != null) Destroy(m.gameObject);
    }

    /// <summary>Toggle the gizmo lines on/off for every collider.</summary>
    public void SetEditVisible(bool on)
    {
        // Items excludes inactive markers, so only active markers have their wireframes toggled.
        var items = Items();
        for (int i = 0; i < items.Count; i++)
            if (items[i] != null && items[i].Wire != null) items[i].Wire.SetVisible(on);
    }

    static float Max3(Vector3 v) => Mathf.Max(v.x, Mathf.Max(v.y, v.z));

    /// <summary>
    /// The model's combined renderer bounds: the center in the root's local frame and the
    /// size divided by the root's lossy scale.
    /// </summary>
    static void LocalBounds(GameObject root, out Vector3 center, out Vector3 size)
    {
        // With no renderers these defaults stand: center at the origin, unit size.
        center = Vector3.zero; size = Vector3.one;
        var rs = root.GetComponentsInChildren<Renderer>();
        if (rs.Length == 0) return;
        Bounds b = rs[0].bounds;
        // Renderer bounds are world-space axis-aligned boxes, merged here into one box covering
        // all of them.
        for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
        center = root.transform.InverseTransformPoint(b.center);
        var ls = root.transform.lossyScale;
        // Dividing by the absolute lossy scale turns the world size into root-local units: a world
        // size of (4, 2, 2) under lossy scale (2, 2, 2) gives (2, 1, 1). The 1e-4 floor avoids
        // division by zero on a zero scale.
        size = new Vector3(b.size.x / Mathf.Max(1e-4f, Mathf.Abs(ls.x)),
                           b.size.y / Mathf.Max(1e-4f, Mathf.Abs(ls.y)),
                           b.size.z / Mathf.Max(1e-4f, Mathf.Abs(ls.z)));
    }
}
