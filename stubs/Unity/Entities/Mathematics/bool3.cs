// Stand-in for Unity.Mathematics.bool3 (plain managed replacement).
using System;
namespace Unity.Mathematics
{
    [Serializable] public partial struct bool3 : IEquatable<bool3>
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
        public bool Equals(bool3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is bool3 v && Equals(v);
        /// <summary>
        /// Seeded anew each run, unlike Unity.Mathematics' fixed hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format("bool3({0}, {1}, {2})", x, y, z);
    }
}
