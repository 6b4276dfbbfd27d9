/*
 * Adds client-only simulation systems for network initialization and RPC handling.
 * CreateCoreSystems first adds the entry game request system and three managed systems for
 * character, owner-player and non-owner-player initialization. It then adds
 * MonoSentRpcClientSystem and ChatRpcClientSystem.
 */
using Unity.Entities;

[UpdateInGroup(typeof(Unity.Entities.SimulationSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation), DisableAutoCreation]
public class MetaversClientSimulationSystems : Draviro.SuperSystem
{
    protected override void CreateSystems()
    {
        CreateCoreSystems();
    }

    private void CreateCoreSystems()
    {
        CreateInitializationNetworkSystems();

        CreateRPCSystems();
    }

    private void CreateRPCSystems()
    {
        GetOrCreateAndAddManagedSystem<DORVILIN.Core.Systems.MonoSentRpcClientSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Core.Systems.ChatRpcClientSystem>();
    }

    private void CreateInitializationNetworkSystems()
    {
        // This is the only unmanaged system in this group; the other five are added as managed
        // systems.
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Core.Systems.EntryGameRequestClientSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Core.Systems.CharacterInitializationTagClientSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Core.Systems.OwnerPlayerInitializationClientSystem>();
        GetOrCreateAndAddManagedSystem<DORVILIN.Core.Systems.NonOwnerPlayerInitializationClientSystem>();
    }
}
