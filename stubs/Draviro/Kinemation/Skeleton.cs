// Stand-in for Latios Kinemation skeleton components (as Draviro): bones, skeleton binding and the installer; no skinning is drawn.
using Draviro.Transforms;
using Unity.Entities;

namespace Draviro.Kinemation
{
    public struct BoneIndex : IComponentData { public short index; }
    public struct BoneOwningSkeletonReference : IComponentData { public Entity skeletonRoot; }
    public struct BindSkeletonRoot : IComponentData { public Entity root; }
    public struct OptimizedBoneTransform : IBufferElementData { public TransformQvvs boneTransform; }

    public static class KinemationBootstrap { public static void InstallKinemation(World world) { } }
}

namespace Draviro.Kinemation.Authoring
{
    [BakingType]
    public struct AutoBindSkinnedMeshToSkeleton : IBufferElementData { public Entity skinnedMeshEntity; }

    [TemporaryBakingType]
    public struct ShadowHierarchyReference : IComponentData { public UnityObjectRef<UnityEngine.GameObject> shadowHierarchyRoot; }
}
