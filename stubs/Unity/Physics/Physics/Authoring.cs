// Stand-in for Unity Physics custom authoring (PhysicsShapeAuthoring, PhysicsBodyAuthoring) and their bakers; the shape is a box fitted to the object's render meshes.
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Physics.Authoring
{
    [Serializable]
    public struct PhysicsCategoryTags
    {
        public uint Value;
        public static readonly PhysicsCategoryTags Everything = new PhysicsCategoryTags { Value = ~0u };
    }
    public enum BodyMotionType { Dynamic, Kinematic, Static }

    public sealed class PhysicsShapeAuthoring : MonoBehaviour
    {
        public PhysicsCategoryTags BelongsTo { get; set; } = PhysicsCategoryTags.Everything;
        public PhysicsCategoryTags CollidesWith { get; set; } = PhysicsCategoryTags.Everything;
        public bool OverrideBelongsTo { get; set; }
        public bool OverrideCollidesWith { get; set; }
        public bool OverrideCollisionResponse { get; set; }
        public CollisionResponsePolicy CollisionResponse { get; set; } = CollisionResponsePolicy.Collide;

        internal BoxGeometry FittedBox()
        {
            Bounds b = default; bool any = false;
            foreach (var mf in GetComponentsInChildren<MeshFilter>())
            {
                if (mf.sharedMesh == null) continue;
                var mb = mf.sharedMesh.bounds; Vector3 mn = mb.min, mx = mb.max;
                for (int i = 0; i < 8; i++)
                {
                    var p = transform.InverseTransformPoint(mf.transform.TransformPoint(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z)));
                    if (!any) { b = new Bounds(p, Vector3.zero); any = true; } else b.Encapsulate(p);
                }
            }
            var size = any ? (float3)b.size : new float3(1, 1, 1);
            return new BoxGeometry { Center = any ? (float3)b.center : float3.zero, Orientation = quaternion.identity, Size = math.max(size, 0.001f) };
        }

        sealed class Baker : Baker<PhysicsShapeAuthoring>
        {
            public override void Bake(PhysicsShapeAuthoring a)
            {
                if (!a.enabled) return;
                var body = GetComponent<PhysicsBodyAuthoring>();
                var e = GetEntity(body != null && body.enabled && body.MotionType != BodyMotionType.Static ? TransformUsageFlags.Dynamic : TransformUsageFlags.Renderable);
                var filter = new CollisionFilter { BelongsTo = a.BelongsTo.Value, CollidesWith = a.CollidesWith.Value };
                AddComponent(e, new PhysicsCollider { Value = BoxCollider.Create(a.FittedBox(), filter, new Material { CollisionResponse = a.CollisionResponse }) });
                AddSharedComponent(e, new PhysicsWorldIndex());
            }
        }
    }

    public sealed class PhysicsBodyAuthoring : MonoBehaviour
    {
        public BodyMotionType MotionType { get; set; } = BodyMotionType.Dynamic;

        sealed class Baker : Baker<PhysicsBodyAuthoring>
        {
            public override void Bake(PhysicsBodyAuthoring a)
            {
                if (!a.enabled || a.MotionType == BodyMotionType.Static) return;
                var e = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent(e, new PhysicsVelocity());
                // Every dynamic body gets an inverse mass and inverse inertia of one here,
                // whatever its size, whereas the real baker derives mass properties from the
                // body's mass setting and its shape.
                AddComponent(e, a.MotionType == BodyMotionType.Dynamic ? new PhysicsMass { InverseMass = 1, InverseInertia = new float3(1, 1, 1) } : default);
                if (GetComponent<PhysicsShapeAuthoring>() == null) AddSharedComponent(e, new PhysicsWorldIndex());
            }
        }
    }
}
