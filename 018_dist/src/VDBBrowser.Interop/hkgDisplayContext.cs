using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct NativeOwnedHandle
{
	[SpecialName]
	public static unsafe void CopyFrom(NativeOwnedHandle* @this, NativeOwnedHandle* value)
	{
		Module1.CopyNativeOwnedHandle(@this, value);
	}

	[SpecialName]
	public static unsafe void Release(NativeOwnedHandle* @this)
	{
		Module1.ReleaseNativeOwnedHandle(@this);
	}

    private Int64 __privateImpl;
}
