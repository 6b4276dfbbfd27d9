// Stand-in for Unity.Collections basics (Allocator, options, attributes, UnsafeUtility) over real unmanaged memory.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5, Domain = 6, FirstUserIndex = 64 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class DeallocateOnJobCompletionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class BurstCompatibleAttribute : Attribute { public Type[] GenericTypeArguments { get; set; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class GenerateTestsForBurstCompatibilityAttribute : Attribute { public Type[] GenericTypeArguments { get; set; } }
    [AttributeUsage(AttributeTargets.All)] public sealed class NotBurstCompatibleAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class ExcludeFromBurstCompatTestingAttribute : Attribute { public ExcludeFromBurstCompatTestingAttribute(string reason) { } }
    public struct AllocatorManager { public struct AllocatorHandle { public Allocator ToAllocator; public static implicit operator AllocatorHandle(Allocator a) => new AllocatorHandle { ToAllocator = a }; } }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Struct)] public sealed class NativeContainerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class NativeSetThreadIndexAttribute : Attribute { }

    public static unsafe class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct => SUnsafe.SizeOf<T>();
        public static int SizeOf(Type t) => t.IsValueType ? (int)typeof(SUnsafe).GetMethod("SizeOf").MakeGenericMethod(t).Invoke(null, null) : IntPtr.Size;
        public static int AlignOf<T>() where T : struct => Math.Min(8, Math.Max(1, SUnsafe.SizeOf<T>() & -SUnsafe.SizeOf<T>()));
        public static void* Malloc(long size, int alignment, Allocator allocator) => NativeMemory.AlignedAlloc((nuint)Math.Max(1, size), (nuint)Math.Max(16, alignment));
        public static void Free(void* p, Allocator allocator) { if (p != null) NativeMemory.AlignedFree(p); }
        public static void MemCpy(void* dst, void* src, long size) => Buffer.MemoryCopy(src, dst, size, size);
        public static void MemMove(void* dst, void* src, long size) => Buffer.MemoryCopy(src, dst, size, size);
        public static void MemClear(void* p, long size) => NativeMemory.Clear(p, (nuint)size);
        public static void MemSet(void* p, byte v, long size) => NativeMemory.Fill(p, (nuint)size, v);
        public static int MemCmp(void* a, void* b, long size) { var x = new ReadOnlySpan<byte>(a, (int)size); return x.SequenceCompareTo(new ReadOnlySpan<byte>(b, (int)size)); }
        public static void* AddressOf<T>(ref T v) where T : struct => SUnsafe.AsPointer(ref v);
        public static ref T AsRef<T>(void* p) where T : struct => ref SUnsafe.AsRef<T>(p);
        public static ref T As<U, T>(ref U from) => ref SUnsafe.As<U, T>(ref from);
        public static T ReadArrayElement<T>(void* p, int i) => SUnsafe.Read<T>((byte*)p + (long)i * SUnsafe.SizeOf<T>());
        public static void WriteArrayElement<T>(void* p, int i, T v) => SUnsafe.Write((byte*)p + (long)i * SUnsafe.SizeOf<T>(), v);
        public static ref T ArrayElementAsRef<T>(void* p, int i) where T : struct => ref SUnsafe.AsRef<T>((byte*)p + (long)i * SUnsafe.SizeOf<T>());
        public static void CopyPtrToStructure<T>(void* p, out T v) where T : struct => v = SUnsafe.Read<T>(p);
        public static void CopyStructureToPtr<T>(ref T v, void* p) where T : struct => SUnsafe.Write(p, v);
        public static bool IsUnmanaged<T>() => !RuntimeHelpers.IsReferenceOrContainsReferences<T>();
        public static bool IsBlittable<T>() where T : struct => IsUnmanaged<T>();
    }
}
