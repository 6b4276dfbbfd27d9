// Stand-in for Unity.CharacterController: character body data, processor interface, and a plain move-by-velocity with ground probing by a downward ray.
using Unity.Core;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;

namespace Unity.CharacterController
{
    public struct BasicHit
    {
        public Entity Entity; public int RigidBodyIndex; public float3 Position, Normal; public Material Material;
        public BasicHit(in RaycastHit hit) { Entity = hit.Entity; RigidBodyIndex = hit.RigidBodyIndex; Position = hit.Position; Normal = hit.SurfaceNormal; Material = hit.Material; }
    }
    public struct KinematicVelocityProjectionHit : IBufferElementData { public float3 Position, Normal; }

    public struct KinematicCharacterBody : IComponentData
    {
        public float3 RelativeVelocity, GroundingUp; public bool IsGrounded; public BasicHit GroundHit;
    }
    public struct CharacterInterpolation : IComponentData
    {
        public byte InterpolationSkipping;
        public void SkipNextInterpolation() => InterpolationSkipping = 3;
    }
    public struct TrackedTransform : IComponentData { public RigidTransform CurrentFixedRateTransform, PreviousFixedRateTransform; }

    public struct KinematicCharacterUpdateContext
    {
        public PhysicsWorld PhysicsWorld; public TimeData Time;
        public void OnSystemCreate(ref SystemState state) { }
        public void OnSystemUpdate(ref SystemState state, TimeData time, PhysicsWorldSingleton physicsWorldSingleton) { Time = time; PhysicsWorld = physicsWorldSingleton.PhysicsWorld; }
    }

    public interface IKinematicCharacterProcessor<C> where C : struct
    {
        void UpdateGroundingUp(ref C context, ref KinematicCharacterUpdateContext baseContext);
        bool CanCollideWithHit(ref C context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit);
        bool IsGroundedOnHit(ref C context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType);
        void OverrideDynamicHitMasses(ref C context, ref KinematicCharacterUpdateContext baseContext, ref PhysicsMass characterMass, ref PhysicsMass otherMass, BasicHit hit);
        void ProjectVelocityOnHits(ref C context, ref KinematicCharacterUpdateContext baseContext, ref float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection);
    }

    public struct KinematicCharacterDataAccess
    {
        public Entity CharacterEntity; public RefRW<LocalTransform> LocalTransform; public RefRW<KinematicCharacterBody> CharacterBody;
        const float Probe = 0.5f;

        // Ground probe: a ray down the grounding-up axis from half a unit above the feet to half a unit below.
        public void Update_Grounding<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, ref float3 characterPosition)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            var up = math.lengthsq(characterBody.GroundingUp) > 0 ? characterBody.GroundingUp : math.up();
            var hits = new NativeList<RaycastHit>(8, Allocator.Temp);
            // Grounding here is a single ray along the up axis with the default filter; Unity's
            // character package casts the character's own collider instead.
            baseContext.PhysicsWorld.CastRay(new RaycastInput { Start = characterPosition + up * Probe, End = characterPosition - up * Probe, Filter = CollisionFilter.Default }, ref hits);
            characterBody.IsGrounded = false; float best = float.MaxValue;
            foreach (var h in hits.ToArray())
            {
                var hit = new BasicHit(h);
                if (h.Entity == CharacterEntity || h.Fraction >= best || !processor.CanCollideWithHit(ref context, ref baseContext, in hit) || !processor.IsGroundedOnHit(ref context, ref baseContext, in hit, 0)) continue;
                best = h.Fraction; characterBody.IsGrounded = true; characterBody.GroundHit = hit;
            }
            hits.Dispose();
            if (characterBody.IsGrounded && math.dot(characterBody.RelativeVelocity, up) <= 0) characterPosition = characterBody.GroundHit.Position;
        }

        // Moves by the relative velocity; on ground, the velocity loses its part into the ground.
        public void Update_MovementAndDecollisions<T, C>(in T processor, ref C context, ref KinematicCharacterUpdateContext baseContext, ref KinematicCharacterBody characterBody, ref float3 characterPosition)
            where T : struct, IKinematicCharacterProcessor<C> where C : struct
        {
            var up = math.lengthsq(characterBody.GroundingUp) > 0 ? characterBody.GroundingUp : math.up();
            if (characterBody.IsGrounded && math.dot(characterBody.RelativeVelocity, up) < 0) characterBody.RelativeVelocity -= up * math.dot(characterBody.RelativeVelocity, up);
            // Position moves by velocity times delta time with no collider sweep, so nothing stops
            // the character at walls. Unity's package casts the collider along the move and
            // projects velocity on hits through the processor.
            characterPosition += characterBody.RelativeVelocity * baseContext.Time.DeltaTime;
        }
    }

    public static class KinematicCharacterUtilities
    {
        public static void Default_UpdateGroundingUp(ref KinematicCharacterBody characterBody, quaternion characterRotation) => characterBody.GroundingUp = math.mul(characterRotation, math.up());
    }
    public static class PhysicsUtilities
    {
        public static bool IsCollidable(in Material material) => material.IsSolid;
    }
    public static class MathUtilities
    {
        public static float3 ClampToMaxLength(float3 vector, float maxLength) { float l = math.length(vector); return l > maxLength && l > 0 ? vector * (maxLength / l) : vector; }
    }
}
