/*
 * Opaque 8-byte struct holding a native handle; managed code never reads its field, and both copy
 * and release pass raw pointers to Module1.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct NativeCopyHandle
{
    private Int64 __privateImpl;

	[SpecialName]
	public static unsafe void CopyFrom(NativeCopyHandle* @this, NativeCopyHandle* value)
	{
		Module1.CopyNativeCopyHandle(@this, value);
	}

	[SpecialName]
	public static unsafe void Release(NativeCopyHandle* @this)
	{
		Module1.ReleaseNativeCopyHandle(@this);
	}
}
