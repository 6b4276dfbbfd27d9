using Unity.Entities;

namespace Draviro.Kinemation.Authoring.Systems
{
    // Kinemation's baking systems are installed in the baking world only.
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)] public partial struct BindSkinnedMeshesToSkeletonsSystem { }
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)] public partial class BuildOptimizedBoneTransformsSystem { }
}
