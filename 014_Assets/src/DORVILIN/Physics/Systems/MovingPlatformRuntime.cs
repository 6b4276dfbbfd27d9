/*
 * Decides which graph opcodes fit an object with or without a physics body and prepares physics
 * bodies for graph-driven moving platforms. Allows is the rule that GraphPrefabDiagnostics also
 * uses to explain failures. Prepare checks that an entity with a MovingPlatformTag or
 * PhysicsVelocity is baked as a predicted, unparented physics body and reports a problem as text.
 * For platforms it also requires a kinematic body and a solid collider, and it adds a
 * TrackedTransform. SolidCollector walks collider leaves looking for one with a solid response.
 */
using DORVILIN.Core.Components;
using DORVILIN.Core.Components.Network;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Math;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    public static class MovingPlatformRuntime
    {
        public static bool Allows(uint typeId, GraphOpcode opcode, bool physics)
        {
            // Removing a component or clearing a buffer passes whatever the body type.
            if (opcode == GraphOpcode.RemoveComponent || opcode == GraphOpcode.ClearBuffer)
            {
                return true;
            }
            // With a physics body only transform-motion types are refused; without one only
            // physics-motion types are refused; every other type passes.
            return physics ? !ComponentCodecs.IsTransformMotion(typeId)
                           : !ComponentCodecs.IsPhysicsMotion(typeId);
        }

        public static bool Prepare(EntityManager manager, Entity entity, out string error)
        {
            error = null;
            var platform = manager.HasComponent<MovingPlatformTag>(entity);
            // Entities with neither a platform tag nor PhysicsVelocity need no setup and pass with
            // no error.
            if (!platform && !manager.HasComponent<PhysicsVelocity>(entity))
            {
                return true;
            }

            // The chain stops at the first failing check, and a missing NetworkObjectIdentity
            // counts the same as a non-predicted ghost.
            if (!manager.HasComponent<NetworkObjectIdentity>(entity) ||
                manager.GetComponentData<NetworkObjectIdentity>(entity).GhostType != GhostType.Predicted)
            {
                error = "Physics objects require Predicted ghost mode.";
            }
            else if (!manager.HasComponent<PhysicsCollider>(entity))
            {
                error = "Physics object is missing PhysicsCollider. Check PhysicsShapeAuthoring baking.";
            }
            else if (!manager.HasComponent<PhysicsMass>(entity) || !manager.HasComponent<PhysicsVelocity>(entity))
            {
                error = $"Physics body was not fully baked: PhysicsMass={manager.HasComponent<PhysicsMass>(entity)}, PhysicsVelocity={manager.HasComponent<PhysicsVelocity>(entity)}. Check for a GameObject Collider/Rigidbody on the root and static authoring flags.";
            }
            else if (!manager.HasComponent<LocalTransform>(entity))
            {
                error = "Physics object is missing LocalTransform. Use Dynamic transform usage.";
            }
            else if (manager.HasComponent<Parent>(entity))
            {
                error = "Physics object has an ECS Parent. Use WorldSpace transform usage.";
            }
            else if (platform)
            {
                var mass = manager.GetComponentData<PhysicsMass>(entity);
                // Kinematic means zero inverse mass and zero inverse inertia on every axis.
                if (mass.InverseMass != 0.0f || math.any(mass.InverseInertia != 0.0f))
                {
                    error = "MovingPlatform physics body must be kinematic.";
                }
                // This check runs after the kinematic one and overwrites its message when both
                // fail.
                if (manager.HasComponent<MovingPlatform>(entity))
                {
                    error = "Remove legacy MovingPlatformAuth: graph platforms use predicted motion components.";
                }
            }

            if (error != null)
            {
                return false;
            }

            // Reached only when every check passed, but the collider blob itself may still be
            // unallocated.
            var collider = manager.GetComponentData<PhysicsCollider>(entity);
            if (!collider.Value.IsCreated)
            {
                error = "Physics collider is not created.";
                return false;
            }

            if (!platform)
            {
                return true;
            }

            var collector = new SolidCollector();
            // A convex collider's own response is read directly; any other collision type is
            // walked leaf by leaf, and one solid leaf is enough.
            if (collider.Value.Value.CollisionType == CollisionType.Convex)
            {
                collector.Found = IsSolid(collider.Value.Value.GetCollisionResponse());
            }
            else
            {
                collider.Value.Value.GetLeaves(ref collector);
            }
            if (!collector.Found)
            {
                error = "MovingPlatform requires at least one solid collider leaf.";
                return false;
            }

            // Added only once, with current and previous poses both set to the present pose, so
            // the two start equal.
            if (!manager.HasComponent<Unity.CharacterController.TrackedTransform>(entity))
            {
                var transform = manager.GetComponentData<LocalTransform>(entity);
                var pose = new RigidTransform(transform.Rotation, transform.Position);
                manager.AddComponentData(entity, new Unity.CharacterController.TrackedTransform
                {
                    CurrentFixedRateTransform = pose,
                    PreviousFixedRateTransform = pose
                });
            }

            return true;
        }

        static bool IsSolid(CollisionResponsePolicy response)
        {
            // Solid means the collider collides, with or without raising collision events;
            // trigger-only and no-response policies do not count.
            return response == CollisionResponsePolicy.CollideRaiseCollisionEvents
                || response == CollisionResponsePolicy.Collide;
        }

        struct SolidCollector : ILeafColliderCollector
        {
            public bool Found;

            public unsafe void AddLeaf(ColliderKey key, ref ChildCollider leaf)
            {
                var response = leaf.Collider->GetCollisionResponse();
                // OR-accumulates, so Found stays true once any leaf is solid.
                Found |= IsSolid(response);
            }

            /// <summary>
            /// Composite transforms are not tracked because only each leaf's response is needed.
            /// </summary>
            public void PushCompositeCollider(ColliderKeyPath key, MTransform transform, out MTransform parent)
            {
                parent = default;
            }

            public void PopCompositeCollider(uint bits, MTransform parent)
            {
            }
        }
    }
}
