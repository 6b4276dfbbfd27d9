/*
 * Component holding a float3 named Vector, zero by default.
 */
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Core.Components
{
    public struct MovingPlatformController : IComponentData
    {
        public Unity.Mathematics.float3 Vector;
    }
}
