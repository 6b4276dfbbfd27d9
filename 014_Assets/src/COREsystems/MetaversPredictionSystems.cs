/*
 * Groups click processing and raycast prediction into a super system inside the predicted
 * simulation group. It is not auto-created, so something else must add it.
 */
using Unity.Entities;

[DisableAutoCreation, UpdateInGroup(typeof(Unity.NetCode.PredictedSimulationSystemGroup)) ]
public class MetaversPredictionSystems : Draviro.SuperSystem
{
    protected override void CreateSystems()
    {
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Systems.LocalClickProcessor>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.RaycastPredictedSystem>();
        GetOrCreateAndAddUnmanagedSystem<DORVILIN.Physics.Systems.ApplyRaycastSystem>();
    }
}
