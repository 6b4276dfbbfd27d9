/*
 * Chooses a single-input easing curve by byte id and exposes the chooser as a Burst function
 * pointer. SingleEasing takes only the time. Ids 0, 1 and 3 reach their easing methods, and any
 * other id returns the time unchanged. The nested class compiles the chooser the first time a
 * pointer is requested and reuses the stored pointer afterwards.
 */
using System;
using System.Runtime.InteropServices;
using TweenDotsGen.Generator;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using System.Runtime.CompilerServices;
using static Unity.Mathematics.math;
namespace TweenDotsGen.Generator
{
    public static unsafe partial class TweenSingleEasing
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        internal static float SingleEasing(float timeValue, byte index)
        {
            switch (index)
            {
                case TweenDotsGenTweenBaseEasingDeclarationsEaseIn: return TweenBaseEasingDeclarations.EaseIn(timeValue);
                case TweenDotsGenTweenBaseEasingDeclarationsEaseOut: return TweenBaseEasingDeclarations.EaseOut(timeValue);
                case TweenDotsGenTweenBaseEasingDeclarationsEaseOut3: return TweenBaseEasingDeclarations.EaseOut3(timeValue);
                default: return timeValue;
            }
        }
    }
}
namespace TweenDotsGen.Generator
{
    /// <summary>
    /// BurstCompiler.CompileFunctionPointer needs a Cdecl delegate whose signature matches
    /// SingleEasing, and this delegate provides it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate float SingleEasing_delegate(float timeValue, byte index);
}
namespace TweenDotsGen.Generator
{
    public static unsafe partial class TweenSingleEasing
    {
        internal static class SingleEasing_jobDecl
        {
            static IntPtr Pointer;
            [BurstDiscard]
            private static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                // A zero Pointer means the chooser is not compiled yet. Later calls skip
                // compilation and return the cached value.
                if (Pointer == IntPtr.Zero)
                    Pointer = BurstCompiler.CompileFunctionPointer<SingleEasing_delegate>(SingleEasing).Value;
                ptr = Pointer;
            }
            private static IntPtr GetFunctionPointer()
            {
                IntPtr ptr = (IntPtr)0;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }
        }
    }
}
