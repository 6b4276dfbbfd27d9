using Draviro;
using Unity.Entities;
using Unity.Physics.Systems;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Ordering root for the graph-driven trigger path:
    /// <c>TriggerEnterSystem → TriggerExitDetectionSystem → TriggerProcessorSystem</c>.
    /// Sits in <see cref="PhysicsSystemGroup"/> after
    /// <see cref="ExportPhysicsWorld"/> so the physics overlap snapshot is
    /// current before we diff it.
    /// </summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(ExportPhysicsWorld))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
    public partial class TriggerPipelineSystem : RootSuperSystem
    {
        protected override void CreateSystems()
        {
            // Added in pipeline order; exit detection must follow TriggerEnterSystem so SeenStep
            // is compared against the already-bumped Step.
            GetOrCreateAndAddUnmanagedSystem<TriggerEnterSystem>();
            GetOrCreateAndAddUnmanagedSystem<TriggerExitDetectionSystem>();
            GetOrCreateAndAddUnmanagedSystem<TriggerProcessorSystem>();
        }
    }
}
