/*
 * Each update, writes a ray into every first-person player's RayData, starting at the world
 * position of its controlled character's view entity.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Physics.Systems
{
    [BurstCompile]
    [DisableAutoCreation]
    public partial struct RaycastCalculateSystem : ISystem
    {
        const float RAY_DISTANCE = 100;

        public void OnUpdate(ref SystemState state)
        {
            foreach (var (player, rayData) in
                     SystemAPI.Query<RefRO<FirstPersonPlayer>, RefRW<RayData>>())
            {
                var view = SystemAPI.GetComponentRO<FirstPersonCharacterComponent>(player.ValueRO.ControlledCharacter).ValueRO;
                var viewLocal = SystemAPI.GetComponentRO<LocalToWorld>(view.ViewEntity).ValueRO;

                rayData.ValueRW.RayOrigin = viewLocal.Position;
                // The end point is the view's rotated forward axis scaled by RAY_DISTANCE; an
                // unrotated view at (0,1,0) gives (0,1,100).
                rayData.ValueRW.RayPoint = viewLocal.Position + math.mul(viewLocal.Rotation, math.forward()) * RAY_DISTANCE;
            }
        }
    }
}
