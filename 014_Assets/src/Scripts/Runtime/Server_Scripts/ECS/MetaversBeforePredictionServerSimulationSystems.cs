/*
 * Groups the server-side RPC systems so they run inside SimulationSystemGroup before Unity
 * Netcode's PredictedSimulationSystemGroup, only in server simulation worlds.
 */
using DORVILIN.Core.Systems;
using Draviro;
using Unity.Entities;
using UnityEngine.Scripting;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(Unity.NetCode.PredictedSimulationSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[DisableAutoCreation]
public class MetaversBeforePredictionServerSimulationSystems : SuperSystem
{
    protected override void CreateSystems()
    {
        CreateCoreSystems();
    }

    private void CreateCoreSystems()
    {
        CreateRPCSystems();
    }

    private void CreateRPCSystems()
    {
        GetOrCreateAndAddManagedSystem<MonoSentRpcServerSystem>();
        GetOrCreateAndAddManagedSystem<ChatRpcServerSystem>();
    }

    [Preserve]
    public MetaversBeforePredictionServerSimulationSystems()
    {
    }
}
