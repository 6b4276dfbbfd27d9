/*
 * A Burst-compiled system that runs only while GrabbableTag entities exist. Each update iterates
 * grabbable transforms and the player hit markers, then plays back and disposes a temporary
 * command buffer.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

[BurstCompile]
[DisableAutoCreation]
public partial struct GrabSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<GrabbableTag>();
    }

    [BurstCompile(CompileSynchronously = true, FloatPrecision = FloatPrecision.Low)]
    public void OnUpdate(ref SystemState state)
    {
        var ecb = new EntityCommandBuffer(Allocator.TempJob);

        foreach (var (grabbableTag, transform, entity) in SystemAPI.Query<RefRW<GrabbableTag>, RefRW<LocalTransform>>().WithEntityAccess())
        {
        }

        foreach (var (localPlayer, hitMarker) in SystemAPI.Query<RefRO<FirstPersonPlayer>, RefRW<ServerHitMarker>>())
        {
        }

        // Playback applies the recorded changes to the world, after which the TempJob buffer must
        // be disposed within the same update.
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
}
