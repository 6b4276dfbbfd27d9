/*
 * Defines a predicted-simulation system for third-person players that updates only once network
 * time exists and a player with inputs is present. Its update body is empty.
 */
using Unity.Burst;
using Unity.CharacterController;
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;
using DORVILIN.Components;

[BurstCompile]
[UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
public partial struct ThirdPersonPlayerVariableStepControlSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<NetworkTime>();
        state.RequireForUpdate(SystemAPI.QueryBuilder().WithAll<ThirdPersonPlayer, ThirdPersonPlayerInputs>().Build());
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
    }
}
