// Stand-in for Unity.Physics colliders: filter, material, box shapes in a blob struct, with real ray and overlap tests.
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics.Math;

namespace Unity.Physics
{
    public struct CollisionFilter
    {
        public uint BelongsTo, CollidesWith; public int GroupIndex;
        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = ~0u, CollidesWith = ~0u };
        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex > 0 && a.GroupIndex == b.GroupIndex) return true;
            if (a.GroupIndex < 0 && a.GroupIndex == b.GroupIndex) return false;
            return (a.BelongsTo & b.CollidesWith) != 0 && (a.CollidesWith & b.BelongsTo) != 0;
        }
    }

    /// <summary>
    /// This stub has no None member, which the library's policy has.
    /// </summary>
    public enum CollisionResponsePolicy : byte { Collide = 0, RaiseTriggerEvents = 1, CollideRaiseCollisionEvents = 3 }
    /// <summary>
    /// Only the collision response is kept here; the library's material also carries friction,
    /// restitution and their combine policies.
    /// </summary>
    public struct Material
    {
        public CollisionResponsePolicy CollisionResponse;
        public static readonly Material Default = default;
        internal bool IsSolid => CollisionResponse == CollisionResponsePolicy.Collide || CollisionResponse == CollisionResponsePolicy.CollideRaiseCollisionEvents;
    }
    /// <summary>
    /// Only Convex exists here; the library also has Composite and Terrain collider types.
    /// </summary>
    public enum CollisionType : byte { Convex = 1 }

    public struct BoxGeometry { public float3 Center; public quaternion Orientation; public float3 Size; }

    public struct ColliderKey { }
    public struct ColliderKeyPath { }
    public unsafe struct ChildCollider { public Collider* Collider; }
    public interface ILeafColliderCollector
    {
        void AddLeaf(ColliderKey key, ref ChildCollider leaf);
        void PushCompositeCollider(ColliderKeyPath compositeKey, MTransform parentFromComposite, out MTransform worldFromParent);
        void PopCompositeCollider(uint numCompositeKeyBits, MTransform worldFromParent);
    }

    // One convex shape: a box (Center, Orientation, Size).
    public struct Collider
    {
        internal CollisionFilter m_Filter; internal Material m_Material;
        internal float3 m_Center, m_Size; internal quaternion m_Orientation;
        public CollisionType CollisionType => CollisionType.Convex;
        public CollisionFilter GetCollisionFilter() => m_Filter;
        public void SetCollisionFilter(CollisionFilter filter) => m_Filter = filter;
        public CollisionResponsePolicy GetCollisionResponse() => m_Material.CollisionResponse;
        public unsafe void GetLeaves<T>(ref T collector) where T : struct, ILeafColliderCollector
        {
            var c = new ChildCollider { Collider = (Collider*)Unsafe.AsPointer(ref this) };
            collector.AddLeaf(default, ref c);
        }

        // Ray o + t*d (collider space), t in [0, maxT]; a ray starting inside the shape does not hit it.
        internal bool Raycast(float3 o, float3 d, float maxT, out float t, out float3 n)
        {
            t = float.MaxValue; n = default;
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
    }

    public struct BoxCollider
    {
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        /// <summary>
        /// Size and orientation are not validated here, whereas the library throws on invalid box
        /// geometry.
        /// </summary>
        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material)
            => BlobAssetReference<Collider>.Create(new Collider { m_Center = geometry.Center, m_Orientation = math.normalizesafe(geometry.Orientation), m_Size = geometry.Size, m_Filter = filter, m_Material = material });
    }

    // A box collider placed in the world: center C, rotation R, half extents H.
    internal struct WorldShape
    {
        public float3 C, H; public quaternion R;
        public static WorldShape Of(in Collider c, RigidTransform t, float scale)
            => new WorldShape { R = math.mul(t.rot, c.m_Orientation), C = math.transform(t, c.m_Center * scale), H = c.m_Size * 0.5f * scale };
        float3 Extent => math.abs(math.rotate(R, new float3(H.x, 0, 0))) + math.abs(math.rotate(R, new float3(0, H.y, 0))) + math.abs(math.rotate(R, new float3(0, 0, H.z)));
        // Separating-axis test of two oriented boxes, after a quick test of their world bounds.
        public static bool Overlap(in WorldShape x, in WorldShape y)
        {
            if (math.any(math.abs(x.C - y.C) > x.Extent + y.Extent)) return false;
            var ax = new[] { math.rotate(x.R, new float3(1, 0, 0)), math.rotate(x.R, new float3(0, 1, 0)), math.rotate(x.R, new float3(0, 0, 1)) };
            var ay = new[] { math.rotate(y.R, new float3(1, 0, 0)), math.rotate(y.R, new float3(0, 1, 0)), math.rotate(y.R, new float3(0, 0, 1)) };
            var d = y.C - x.C; float3 hx = x.H, hy = y.H;
            bool Separated(float3 l)
            {
                if (math.lengthsq(l) < 1e-10f) return false;
                float rx = 0, ry = 0; for (int i = 0; i < 3; i++) { rx += math.abs(math.dot(ax[i] * hx[i], l)); ry += math.abs(math.dot(ay[i] * hy[i], l)); }
                return math.abs(math.dot(d, l)) > rx + ry;
            }
            for (int i = 0; i < 3; i++) { if (Separated(ax[i]) || Separated(ay[i])) return false; for (int j = 0; j < 3; j++) if (Separated(math.cross(ax[i], ay[j]))) return false; }
            return true;
        }
    }
}

namespace Unity.Physics.Math
{
    public struct MTransform { }
}
