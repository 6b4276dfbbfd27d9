// Stand-in for Unity's GameObject physics (Collider shapes, Rigidbody, Physics.Raycast/RaycastAll): real ray tests against the colliders present; no simulation.
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // Ray test in the collider's local space; returns the local hit distance parameter along the local ray.
        internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t) { t = 0; return false; }
        internal static bool Box(Vector3 c, Vector3 size, Vector3 o, Vector3 d, out float t) => new Bounds(c, size).IntersectRay(new Ray(o, d), out t);
        internal static bool Sphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t)
        {
            d = d.normalized; var m = o - c; float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r; t = 0;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc; if (disc < 0f) return false;
            // A ray that starts inside the sphere hits at distance 0, while Unity's raycasts skip
            // colliders that contain the ray origin.
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc)); return true;
        }
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t) => Box(center, size, o, d, out t);
    }
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t) => Sphere(center, radius, o, d, out t);
    }
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        /// <summary>
        /// The capsule is tested as 17 spheres spaced along its axis rather than as an exact
        /// capsule as in Unity, so grazing rays can miss between them.
        /// </summary>
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t)
        {
            var axis = Vector3.zero; axis[direction] = 1f; float half = Mathf.Max(0f, height * 0.5f - radius);
            bool hit = false; t = float.MaxValue; d = d.normalized;
            for (int i = 0; i <= 16; i++)
            {
                var c = center + axis * Mathf.Lerp(-half, half, i / 16f);
                if (Sphere(c, radius, o, d, out var ti) && ti < t) { t = ti; hit = true; }
            }
            return hit;
        }
    }
    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        /// <summary>
        /// Tests the mesh's bounding box instead of its triangles as Unity does, so rays also hit
        /// the empty corners of the box.
        /// </summary>
        internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t)
        {
            t = 0;
            return sharedMesh != null && Box(sharedMesh.bounds.center, sharedMesh.bounds.size, o, d, out t);
        }
    }
    public sealed class Rigidbody : Component { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var all = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = all.Length == 0 ? default : all.OrderBy(h => h.distance).First();
            return all.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.Find(typeof(Collider), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var tr = c.transform;
                var lo = tr.InverseTransformPoint(ray.origin); var ld = tr.InverseTransformPoint(ray.origin + ray.direction) - lo;
                if (ld.sqrMagnitude < 1e-12f || !c.LocalRaycast(lo, ld, out var lt)) continue;
                var p = tr.TransformPoint(lo + ld.normalized * lt); float dist = Vector3.Distance(ray.origin, p);
                if (dist <= maxDistance) hits.Add(new RaycastHit { point = p, distance = dist, collider = c });
            }
            return hits.ToArray();
        }
    }
}
