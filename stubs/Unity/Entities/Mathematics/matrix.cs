// Stand-in for Unity.Mathematics.float3x3 and float4x4 (column-major; plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q)
        {
            float4 v = q.value; float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1f - 2f * (y * y + z * z), 2f * (x * y + w * z), 2f * (x * z - w * y));
            c1 = new float3(2f * (x * y - w * z), 1f - 2f * (x * x + z * z), 2f * (y * z + w * x));
            c2 = new float3(2f * (x * z + w * y), 2f * (y * z - w * x), 1f - 2f * (x * x + y * y));
        }
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        /// <summary>
        /// Seeded per process by HashCode.Combine, so unlike Unity's math.hash the value changes
        /// between runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
        /// <summary>
        /// Prints three float3 columns, whereas Unity lists all nine elements row by row with an f
        /// suffix.
        /// </summary>
        public override string ToString() => $"float3x3({c0}, {c1}, {c2})";
    }

    [Serializable] public partial struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public static float4x4 TRS(float3 t, quaternion r, float3 s) { var m = new float3x3(r); return new float4x4(new float4(m.c0 * s.x, 0f), new float4(m.c1 * s.y, 0f), new float4(m.c2 * s.z, 0f), new float4(t, 1f)); }
        public static float4x4 Scale(float3 s) => new float4x4(new float4(s.x, 0f, 0f, 0f), new float4(0f, s.y, 0f, 0f), new float4(0f, 0f, s.z, 0f), new float4(0f, 0f, 0f, 1f));
        public bool Equals(float4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is float4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        public override string ToString() => $"float4x4({c0}, {c1}, {c2}, {c3})";
    }
}
