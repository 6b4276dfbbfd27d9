// Stand-in for Unity.Mathematics.RigidTransform (rotation + position).
using System;
namespace Unity.Mathematics
{
    [Serializable] public struct RigidTransform
    {
        public quaternion rot;
        public float3 pos;
        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);
        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
    }
    public static partial class math
    {
        public static RigidTransform inverse(RigidTransform t) { var r = inverse(t.rot); return new RigidTransform(r, -rotate(r, t.pos)); }
        public static float3 transform(RigidTransform t, float3 p) => rotate(t.rot, p) + t.pos;
    }
}
