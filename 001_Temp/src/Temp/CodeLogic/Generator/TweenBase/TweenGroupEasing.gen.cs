/*
 * Dispatches a group easing by byte id and builds a Burst function pointer to that dispatcher.
 * GroupEasing forwards the time, the tween index and the blob data to the method that matches the
 * id. The nested class compiles the dispatcher into a function pointer on the first request and
 * keeps it in a static field for later requests.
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
    public static unsafe partial class TweenGroupEasing
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        internal static float GroupEasing(in float timeValue, in int tweenIndex, in BlobAssetReference<BlobAssetWithFloatArray> addData, byte index)
        {
            switch (index)
            {
                case TweenDotsGenTweenBaseGroupEasingClassLinear: return TweenBaseGroupEasingClass.Linear(in timeValue, in tweenIndex, in addData);
                case TweenDotsGenTweenBaseGroupEasingClassLinear2: return TweenBaseGroupEasingClass.Linear2(in timeValue, in tweenIndex, in addData);
                // Unknown ids return timeValue unchanged, so t passes through with no easing. An
                // example is 0, which belongs to the single-easing set.
                default: return timeValue;
            }
        }
    }
}
namespace TweenDotsGen.Generator
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate float GroupEasing_delegate(in float timeValue, in int tweenIndex, in BlobAssetReference<BlobAssetWithFloatArray> addData, byte index);
}
namespace TweenDotsGen.Generator
{
    public static unsafe partial class TweenGroupEasing
    {
        internal static class GroupEasing_jobDecl
        {
            static IntPtr Pointer;
            /// <summary>
            /// BurstDiscard strips this body when the caller is Burst-compiled code, so there the
            /// pointer stays zero. Compilation happens only when this is called from managed code.
            /// </summary>
            [BurstDiscard]
            private static void GetFunctionPointerDiscard(ref IntPtr ptr)
            {
                if (Pointer == IntPtr.Zero)
                    Pointer = BurstCompiler.CompileFunctionPointer<GroupEasing_delegate>(GroupEasing).Value;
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
