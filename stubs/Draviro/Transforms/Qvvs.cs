// Stand-in for Latios QVVS Transforms (as Draviro): TransformQvvs (rotation, position, worldIndex, stretch, scale) and its math.
using Unity.Mathematics;

namespace Draviro.Transforms
{
    public struct TransformQvvs
    {
        public quaternion rotation;
        public float3 position;
        public int context32;
        public float3 stretch;
        public float scale;

        public TransformQvvs(float3 position, quaternion rotation, float scale, float3 stretch, int worldIndex)
        {
            this.position = position; this.rotation = rotation; this.scale = scale; this.stretch = stretch; context32 = worldIndex;
        }
        public static TransformQvvs identity => new TransformQvvs(float3.zero, quaternion.identity, 1f, new float3(1f), 0);
    }

    public static class qvvs
    {
        public static void mul(ref TransformQvvs result, in TransformQvvs a, in TransformQvvs b)
        {
            result.rotation = math.mul(a.rotation, b.rotation);
            result.position = a.position + math.rotate(a.rotation, b.position * a.stretch * a.scale);
            result.scale = a.scale * b.scale;
        }

        public static TransformQvvs inversemul(in TransformQvvs a, in TransformQvvs b)
        {
            var inv = math.conjugate(a.rotation);
            var rcp = 1f / a.scale;
            return new TransformQvvs(math.rotate(inv, b.position - a.position) * rcp / a.stretch, math.mul(inv, b.rotation), b.scale * rcp, b.stretch, b.context32);
        }
    }
}
