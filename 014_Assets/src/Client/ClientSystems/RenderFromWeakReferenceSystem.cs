/*
 * Waits until MeshRenderData exists, then disables itself on its first update.
 */
using Draviro;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

[UpdateInGroup(typeof(PresentationSystemGroup))]
partial struct RenderFromWeakReferenceSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<MeshRenderData>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // Once disabled, OnUpdate no longer runs.
        state.Enabled = false;
    }
}
