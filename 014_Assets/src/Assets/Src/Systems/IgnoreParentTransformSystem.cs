/*
 * Makes an entity follow its parent's world position and scale but not its rotation. Entities
 * tagged IgnoreParentRotation get their LocalToWorld rebuilt every frame from the parent's
 * LocalToWorld translation and scale plus their own LocalTransform.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace DORVILIN.Systems
{
    [BurstCompile]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [WorldSystemFilter(WorldSystemFilterFlags.LocalSimulation | WorldSystemFilterFlags.ClientSimulation)]
    public partial struct IgnoreParentTransformSystem : ISystem
    {
        public void OnCreate(ref SystemState state)
        {
            // The system does not update unless some entity has IgnoreParentRotation.
            state.RequireForUpdate<IgnoreParentRotation>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            foreach (var (localToWorld, localTransform, parent)
                     in SystemAPI.Query<RefRW<LocalToWorld>, RefRO<LocalTransform>, Parent>()
                         .WithAll<IgnoreParentRotation>())
            {
                LocalToWorld parentTransform = SystemAPI.GetComponent<LocalToWorld>(parent.Value);
                var t = parentTransform.Position;
                var s = TransformHelpers.Scale(parentTransform.Value);
                // The local position is added without being rotated or scaled by the parent.
                // Example: parent at (1,0,0) with scale 2 and child position (0,1,0) with scale 1
                // give translation (1,1,0), scale 2 and the child's own rotation.
                localToWorld.ValueRW = new LocalToWorld
                {
                    Value = float4x4.TRS(t + localTransform.ValueRO.Position, localTransform.ValueRO.Rotation,
                        s * localTransform.ValueRO.Scale)
                };
            }
        }
    }
}
