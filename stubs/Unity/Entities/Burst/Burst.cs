// Stand-in for Unity.Burst: attributes, BurstCompiler (plain managed delegates), FunctionPointer<T>, Intrinsics.v128.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    public enum FloatPrecision { Standard, High, Medium, Low }
    public enum FloatMode { Default, Strict, Deterministic, Fast }
    public enum OptimizeFor { Default, Performance, Size, FastCompilation, Balanced }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
        public BurstCompileAttribute(FloatPrecision p, FloatMode m) { FloatPrecision = p; FloatMode = m; }
        public bool DisableDirectCall { get; set; }
        public bool CompileSynchronously { get; set; }
        public bool Debug { get; set; }
        public bool DisableSafetyChecks { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
        public FloatMode FloatMode { get; set; }
        public OptimizeFor OptimizeFor { get; set; }
    }
    [AttributeUsage(AttributeTargets.Method)] public sealed class BurstDiscardAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.ReturnValue | AttributeTargets.Struct | AttributeTargets.Method)] public sealed class NoAliasAttribute : Attribute { }
    public struct FunctionPointer<T> where T : class
    {
        readonly IntPtr ptr; T del;
        public FunctionPointer(IntPtr p) { ptr = p; del = null; }
        internal FunctionPointer(T d) { del = d; ptr = Marshal.GetFunctionPointerForDelegate((Delegate)(object)d); }
        public IntPtr Value => ptr;
        public bool IsCreated => ptr != IntPtr.Zero;
        public T Invoke => del ??= BurstCompiler.Find<T>(ptr);
    }
    public static class BurstCompiler
    {
        static readonly Dictionary<IntPtr, Delegate> s_Kept = new Dictionary<IntPtr, Delegate>();
        public static bool IsEnabled => false;
        public static FunctionPointer<T> CompileFunctionPointer<T>(T d) where T : class
        {
            var f = new FunctionPointer<T>(d);
            lock (s_Kept) s_Kept[f.Value] = (Delegate)(object)d;
            return f;
        }
        internal static T Find<T>(IntPtr p) where T : class
        {
            lock (s_Kept) if (s_Kept.TryGetValue(p, out var d) && d is T t) return t;
            return Marshal.GetDelegateForFunctionPointer(p, typeof(T)) as T;
        }
    }
}

namespace Unity.Burst.Intrinsics
{
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct v128
    {
        [FieldOffset(0)] public ulong ULong0; [FieldOffset(8)] public ulong ULong1;
        [FieldOffset(0)] public uint UInt0; [FieldOffset(4)] public uint UInt1; [FieldOffset(8)] public uint UInt2; [FieldOffset(12)] public uint UInt3;
        public v128(ulong a, ulong b) { this = default; ULong0 = a; ULong1 = b; }
    }
}
