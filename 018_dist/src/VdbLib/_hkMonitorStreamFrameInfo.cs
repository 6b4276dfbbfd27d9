/*
 * 40-byte native frame-info record. Copying goes through Module1, and destruction runs an
 * hkStringPtr destructor on the start of the record, where that string lives.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
unsafe struct hkMonitorStreamFrameInfo
{
    private long m_data;

    [SpecialName]
    public static void CopyFrom(hkMonitorStreamFrameInfo* target, hkMonitorStreamFrameInfo* source)
    {
        Module1.CopyMonitorStreamFrameInfo(target, source);
    }

    [SpecialName]
    public static void DestroyNative(hkMonitorStreamFrameInfo* target)
    {
        hkStringPtr.__dtor((hkStringPtr*)target);
    }
}
