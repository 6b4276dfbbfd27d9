/*
 * For each local player, places the duplicate carried by the controlled character at the
 * character's attach point, using the same offset-and-rotation rule as CarryObjectSystem.
 * LocalPlayerInputs and HitData only narrow the query, and their values are never read. Automatic
 * creation is disabled.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using DORVILIN.Components;

[DisableAutoCreation]
[BurstCompile]
public partial struct CarryRenderDuplicate : ISystem
{
    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        foreach (var (playerRef, inputsRef, hitDataRef) in
                 SystemAPI.Query<RefRO<FirstPersonPlayer>, RefRO<LocalPlayerInputs>, RefRO<HitData>>())
        {
            // The GrabberComponent sits on the controlled character rather than on the player
            // entity, so every lookup goes through ControlledCharacter.
            Entity playerEntity = playerRef.ValueRO.ControlledCharacter;

            if (!SystemAPI.HasComponent<GrabberComponent>(playerEntity))
                continue;

            RefRO<GrabberComponent> grabberRef = SystemAPI.GetComponentRO<GrabberComponent>(playerEntity);

            if (!grabberRef.ValueRO.isGrabbing)
                continue;

            if (!SystemAPI.HasComponent<LocalTransform>(grabberRef.ValueRO.grabbedDuplicate))
                continue;

            RefRW<LocalTransform> duplicateTransformRef =
                SystemAPI.GetComponentRW<LocalTransform>(grabberRef.ValueRO.grabbedDuplicate);

            // Only the held entity is checked first, so attachPoint must already have a
            // LocalTransform.
            RefRO<LocalTransform> attachTransformRef =
                SystemAPI.GetComponentRO<LocalTransform>(grabberRef.ValueRO.attachPoint);

            duplicateTransformRef.ValueRW.Position =
                attachTransformRef.ValueRO.Position +
                math.mul(attachTransformRef.ValueRO.Rotation, grabberRef.ValueRO.attachLocalOffset);

            duplicateTransformRef.ValueRW.Rotation =
                attachTransformRef.ValueRO.Rotation;
        }
    }
}
