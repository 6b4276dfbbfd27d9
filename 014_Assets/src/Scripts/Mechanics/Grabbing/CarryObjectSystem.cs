/*
 * Each update, moves the entity held by every grabbing grabber onto that grabber and gives it the
 * grabber's rotation. The system runs only if it is created explicitly, because automatic creation
 * is disabled.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

[DisableAutoCreation]
[BurstCompile]
public partial struct CarryObjectSystem : ISystem
{
    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        foreach (var (grabber, localTransformRef) in
                 SystemAPI.Query<RefRO<GrabberComponent>, RefRO<LocalTransform>>())
        {
            if (!grabber.ValueRO.isGrabbing)
                continue;

            // Skips a grabber whose held entity has no LocalTransform, such as a destroyed
            // duplicate.
            if (!SystemAPI.HasComponent<LocalTransform>(grabber.ValueRO.grabbedDuplicate))
                continue;

            RefRW<LocalTransform> transformRef = SystemAPI.GetComponentRW<LocalTransform>(grabber.ValueRO.grabbedDuplicate);

            // The offset is turned by the grabber's rotation. For example, offset (0,0,1) under a
            // 90° turn about Y becomes (1,0,0), so a grabber at (2,0,0) puts the held entity at
            // (3,0,0).
            transformRef.ValueRW.Position =
                localTransformRef.ValueRO.Position +
                math.mul(localTransformRef.ValueRO.Rotation, grabber.ValueRO.attachLocalOffset);

            transformRef.ValueRW.Rotation = localTransformRef.ValueRO.Rotation;
        }
    }
}
