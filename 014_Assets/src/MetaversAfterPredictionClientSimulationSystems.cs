using Unity.Entities;

/// <summary>
/// Важно! Все соновные системы должны быть здесь. 
/// Это критчно. Потому что, в таком порядке мы транслируем на клиент, т.е. это критично
/// </summary>
[UpdateInGroup(typeof(SimulationSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation), DisableAutoCreation]
[UpdateAfter(typeof(MetaversAfterPredictionBothSimulationSystems))]
public class MetaversAfterPredictionClientSimulationSystems : Draviro.SuperSystem
{

    /// <summary>
    /// This group is client-only and ordered after the shared after-prediction group. Client
    /// raycast validation is registered first, and the render duplicate of carried raycast entities
    /// is registered last.
    /// </summary>
    protected override void CreateSystems()
    {

        //loading in all bakerRaycasts, and create temporary entities (raycast entities without pieces)
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.ValidateRaycastClientSystem>();

        //GRAB Systems
        GetOrCreateAndAddUnmanagedSystem<GrabInitSystemClient>();

        // Registered after grab initialization and before the local raycast trigger check.
        GetOrCreateAndAddUnmanagedSystem<CarryObjectSystem>();

        //Triggers update check, create new entities
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.RaycastLocalSystem>();


        //Event Systems

        //------------------------------
        //Trigger system
        //------------------------------
        GetOrCreateAndAddManagedSystem<DORVILIN.Systems.CursorTriggerClientSystem>();


        //duplicate new "raycast entities" from the server and update them on client
        //remove unwanted entities
        GetOrCreateAndAddUnmanagedSystem<CarryRenderDuplicate>();
    }
}
