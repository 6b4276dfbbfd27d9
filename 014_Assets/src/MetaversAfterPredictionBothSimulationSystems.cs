using Unity.Entities;

/// <summary>
/// Важно! Все соновные системы должны быть здесь. 
/// Это критчно. Потому что, в таком порядке мы транслируем на клиент, т.е. это критично
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation), DisableAutoCreation]
[UpdateAfter(typeof(Unity.NetCode.PredictedSimulationSystemGroup))]
public class MetaversAfterPredictionBothSimulationSystems : Draviro.SuperSystem
{
    /// <summary>
    /// This group is shared by the server and client worlds and runs after prediction. Server
    /// raycasts are validated before their click events, then split into hit and non-hit, then
    /// pickup attach and grab run, in that order.
    /// </summary>
    protected override void CreateSystems()
    {
        //loading in all bakerRaycasts, and create temporary entities (raycast entities without pieces)
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.ValidateRaycastFromServerSystem>();

        //click events of the graphs' raycast objects the server has just hit
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.RaycastClickEventSystem>();

        //separating raycasts without pieces on hit and non hit
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.RaycastLogicSwitcherSystem>();

        //Attach pickupable tambura
        GetOrCreateAndAddUnmanagedSystem<AttachPickUpSystem>();

        //GRAB SYSTEM
        GetOrCreateAndAddUnmanagedSystem<GrabSystem>();


        //Enable this to see code mistakes
        SortSystemsUsingAttributes(alreadyCreatedRootSystems: true);
    }
}
