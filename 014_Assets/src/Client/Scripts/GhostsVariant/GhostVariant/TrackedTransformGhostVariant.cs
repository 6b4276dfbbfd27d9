/*
 * A ghost variant that replicates a tracked transform's current and previous fixed-rate poses.
 */
using Unity.Mathematics;
using Unity.NetCode;

namespace Unity.CharacterController
{
    [GhostComponentVariation(typeof(TrackedTransform))]
    [GhostComponent]
    public struct TrackedTransformGhostVariant
    {
        [GhostField] public RigidTransform CurrentFixedRateTransform;
        [GhostField] public RigidTransform PreviousFixedRateTransform;
    }
}
