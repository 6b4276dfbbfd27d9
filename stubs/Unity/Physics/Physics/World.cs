// Stand-in for Unity.Physics world and body data: collision world with real ray casts over its bodies, physics world singleton, body components, trigger events.
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct RaycastInput { public float3 Start, End; public CollisionFilter Filter; }
    public struct RaycastHit
    {
        public float Fraction; public float3 Position, SurfaceNormal; public int RigidBodyIndex; public Material Material; public Entity Entity;
    }

    public struct RigidBody { public BlobAssetReference<Collider> Collider; public RigidTransform WorldFromBody; public float Scale; public Entity Entity; }

    public struct CollisionWorld : IDisposable
    {
        internal NativeArray<RigidBody> m_Bodies; internal int m_NumDynamic;
        public NativeArray<RigidBody> Bodies => m_Bodies;
        public int NumBodies => m_Bodies.IsCreated ? m_Bodies.Length : 0;
        public int NumDynamicBodies => m_NumDynamic;
        /// <summary>
        /// Each body is tested in turn with no broadphase, unlike the library, so a cast costs time
        /// in proportion to the body count.
        /// </summary>
        public bool CastRay(RaycastInput input, out RaycastHit closestHit)
        {
            closestHit = default; closestHit.Fraction = float.MaxValue; bool any = false;
            for (int i = 0; i < NumBodies; i++)
                if (CastBody(i, input, out var h) && h.Fraction < closestHit.Fraction) { closestHit = h; any = true; }
            if (!any) closestHit = default;
            return any;
        }
        public bool CastRay(RaycastInput input, ref NativeList<RaycastHit> allHits)
        {
            bool any = false;
            for (int i = 0; i < NumBodies; i++) if (CastBody(i, input, out var h)) { allHits.Add(h); any = true; }
            return any;
        }
        bool CastBody(int i, in RaycastInput input, out RaycastHit hit)
        {
            hit = default; var b = m_Bodies[i];
            if (!b.Collider.IsCreated) return false;
            ref var c = ref b.Collider.Value;
            if (!CollisionFilter.IsCollisionEnabled(input.Filter, c.m_Filter)) return false;
            float s = b.Scale == 0 ? 1 : b.Scale; var inv = math.inverse(b.WorldFromBody);
            float3 o = math.transform(inv, input.Start) / s, d = math.rotate(inv.rot, input.End - input.Start) / s;
            if (!c.Raycast(o, d, 1f, out var t, out var n)) return false;
            hit = new RaycastHit { Fraction = t, Position = math.lerp(input.Start, input.End, t), SurfaceNormal = math.rotate(b.WorldFromBody.rot, n), RigidBodyIndex = i, Material = c.m_Material, Entity = b.Entity };
            return true;
        }
        internal CollisionWorld Clone() => new CollisionWorld { m_Bodies = m_Bodies.IsCreated ? new NativeArray<RigidBody>(m_Bodies, Allocator.Persistent) : default, m_NumDynamic = m_NumDynamic };
        public void Dispose() { if (m_Bodies.IsCreated) m_Bodies.Dispose(); m_Bodies = default; m_NumDynamic = 0; }
    }

    public struct PhysicsWorld
    {
        public CollisionWorld CollisionWorld;
        public int NumDynamicBodies => CollisionWorld.NumDynamicBodies;
        public bool CastRay(RaycastInput input, ref NativeList<RaycastHit> allHits) => CollisionWorld.CastRay(input, ref allHits);
    }

    public struct PhysicsWorldSingleton : IComponentData
    {
        public PhysicsWorld PhysicsWorld; public PhysicsWorldIndex PhysicsWorldIndex;
        public CollisionWorld CollisionWorld => PhysicsWorld.CollisionWorld;
        public bool CastRay(RaycastInput input, out RaycastHit closestHit) => CollisionWorld.CastRay(input, out closestHit);
        public bool CastRay(RaycastInput input, ref NativeList<RaycastHit> allHits) => CollisionWorld.CastRay(input, ref allHits);
    }

    public struct PhysicsWorldIndex : ISharedComponentData, IEquatable<PhysicsWorldIndex>
    {
        public uint Value;
        public bool Equals(PhysicsWorldIndex o) => Value == o.Value;
        public override bool Equals(object o) => o is PhysicsWorldIndex p && Equals(p);
        public override int GetHashCode() => (int)Value;
    }

    public struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;
    }
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear, Angular;
        // Angular is in the body's local frame.
        public static PhysicsVelocity CalculateVelocityToTarget(in PhysicsMass bodyMass, in float3 bodyPosition, in quaternion bodyOrientation, in RigidTransform targetTransform, in float stepFrequency)
        {
            var dq = math.normalizesafe(math.mul(math.inverse(bodyOrientation), targetTransform.rot));
            if (dq.value.w < 0) dq = new quaternion(-dq.value);
            float3 axis = dq.value.xyz; float sin = math.length(axis), angle = 2f * math.atan2(sin, dq.value.w);
            return new PhysicsVelocity { Linear = (targetTransform.pos - bodyPosition) * stepFrequency, Angular = sin > 1e-6f ? axis / sin * angle * stepFrequency : float3.zero };
        }
    }
    public struct PhysicsMass : IComponentData
    {
        public float InverseMass; public float3 InverseInertia;
    }

    public struct TriggerEvent { public Entity EntityA, EntityB; }
    public interface ITriggerEventsJob { void Execute(TriggerEvent triggerEvent); }
    public struct SimulationSingleton : IComponentData { internal NativeList<TriggerEvent> m_Triggers; internal NativeList<RigidTransform> m_Poses; }
    public static class ITriggerEventsJobExtensions
    {
        /// <summary>
        /// Unlike the library, nothing is scheduled: Execute runs at once on the calling thread for
        /// each stored event, and inputDeps comes back unchanged.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulationSingleton, JobHandle inputDeps) where T : struct, ITriggerEventsJob
        {
            if (simulationSingleton.m_Triggers.IsCreated) foreach (var e in simulationSingleton.m_Triggers.ToArray()) jobData.Execute(e);
            return inputDeps;
        }
    }
}
