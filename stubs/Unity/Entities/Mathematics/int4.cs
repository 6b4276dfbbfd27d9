// Stand-in for Unity.Mathematics.int4 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct int4 : IEquatable<int4>
    {
        public int x, y, z, w;
        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static explicit operator int4(float4 v) => new int4((int)v.x, (int)v.y, (int)v.z, (int)v.w);
        public bool Equals(int4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is int4 v && Equals(v);
        /// <summary>
        /// HashCode.Combine is seeded anew each run, unlike Unity.Mathematics' fixed hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format("int4({0}, {1}, {2}, {3})", x, y, z, w);
    }
}
