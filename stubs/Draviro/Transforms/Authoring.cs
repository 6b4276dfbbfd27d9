// Stand-in for Latios QVVS Transforms authoring (as Draviro): parent override for baking and scale/stretch split.
using Unity.Entities;
using Unity.Mathematics;

namespace Draviro.Transforms.Authoring
{
    [BakingType]
    public struct BakedParentOverride : IComponentData { public Entity parent; }

    public static class TransformBakeUtils
    {
        public static void GetScaleAndStretch(float3 localScale, ref float scale, ref float3 stretch)
        {
            if (math.all(math.abs(localScale - localScale.x) < 1e-5f)) { scale = localScale.x; stretch = new float3(1f); }
            else { scale = 1f; stretch = localScale; }
        }
    }
}
