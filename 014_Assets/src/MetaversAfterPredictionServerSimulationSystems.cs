/*
 * Collects the server-only systems that run after predicted simulation. These are platform control
 * and spawn holding, then game logic split into cursor-trigger and component-override systems,
 * waypoint and vector movement systems, and four rotation systems. The attributes put it in the
 * simulation group after the systems shared by client and server, limit it to server worlds, and
 * stop it from being auto-created. CreateSystems adds the first two systems directly. It hands the
 * rest to CreateGameServerLogic, which calls the three helper methods in a fixed sequence.
 */
using Unity.Entities;

/// <summary>
/// Важно! Все соновные системы должны быть здесь. 
/// Это критчно. Потому что, в таком порядке мы транслируем на клиент, т.е. это критично
/// </summary>
[DisableAutoCreation, UpdateInGroup(typeof(SimulationSystemGroup)), WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[UpdateAfter(typeof(MetaversAfterPredictionBothSimulationSystems))]
public class MetaversAfterPredictionServerSimulationSystems : Draviro.SuperSystem
{

    protected override void CreateSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.PlatformControllerServerSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.SpawnHoldServerSystem>();

        CreateGameServerLogic();

    }


    private void CreateGameServerLogic()
    {
        CreateCodeCraftServerSystems();
        CreateMovementLogicServerSystems();
        CreateRotationLogicServerSystems();
    }

    private void CreateCodeCraftServerSystems()
    {
        // This is the only managed system added here; every other one is added as an unmanaged
        // system.
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.CursorTriggerServerSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.ActionKeysComponentSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.OverrideComponentsSystem>();
    }

    private void CreateMovementLogicServerSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.WaypointsFollowSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.WaypointsSwitcherSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.MoveAlongVectorServerSystem>();
    }

    private void CreateRotationLogicServerSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.RotateAroundAxisServerSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.RotateAroundPointServerSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.RotateToPositionServerSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.Transform.RotateToEulerServerSystem>();
    }


}
