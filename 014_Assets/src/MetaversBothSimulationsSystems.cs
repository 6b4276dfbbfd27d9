/*
 * Registers the scene-loaded initialization system, then the raycast calculation system. Both sit
 * in a super system that runs first in the simulation group on server and client worlds, before
 * predicted simulation.
 */
using Unity.Entities;

[UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation), DisableAutoCreation]
[UpdateBefore(typeof(Unity.NetCode.PredictedSimulationSystemGroup))]
public class MetaversBothSimulationsSystems : Draviro.SuperSystem
{
    protected override void CreateSystems()
    {
        CreateCoreSystems();
    }

    private void CreateCoreSystems()
    {
        CreateInitializationSystems();

        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.RaycastCalculateSystem>();
    }

    private void CreateInitializationSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.SceneLoadedSystem>();
    }
}
