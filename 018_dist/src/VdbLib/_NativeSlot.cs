/*
 * Opaque 8-byte native slot value; CopyFrom and DestroyNative pass the raw pointers to Module1 for
 * the native copy and cleanup.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
unsafe struct NativeSlot
{
    private long m_data;

    [SpecialName]
    public static void CopyFrom(NativeSlot* target, NativeSlot* source)
    {
        Module1.CopyNativeSlot(target, source);
    }

    [SpecialName]
    public static void DestroyNative(NativeSlot* target)
    {
        Module1.DestroyNativeSlot(target);
    }
}
