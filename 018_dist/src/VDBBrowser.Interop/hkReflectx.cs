using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace hkReflect
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=24)]
    internal struct CompoundVar
    {
		[SpecialName]
		public static unsafe void CopyFrom(CompoundVar* @this, CompoundVar* value)
		{
			Module1.CopyCompoundVar(@this, value);
		}

		[SpecialName]
		public static unsafe void Release(CompoundVar* @this)
		{
			Module1.ReleaseCompoundVar(@this);
		}

        private Int64 __privateImpl;
    }
}
