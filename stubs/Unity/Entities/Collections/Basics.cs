// Stand-in for Unity.Collections basics (Allocator, options, attributes, UnsafeUtility) over real unmanaged memory.
using System;
using System.Runtime.InteropServices;
using SUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections
{
    /// <summary>
    /// The Allocator argument is ignored here, so Temp blocks live until Free, whereas Unity
    /// releases Temp memory at frame end.
    /// </summary>
    public enum Allocator { None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => SUnsafe.SizeOf<T>();
        public static void* Malloc(long size, int alignment, Allocator allocator) => NativeMemory.AlignedAlloc((nuint)Math.Max(1, size), (nuint)Math.Max(16, alignment));
        public static void Free(void* p, Allocator allocator) { if (p != null) NativeMemory.AlignedFree(p); }
        public static void MemCpy(void* dst, void* src, long size) => Buffer.MemoryCopy(src, dst, size, size);
        public static void MemMove(void* dst, void* src, long size) => Buffer.MemoryCopy(src, dst, size, size);
        public static void MemClear(void* p, long size) => NativeMemory.Clear(p, (nuint)size);
        public static ref T AsRef<T>(void* p) where T : struct => ref SUnsafe.AsRef<T>(p);
    }
}
