/*
 * Once the connection is in game, each update moves Unity's main camera to the world pose of
 * entities tagged MainEntityCamera.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.NetCode;

[DisableAutoCreation]
public partial struct MainCameraSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<MainEntityCamera>();
        // Without NetworkStreamInGame the system does not update, so the camera is left alone
        // until gameplay starts.
        state.RequireForUpdate<NetworkStreamInGame>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // Camera.main
        foreach (var (t, entity) in SystemAPI.Query<RefRO<LocalToWorld>>()
                     .WithAll<MainEntityCamera>()
                     .WithEntityAccess())
        {
            // With several tagged entities, each one overwrites the pose, so the last in query
            // order wins.
            Camera.main.transform.SetPositionAndRotation(t.ValueRO.Position, t.ValueRO.Rotation);
        }
    }
}
