/*
 * Ghost variants that choose which character controller fields NetCode replicates: the body's
 * relative velocity and grounded flag, and no interpolation fields.
 */
using Unity.Mathematics;
using Unity.NetCode;

namespace Unity.CharacterController
{
    [GhostComponentVariation(typeof(KinematicCharacterBody))]
    [GhostComponent]
    public struct KinematicCharacterBodyGhostVariant
    {
        [GhostField] public float3 RelativeVelocity;
        [GhostField] public bool IsGrounded;
    }

    [GhostComponentVariation(typeof(CharacterInterpolation))]
    [GhostComponent]
    public struct CharacterInterpolationGhostVariant
    {
    }
}
