/*
 * Opaque 8-byte native handle whose copying and destruction go to Module1; nothing in this struct
 * reads its bytes.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
unsafe struct NativeHandle
{
    private long m_data;

    [SpecialName]
    public static void CopyFrom(NativeHandle* target, NativeHandle* source)
    {
        Module1.CopyNativeHandle(target, source);
    }

    [SpecialName]
    public static void DestroyNative(NativeHandle* target)
    {
        Module1.DestroyNativeHandle(target);
    }
}
