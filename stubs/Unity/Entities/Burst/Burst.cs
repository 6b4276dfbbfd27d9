// Stand-in for Unity.Burst: attributes, BurstCompiler (plain managed delegates), FunctionPointer<T>, Intrinsics.v128.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    /// <summary>
    /// Nothing is compiled: CompileFunctionPointer marshals the managed delegate to a pointer and
    /// keeps the delegate in a static table so it is not collected, where Burst would compile
    /// native code.
    /// </summary>
    public enum FloatPrecision { Low }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public bool DisableDirectCall { get; set; }
        public bool CompileSynchronously { get; set; }
        public bool Debug { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
    }
    [AttributeUsage(AttributeTargets.Method)] public sealed class BurstDiscardAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.ReturnValue | AttributeTargets.Struct | AttributeTargets.Method)] public sealed class NoAliasAttribute : Attribute { }
    public struct FunctionPointer<T> where T : class
    {
        readonly IntPtr ptr;
        internal FunctionPointer(T d) { ptr = Marshal.GetFunctionPointerForDelegate((Delegate)(object)d); }
        public IntPtr Value => ptr;
    }
    public static class BurstCompiler
    {
        static readonly Dictionary<IntPtr, Delegate> s_Kept = new Dictionary<IntPtr, Delegate>();
        public static FunctionPointer<T> CompileFunctionPointer<T>(T d) where T : class
        {
            var f = new FunctionPointer<T>(d);
            lock (s_Kept) s_Kept[f.Value] = (Delegate)(object)d;
            return f;
        }
    }
}

namespace Unity.Burst.Intrinsics
{
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct v128
    {
        [FieldOffset(0)] public ulong ULong0; [FieldOffset(8)] public ulong ULong1;
        public v128(ulong a, ulong b) { this = default; ULong0 = a; ULong1 = b; }
    }
}
