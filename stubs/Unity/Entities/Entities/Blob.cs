// Stand-in for Unity.Entities blobs: BlobBuilder over one contiguous unmanaged block with relative offsets, BlobAssetReference, BlobArray, BlobAssetStore.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Entities
{
    public unsafe struct BlobBuilder : IDisposable
    {
        const long Reserve = 32L << 20;
        byte* m_Base;
        ref long Used => ref *(long*)m_Base;
        /// <summary>
        /// The allocator and chunkSize are ignored. Everything goes into one fixed 32 MiB block and
        /// Alloc throws once it is full, whereas Unity's builder adds chunks as needed.
        /// </summary>
        public BlobBuilder(Allocator allocator, int chunkSize = 65536) { m_Base = (byte*)NativeMemory.AllocZeroed((nuint)Reserve); Used = 16; }
        byte* Alloc(long size)
        {
            long at = (Used + 15) & ~15L;
            if (at + size > Reserve) throw new InvalidOperationException("BlobBuilder is full");
            Used = at + Math.Max(size, 1); return m_Base + at;
        }
        public ref T ConstructRoot<T>() where T : struct { if (Used != 16) throw new InvalidOperationException("ConstructRoot must be called first"); return ref Unsafe.AsRef<T>(Alloc(Unsafe.SizeOf<T>())); }
        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            var p = Alloc((long)length * Unsafe.SizeOf<T>());
            ptr.m_OffsetPtr = (int)(p - (byte*)Unsafe.AsPointer(ref ptr.m_OffsetPtr)); ptr.m_Length = length;
            return new BlobBuilderArray<T>(p, length);
        }
        /// <summary>
        /// The allocator argument is ignored here too.
        /// </summary>
        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct
        {
            long len = Used - 16;
            var mem = (byte*)NativeMemory.AllocZeroed((nuint)(len + 16));
            UnsafeUtility.MemCpy(mem + 16, m_Base + 16, len);
            *(long*)mem = len; *(ulong*)(mem + 8) = BlobAssetStore.Hash(mem + 16, len);
            return new BlobAssetReference<T> { m_Ptr = mem + 16 };
        }
        public void Dispose() { if (m_Base != null) NativeMemory.Free(m_Base); m_Base = null; }
    }

    public unsafe struct BlobBuilderArray<T> where T : struct
    {
        readonly byte* p; readonly int n;
        internal BlobBuilderArray(byte* data, int length) { p = data; n = length; }
        public int Length => n;
        public ref T this[int i] { get { if ((uint)i >= (uint)n) throw new IndexOutOfRangeException(); return ref Unsafe.AsRef<T>(p + (long)i * Unsafe.SizeOf<T>()); } }
    }

    public unsafe struct BlobArray<T> where T : struct
    {
        internal int m_OffsetPtr; internal int m_Length;
        public int Length => m_Length;
        public void* GetUnsafePtr() => m_Length == 0 ? null : (byte*)Unsafe.AsPointer(ref m_OffsetPtr) + m_OffsetPtr;
        public ref T this[int i] { get { if ((uint)i >= (uint)m_Length) throw new IndexOutOfRangeException($"Index {i} is out of range of '{m_Length}' Length."); return ref Unsafe.AsRef<T>((byte*)GetUnsafePtr() + (long)i * Unsafe.SizeOf<T>()); } }
    }

    public unsafe struct BlobAssetReference<T> : IEquatable<BlobAssetReference<T>> where T : struct
    {
        internal byte* m_Ptr;
        public static BlobAssetReference<T> Null => default;
        public bool IsCreated => m_Ptr != null;
        public ref T Value => ref Unsafe.AsRef<T>(m_Ptr);
        public ulong Hash => m_Ptr == null ? 0 : *(ulong*)(m_Ptr - 8);
        public void Dispose() { if (m_Ptr != null) NativeMemory.Free(m_Ptr - 16); m_Ptr = null; }
        public static BlobAssetReference<T> Create(T value) { var b = new BlobBuilder(Allocator.Temp); b.ConstructRoot<T>() = value; var r = b.CreateBlobAssetReference<T>(Allocator.Persistent); b.Dispose(); return r; }
        public bool Equals(BlobAssetReference<T> o) => m_Ptr == o.m_Ptr;
        public override bool Equals(object o) => o is BlobAssetReference<T> b && Equals(b);
        public override int GetHashCode() => ((IntPtr)m_Ptr).GetHashCode();
    }

    public unsafe sealed class BlobAssetStore : IDisposable
    {
        readonly Dictionary<(ulong, Type), IntPtr> m_Blobs = new Dictionary<(ulong, Type), IntPtr>();
        internal static ulong Hash(byte* p, long n) { ulong h = 14695981039346656037UL; for (long i = 0; i < n; i++) h = (h ^ p[i]) * 1099511628211UL; return h; }
        public bool TryAdd<T>(ref BlobAssetReference<T> r) where T : struct
        {
            var key = (r.Hash, typeof(T));
            if (m_Blobs.TryGetValue(key, out var p)) { if (p != (IntPtr)r.m_Ptr) { r.Dispose(); r.m_Ptr = (byte*)p; } return false; }
            m_Blobs[key] = (IntPtr)r.m_Ptr; return true;
        }
        public void Dispose() { foreach (var p in m_Blobs.Values) NativeMemory.Free((byte*)p - 16); m_Blobs.Clear(); }
    }
}
