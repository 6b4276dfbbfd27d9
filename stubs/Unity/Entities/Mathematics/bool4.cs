// Stand-in for Unity.Mathematics.bool4 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct bool4 : IEquatable<bool4>
    {
        public bool x, y, z, w;
        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public bool Equals(bool4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is bool4 v && Equals(v);
        /// <summary>
        /// Seeded anew each run, unlike Unity.Mathematics' fixed hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format("bool4({0}, {1}, {2}, {3})", x, y, z, w);
    }
}
