using Draviro.Kinemation;
using Draviro.Kinemation.Authoring;
using Draviro.Kinemation.Authoring.Systems;
using Draviro.Transforms.Authoring;
using Unity.Entities;
using Xunit;

namespace DORVILIN.Tests.Tween
{
    [Collection("ECS worlds")]
    public class DefaultWorldTests
    {
        [Fact]
        public void DefaultWorldRunsBindSkinnedMeshesJobsOverItsEntities()
        {
            var world = DefaultWorldInitialization.Initialize("Default World", false);
            try
            {
                var em = world.EntityManager;
                var skeleton = em.CreateEntity();
                var mesh = em.CreateEntity();
                var unbound = em.CreateEntity(typeof(BindSkeletonRoot), typeof(BakedParentOverride));
                em.AddBuffer<AutoBindSkinnedMeshToSkeleton>(skeleton).Add(new AutoBindSkinnedMeshToSkeleton { skinnedMeshEntity = mesh });
                world.GetExistingSystemManaged<SimulationSystemGroup>().AddSystemToUpdateList(world.CreateSystem<BindSkinnedMeshesToSkeletonsSystem>());
                world.Update();
                Assert.Equal(skeleton, em.GetComponentData<BindSkeletonRoot>(mesh).root);
                Assert.Equal(skeleton, em.GetComponentData<BakedParentOverride>(mesh).parent);
                Assert.False(em.HasComponent<BindSkeletonRoot>(unbound));
                Assert.False(em.HasComponent<BakedParentOverride>(unbound));
            }
            finally { world.Dispose(); }
        }
    }
}
