/*
 * Declares animation components whose GhostField values Netcode for Entities replicates with each
 * ghost: locomotion, in-air, jump and stand data, and an integer state value.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace Samples.HelloNetcode.Hybrid
{
    public struct LocomotionAnimationData : IComponentData
    {
        /// <summary>
        /// Quantization = 1000 sends each float as an integer of thousandths, so an aimPitch of
        /// 0.12345 arrives as 0.123.
        /// </summary>
        [GhostField(Quantization = 1000)] public float aimPitch;
        [GhostField(Quantization = 1000)] public float2 Direction;
        [GhostField(Quantization = 1000)] public float Phase;
    }

    /// <summary>
    /// AllPredicted keeps this component only on predicted ghost variants, which include the
    /// server's; interpolated client copies lack it.
    /// </summary>
    [GhostComponent(PrefabType = GhostPrefabType.AllPredicted)]
    public struct InAirAnimationData : IComponentData
    {
        [GhostField(Quantization = 1000)] public float Phase;
    }

    public struct JumpAnimationData : IComponentData
    {
        [GhostField(Quantization = 1000)] public float Phase;
    }

    public struct StandAnimationData : IComponentData
    {
        [GhostField] public bool aimPitch;
    }

    public struct StateAnimationData : IComponentData
    {
        [GhostField] public int Value;
    }
}
