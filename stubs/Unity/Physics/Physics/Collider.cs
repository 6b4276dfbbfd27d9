// Stand-in for Unity.Physics colliders: filter, material, box/sphere/capsule shapes in one flat blob struct, with real ray and overlap tests.
using System;
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics.Math;

namespace Unity.Physics
{
    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo, CollidesWith; public int GroupIndex;
        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = ~0u, CollidesWith = ~0u };
        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex > 0 && a.GroupIndex == b.GroupIndex) return true;
            if (a.GroupIndex < 0 && a.GroupIndex == b.GroupIndex) return false;
            return (a.BelongsTo & b.CollidesWith) != 0 && (a.CollidesWith & b.BelongsTo) != 0;
        }
        public bool Equals(CollisionFilter o) => BelongsTo == o.BelongsTo && CollidesWith == o.CollidesWith && GroupIndex == o.GroupIndex;
        public override bool Equals(object o) => o is CollisionFilter f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(BelongsTo, CollidesWith, GroupIndex);
    }

    public enum CollisionResponsePolicy : byte { Collide = 0, RaiseTriggerEvents = 1, None = 2, CollideRaiseCollisionEvents = 3 }
    public struct Material
    {
        public CollisionResponsePolicy CollisionResponse; public float Friction, Restitution;
        public static readonly Material Default = new Material { Friction = 0.5f };
    }
    public enum ColliderType : byte { Convex, Sphere, Capsule, Triangle, Quad, Box, Cylinder, Mesh, Compound, Terrain }
    public enum CollisionType : byte { Convex = 1, Composite = 2, Terrain = 3 }

    public struct BoxGeometry { public float3 Center; public quaternion Orientation; public float3 Size; public float BevelRadius; }
    public struct SphereGeometry { public float3 Center; public float Radius; }
    public struct CapsuleGeometry { public float3 Vertex0, Vertex1; public float Radius; }

    public struct ColliderKey : IEquatable<ColliderKey>
    {
        public uint Value;
        public static readonly ColliderKey Empty = new ColliderKey { Value = ~0u };
        public bool Equals(ColliderKey o) => Value == o.Value;
        public override bool Equals(object o) => o is ColliderKey k && Equals(k);
        public override int GetHashCode() => (int)Value;
    }
    public struct ColliderKeyPath { public ColliderKey Key; public uint NumSubKeyBits; }
    public unsafe struct ChildCollider { public Collider* Collider; public RigidTransform TransformFromChild; public Entity Entity; }
    public interface ILeafColliderCollector
    {
        void AddLeaf(ColliderKey key, ref ChildCollider leaf);
        void PushCompositeCollider(ColliderKeyPath compositeKey, MTransform parentFromComposite, out MTransform worldFromParent);
        void PopCompositeCollider(uint numCompositeKeyBits, MTransform worldFromParent);
    }

    // One convex shape: a box (Center, Orientation, Size) or a sphere-swept segment (Vertex0, Vertex1, Radius; a sphere when both are equal).
    public struct Collider
    {
        internal ColliderType m_Type; internal CollisionFilter m_Filter; internal Material m_Material;
        internal float3 m_Center, m_Size, m_V0, m_V1; internal quaternion m_Orientation; internal float m_Radius;
        public ColliderType Type => m_Type;
        public CollisionType CollisionType => CollisionType.Convex;
        public CollisionFilter GetCollisionFilter() => m_Filter;
        public void SetCollisionFilter(CollisionFilter filter) => m_Filter = filter;
        public CollisionResponsePolicy GetCollisionResponse() => m_Material.CollisionResponse;
        public unsafe void GetLeaves<T>(ref T collector) where T : struct, ILeafColliderCollector
        {
            var c = new ChildCollider { Collider = (Collider*)Unsafe.AsPointer(ref this), TransformFromChild = RigidTransform.identity };
            collector.AddLeaf(ColliderKey.Empty, ref c);
        }
        internal bool IsBox => m_Type == ColliderType.Box;

        // Ray o + t*d (collider space), t in [0, maxT]; a ray starting inside the shape does not hit it.
        internal bool Raycast(float3 o, float3 d, float maxT, out float t, out float3 n)
        {
            t = float.MaxValue; n = default;
            if (IsBox)
            {
                var inv = math.inverse(m_Orientation); float3 lo = math.rotate(inv, o - m_Center), ld = math.rotate(inv, d), h = m_Size * 0.5f;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (math.abs(ld[i]) < 1e-12f) { if (lo[i] < -h[i] || lo[i] > h[i]) return false; continue; }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i], s = -1;
                    if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                    if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                    tmax = math.min(tmax, t2); if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0 || tmin > maxT) return false;
                var ln = float3.zero; ln[axis] = sign; t = tmin; n = math.rotate(m_Orientation, ln); return true;
            }
            if (Geometry.SegmentDistance(o, m_V0, m_V1) <= m_Radius) return false;
            bool hit = false; float bt = float.MaxValue; float3 bn = default;
            void Try(float tt, float3 nn) { if (tt >= 0 && tt <= maxT && tt < bt) { bt = tt; bn = nn; hit = true; } }
            if (Geometry.RaySphere(o, d, m_V0, m_Radius, out var ts)) Try(ts, math.normalize(o + d * ts - m_V0));
            if (Geometry.RaySphere(o, d, m_V1, m_Radius, out ts)) Try(ts, math.normalize(o + d * ts - m_V1));
            var ax = m_V1 - m_V0; float len = math.length(ax);
            if (len > 1e-6f)
            {
                ax /= len; float3 m = o - m_V0, dp = d - math.dot(d, ax) * ax, mp = m - math.dot(m, ax) * ax;
                float a = math.dot(dp, dp), b = math.dot(mp, dp), c = math.dot(mp, mp) - m_Radius * m_Radius, disc = b * b - a * c;
                if (a > 1e-12f && disc >= 0)
                {
                    float tc = (-b - math.sqrt(disc)) / a, along = math.dot(m + d * tc, ax);
                    if (along >= 0 && along <= len) Try(tc, math.normalize(mp + dp * tc));
                }
            }
            t = bt; n = bn; return hit;
        }
    }

    public struct BoxCollider
    {
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material)
            => BlobAssetReference<Collider>.Create(new Collider { m_Type = ColliderType.Box, m_Center = geometry.Center, m_Orientation = math.normalizesafe(geometry.Orientation), m_Size = geometry.Size, m_Filter = filter, m_Material = material });
    }
    public struct SphereCollider
    {
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material)
            => BlobAssetReference<Collider>.Create(new Collider { m_Type = ColliderType.Sphere, m_V0 = geometry.Center, m_V1 = geometry.Center, m_Center = geometry.Center, m_Radius = geometry.Radius, m_Orientation = quaternion.identity, m_Filter = filter, m_Material = material });
    }
    public struct CapsuleCollider
    {
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter, Material material)
            => BlobAssetReference<Collider>.Create(new Collider { m_Type = ColliderType.Capsule, m_V0 = geometry.Vertex0, m_V1 = geometry.Vertex1, m_Center = (geometry.Vertex0 + geometry.Vertex1) * 0.5f, m_Radius = geometry.Radius, m_Orientation = quaternion.identity, m_Filter = filter, m_Material = material });
    }

    // A collider placed in the world: a box (C, R, H half extents) or a swept sphere (A, B, Radius).
    internal struct WorldShape
    {
        public bool Box; public float3 C, H, A, B; public quaternion R; public float Radius;
        public static WorldShape Of(in Collider c, RigidTransform t, float scale)
        {
            var s = new WorldShape { Box = c.IsBox, R = math.mul(t.rot, c.m_Orientation), Radius = c.m_Radius * scale };
            s.C = math.transform(t, c.m_Center * scale); s.H = c.m_Size * 0.5f * scale;
            s.A = math.transform(t, c.m_V0 * scale); s.B = math.transform(t, c.m_V1 * scale);
            return s;
        }
        public float3 Extent => Box ? math.abs(math.rotate(R, new float3(H.x, 0, 0))) + math.abs(math.rotate(R, new float3(0, H.y, 0))) + math.abs(math.rotate(R, new float3(0, 0, H.z))) : math.abs(B - A) * 0.5f + Radius;
        public float3 Mid => Box ? C : (A + B) * 0.5f;
        public static bool Overlap(in WorldShape x, in WorldShape y)
        {
            if (math.any(math.abs(x.Mid - y.Mid) > x.Extent + y.Extent)) return false;
            if (x.Box && y.Box) return Geometry.ObbOverlap(x, y);
            if (!x.Box && !y.Box) return Geometry.SegmentSegment(x.A, x.B, y.A, y.B) <= x.Radius + y.Radius;
            var (b, s) = x.Box ? (x, y) : (y, x);
            float best = float.MaxValue;
            for (int i = 0; i <= 8; i++) best = math.min(best, Geometry.PointObb(math.lerp(s.A, s.B, i / 8f), b));
            return best <= s.Radius;
        }
    }

    internal static class Geometry
    {
        public static bool RaySphere(float3 o, float3 d, float3 c, float r, out float t)
        {
            float3 m = o - c; float a = math.dot(d, d), b = math.dot(m, d), cc = math.dot(m, m) - r * r, disc = b * b - a * cc;
            t = 0; if (a < 1e-12f || disc < 0) return false;
            t = (-b - math.sqrt(disc)) / a; return true;
        }
        public static float3 ClosestOnSegment(float3 p, float3 a, float3 b) { var ab = b - a; float l = math.dot(ab, ab); return l < 1e-12f ? a : a + ab * math.saturate(math.dot(p - a, ab) / l); }
        public static float SegmentDistance(float3 p, float3 a, float3 b) => math.length(p - ClosestOnSegment(p, a, b));
        public static float SegmentSegment(float3 a0, float3 a1, float3 b0, float3 b1)
        {
            float best = float.MaxValue;
            for (int i = 0; i <= 8; i++) { best = math.min(best, SegmentDistance(math.lerp(a0, a1, i / 8f), b0, b1)); best = math.min(best, SegmentDistance(math.lerp(b0, b1, i / 8f), a0, a1)); }
            return best;
        }
        public static float PointObb(float3 p, in WorldShape b) { var l = math.rotate(math.inverse(b.R), p - b.C); return math.length(l - math.clamp(l, -b.H, b.H)); }
        public static bool ObbOverlap(WorldShape x, WorldShape y)
        {
            var ax = new[] { math.rotate(x.R, new float3(1, 0, 0)), math.rotate(x.R, new float3(0, 1, 0)), math.rotate(x.R, new float3(0, 0, 1)) };
            var ay = new[] { math.rotate(y.R, new float3(1, 0, 0)), math.rotate(y.R, new float3(0, 1, 0)), math.rotate(y.R, new float3(0, 0, 1)) };
            var d = y.C - x.C;
            bool Separated(float3 l)
            {
                if (math.lengthsq(l) < 1e-10f) return false;
                float rx = 0, ry = 0; for (int i = 0; i < 3; i++) { rx += math.abs(math.dot(ax[i] * x.H[i], l)); ry += math.abs(math.dot(ay[i] * y.H[i], l)); }
                return math.abs(math.dot(d, l)) > rx + ry;
            }
            for (int i = 0; i < 3; i++) { if (Separated(ax[i]) || Separated(ay[i])) return false; for (int j = 0; j < 3; j++) if (Separated(math.cross(ax[i], ay[j]))) return false; }
            return true;
        }
    }
}

namespace Unity.Physics.Math
{
    public struct MTransform { public float3x3 Rotation; public float3 Translation; }
}
