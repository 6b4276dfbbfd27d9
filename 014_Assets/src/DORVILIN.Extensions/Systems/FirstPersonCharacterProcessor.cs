/*
 * Drives a first-person kinematic character through the character controller's processor
 * callbacks, working in place on the character's transform, body and first-person components
 * through the RefRW handles it holds. VariableUpdate turns the frame's look delta into stored yaw
 * and pitch angles and writes the resulting body and view rotations back. UpdateGroundingUp takes
 * the grounding up direction from the current rotation, and CanCollideWithHit chooses which
 * physics hits the character responds to. The explicit interface members forward to the struct's
 * public methods of the same names.
 */
using DORVILIN.Components;
using DORVILIN.Systems.Utility;
using Unity.CharacterController;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;

namespace DORVILIN.Systems
{
    public partial struct FirstPersonCharacterProcessor : IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>
    {
        /// <summary>
        /// Source of the LocalTransform and CharacterBody that VariableUpdate and UpdateGroundingUp
        /// read and write in place.
        /// </summary>
        public KinematicCharacterDataAccess CharacterDataAccess;
        public RefRW<FirstPersonCharacterComponent> CharacterComponent;
        public RefRW<FirstPersonCharacterControl> CharacterControl;

        public void VariableUpdate(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext)
        {
            // Taking ref locals on the ValueRW data lets the utility call below write angles and
            // rotations straight into the components, with no copy to store back afterwards.
            ref FirstPersonCharacterComponent characterComponent = ref CharacterComponent.ValueRW;
            ref quaternion characterRotation = ref CharacterDataAccess.LocalTransform.ValueRW.Rotation;
            ref FirstPersonCharacterControl characterControl = ref CharacterControl.ValueRW;

            float yRotationFromCharacterPreMovement;

            // Pitch and yaw degrees are passed by ref, so the accumulated angles persist in the
            // component from one update to the next; the min and max view angles go in alongside
            // the pitch, and the body rotation lands directly in LocalTransform.
            FirstPersonCharacterUtilities.ComputeFinalRotationsFromRotationDelta(ref characterComponent.ViewPitchDegrees, ref characterComponent.CharacterYDegrees, math.up(), characterControl.LookYawPitchDegreesDelta, 0f, characterComponent.MinViewAngle, characterComponent.MaxViewAngle, out yRotationFromCharacterPreMovement, out characterRotation, out characterComponent.ViewLocalRotation);
        }

        public void UpdateGroundingUp(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext)
        {
            // Reads the rotation only, so grounding up follows whatever VariableUpdate last wrote
            // to the transform.
            KinematicCharacterUtilities.Default_UpdateGroundingUp(ref CharacterDataAccess.CharacterBody.ValueRW, CharacterDataAccess.LocalTransform.ValueRO.Rotation);
        }

        public bool CanCollideWithHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit)
        {
            // Dynamic bodies occupy indices 0 to NumDynamicBodies - 1, so this lets through static
            // bodies, out-of-range indices and any entity with a component in GhostLookup, then
            // leaves the answer to the hit's material; e.g. with 5 dynamic bodies, index 3 on a
            // non-ghost entity returns false while index 7 or -1 goes to the material check.
            if ((hit.RigidBodyIndex < 0 || hit.RigidBodyIndex >= baseContext.PhysicsWorld.NumDynamicBodies) || context.GhostLookup.HasComponent(hit.Entity))
                return PhysicsUtilities.IsCollidable(in hit.Material);

            return false;
        }

        /// <summary>
        /// Leaves both masses as the caller computed them.
        /// </summary>
        public void OverrideDynamicHitMasses(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref PhysicsMass characterMass, ref PhysicsMass otherMass, BasicHit hit)
        {
        }

        bool IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.CanCollideWithHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit)
        {
            return CanCollideWithHit(ref context, ref baseContext, in hit);
        }

        bool IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.IsGroundedOnHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType)
        {
            return IsGroundedOnHit(ref context, ref baseContext, in hit, groundingEvaluationType);
        }

        void IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.ProjectVelocityOnHits(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection)
        {
            ProjectVelocityOnHits(ref context, ref baseContext, ref velocity, ref characterIsGrounded, ref characterGroundHit, in velocityProjectionHits, originalVelocityDirection);
        }
    }
}
