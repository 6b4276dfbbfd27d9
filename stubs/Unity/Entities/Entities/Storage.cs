// Stand-in for Unity.Entities chunk storage: archetypes and 128-entity chunks over real unmanaged memory (managed components as objects).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Entities.LowLevel.Unsafe
{
    public unsafe struct BufferHeader { public byte* Pointer; public int Length; public int Capacity; }
}

namespace Unity.Entities
{
    using Unity.Entities.LowLevel.Unsafe;

    internal unsafe sealed class Archetype
    {
        internal readonly TypeIndex[] Types; internal readonly Dictionary<int, int> Col = new Dictionary<int, int>();
        internal readonly TypeManager.TypeInfo[] Infos;
        internal readonly List<Chunk> Chunks = new List<Chunk>();
        internal readonly bool Prefab, System;
        internal Archetype(TypeIndex[] types)
        {
            Types = types; Infos = new TypeManager.TypeInfo[types.Length];
            for (int i = 0; i < types.Length; i++) { Col[types[i].Value] = i; Infos[i] = TypeManager.GetTypeInfo(types[i]); }
            Prefab = Has(TypeManager.GetTypeIndex<Prefab>()); System = Has(TypeManager.GetTypeIndex<SystemInstance>());
        }
        internal bool Has(TypeIndex t) => Col.ContainsKey(t.Value);
        internal Chunk FreeChunk()
        {
            foreach (var c in Chunks) if (c.Count < Chunk.Capacity) return c;
            var n = new Chunk(this); Chunks.Add(n); return n;
        }
    }

    internal unsafe sealed class Chunk
    {
        /// <summary>
        /// Fixed at 128 entities per chunk in this stub, whereas Unity derives each chunk's
        /// capacity from the archetype's total component size within a fixed-size chunk.
        /// </summary>
        internal const int Capacity = 128;
        internal readonly Archetype A; internal int Count;
        internal readonly Entity* Entities; internal readonly byte*[] Data; internal readonly object[][] Objs; internal readonly ulong* Enabled;
        internal Chunk(Archetype a)
        {
            A = a; int n = a.Types.Length;
            Entities = (Entity*)NativeMemory.AllocZeroed((nuint)(Capacity * sizeof(Entity)));
            Data = new byte*[n]; Objs = new object[n][];
            Enabled = (ulong*)NativeMemory.AllocZeroed((nuint)(Math.Max(1, n) * 16));
            for (int i = 0; i < n; i++)
            {
                var inf = a.Infos[i];
                // Shared component values are kept per entity here, so entities with different
                // shared values can sit in the same chunk; Unity instead places entities with
                // different shared component values in separate chunks.
                if (inf.Kind == TypeManager.Kind.Managed || inf.Kind == TypeManager.Kind.Shared) Objs[i] = new object[Capacity];
                else if (inf.SizeInChunk > 0) Data[i] = (byte*)NativeMemory.AllocZeroed((nuint)(Capacity * inf.SizeInChunk));
            }
        }
        internal byte* Ptr(int col, int idx) => Data[col] + (long)idx * A.Infos[col].SizeInChunk;
        internal bool GetEnabled(int col, int idx) => (Enabled[col * 2 + (idx >> 6)] & (1UL << (idx & 63))) != 0;
        internal void SetEnabled(int col, int idx, bool v) { ref var w = ref Enabled[col * 2 + (idx >> 6)]; if (v) w |= 1UL << (idx & 63); else w &= ~(1UL << (idx & 63)); }
        internal void Clear(int idx)
        {
            for (int c = 0; c < A.Types.Length; c++)
            {
                if (Data[c] != null) UnsafeUtility.MemClear(Ptr(c, idx), A.Infos[c].SizeInChunk);
                if (Objs[c] != null) Objs[c][idx] = null;
                SetEnabled(c, idx, true);
            }
        }
        internal void CopyRow(int from, Chunk dst, int to, bool all)
        {
            for (int c = 0; c < A.Types.Length; c++)
            {
                int d = c; if (dst != this && !dst.A.Col.TryGetValue(A.Types[c].Value, out d)) continue;
                if (Data[c] != null) UnsafeUtility.MemCpy(dst.Ptr(d, to), Ptr(c, from), A.Infos[c].SizeInChunk);
                if (Objs[c] != null) dst.Objs[d][to] = Objs[c][from];
                dst.SetEnabled(d, to, GetEnabled(c, from));
            }
        }
        internal void FreeBuffers(int idx, Archetype keep)
        {
            for (int c = 0; c < A.Types.Length; c++)
                if (A.Infos[c].Kind == TypeManager.Kind.Buffer && (keep == null || !keep.Has(A.Types[c])))
                {
                    var h = (BufferHeader*)Ptr(c, idx); if (h->Pointer != null) NativeMemory.Free(h->Pointer); *h = default;
                }
        }
    }
}
