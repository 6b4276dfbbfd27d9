using System;
using Unity.Collections;

namespace DORVILIN.Systems
{
    // The name part is shortened instead of overflowing when an index is appended.
    public static class GraphPrefabName
    {
        /// <summary>
        /// An empty name becomes "NetObj". A negative index throws.
        /// </summary>
        public static FixedString32Bytes Create(FixedString32Bytes name, int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var suffix = new FixedString32Bytes("_");
            suffix.Append(index);

            if (name.IsEmpty)
            {
                name = new FixedString32Bytes("NetObj");
            }

            // Cut the name at a character boundary (UTF-8 continuation bytes are 10xxxxxx).
            var length = Math.Min(name.Length, name.Capacity - suffix.Length);
            // A FixedString32Bytes holds 29 bytes, so with suffix "_12" (3 bytes) at most 26 bytes
            // of the name are kept.
            if (length < name.Length)
            {
                // name[length] is the first byte cut off. Stepping back drops a split multi-byte
                // character whole.
                while (length > 0 && (name[length] & 0xC0) == 0x80)
                {
                    length--;
                }
            }

            name.Length = length;
            name.Append(suffix);
            return name;
        }
    }
}
