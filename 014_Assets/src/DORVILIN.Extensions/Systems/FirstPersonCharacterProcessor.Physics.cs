/*
 * This is the fixed-step physics part of the first-person character processor. For wraps one
 * entity's transform, body, character component and control in a processor value. PhysicsUpdate
 * probes the ground and sets the relative velocity from the control: walk or sprint speed on the
 * ground, an optional jump impulse, or gravity in the air. It then lets the character controller
 * move and decollide the body, and writes the grounding result back to the control. The controller
 * calls IsGroundedOnHit to judge whether a surface counts as ground, and ProjectVelocityOnHits to
 * slide velocity along whatever the body hit.
 */
using DORVILIN.Components;
using Unity.CharacterController;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    public partial struct FirstPersonCharacterProcessor
    {
        /// <summary>
        /// Speeds are in units per second, so sprinting doubles 5 to 10. MaxGroundSlopeCos 0.5 is
        /// cos 60°, so surfaces tilted up to 60° from GroundingUp count as ground.
        /// </summary>
        const float GroundMaxSpeed = 5f, SprintSpeedMultiplier = 2f, JumpSpeed = 5f, MaxGroundSlopeCos = 0.5f;
        /// <summary>
        /// Gravity is fixed along world down and is applied only while airborne; it does not follow
        /// GroundingUp.
        /// </summary>
        static readonly float3 Gravity = new float3(0f, -9.81f, 0f);

        // The processor over one character's components, as the character update systems run it.
        public static FirstPersonCharacterProcessor For(Entity entity, RefRW<LocalTransform> transform, RefRW<KinematicCharacterBody> body,
            RefRW<FirstPersonCharacterComponent> component, RefRW<FirstPersonCharacterControl> control) => new FirstPersonCharacterProcessor
        {
            CharacterDataAccess = new KinematicCharacterDataAccess { CharacterEntity = entity, LocalTransform = transform, CharacterBody = body },
            CharacterComponent = component,
            CharacterControl = control,
        };

        // Ground probe, velocity from the control's move vector (jump on ground, gravity in the air), move, then report grounding to the control.
        public void PhysicsUpdate(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext)
        {
            ref var body = ref CharacterDataAccess.CharacterBody.ValueRW;
            ref var position = ref CharacterDataAccess.LocalTransform.ValueRW.Position;
            ref var control = ref CharacterControl.ValueRW;

            // This runs before Update_Grounding, whose ground hits IsGroundedOnHit tests against
            // body.GroundingUp.
            UpdateGroundingUp(ref context, ref baseContext);
            CharacterDataAccess.Update_Grounding(in this, ref context, ref baseContext, ref body, ref position);
            if (body.IsGrounded)
            {
                // On the ground the previous velocity is replaced, not blended. A move vector of
                // (1,0,0) gives (10,0,0) with shift held and (5,0,0) without, and no input stops
                // the character at once.
                body.RelativeVelocity = control.MoveVector * (control.GroundShiftHold ? GroundMaxSpeed * SprintSpeedMultiplier : GroundMaxSpeed);
                // A jump adds JumpSpeed (5) along GroundingUp to the walk velocity, so with world
                // up a standing jump starts at (0,5,0).
                if (control.Jump)
                    body.RelativeVelocity += body.GroundingUp * JumpSpeed;
            }
            else
            {
                // In the air the horizontal velocity is kept and only gravity accumulates. With dt
                // 0.02, each step lowers y by 0.1962.
                body.RelativeVelocity += Gravity * baseContext.Time.DeltaTime;
            }
            CharacterDataAccess.Update_MovementAndDecollisions(in this, ref context, ref baseContext, ref body, ref position);
            // The control receives the grounding state after the move, not the one from the
            // earlier probe.
            control.OnGround = (byte)(body.IsGrounded ? 1 : 0);
        }

        public bool IsGroundedOnHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType)
        {
            // A hit counts as ground when its normal is within the slope limit. A flat floor gives
            // a dot of 1, a 60° slope gives 0.5 (still ground), and a wall gives 0.
            return math.dot(hit.Normal, CharacterDataAccess.CharacterBody.ValueRO.GroundingUp) >= MaxGroundSlopeCos;
        }

        public void ProjectVelocityOnHits(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref float3 velocity, ref bool characterIsGrounded,
            ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection)
        {
            // Removes the part of the velocity that points into each hit surface and keeps the
            // part moving away from it. For example, velocity (3,-2,0) on a floor with normal
            // (0,1,0) gives into = -2 and a result of (3,0,0).
            for (int i = 0; i < velocityProjectionHits.Length; i++)
            {
                var normal = velocityProjectionHits[i].Normal;
                var into = math.dot(velocity, normal);
                if (into < 0f)
                    velocity -= normal * into;
            }
        }
    }
}
