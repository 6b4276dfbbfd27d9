/*
 * Declares ECS component data for ray casts and hits: a ray's origin and RayPoint, plus hit
 * records that carry the struck entity, hit point and normal, and the network ticks involved.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

namespace DORVILIN.Components
{
    public struct RayData : IComponentData
    {
        public float3 RayOrigin;
        public float3 RayPoint;
    }

    public struct HitData : IComponentData
    {
        public Entity Victim;
        public float3 HitPoint;
        public float3 HitNormal;
        public NetworkTick Tick;
    }

    public struct ClientHitMarker : IComponentData
    {
        public Entity Victim;
        public float3 HitPoint;
        public NetworkTick ClientHitTick;
        public NetworkTick AppliedClientTick;
    }
}
