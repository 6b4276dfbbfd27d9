/*
 * Turns error reporting on or off, and queries it, either by error type or by error id, through
 * the native default error filter. Each method fetches the filter again on every call. When no
 * filter is available, setters do nothing and queries report the error as enabled.
 */
namespace Havok.Vdb
{
    using System;
    using System.Runtime.InteropServices;

    public sealed class Error
    {
        /// <summary>
        /// Public and not readonly, so any caller can reassign it; the static constructor sets it
        /// before first use.
        /// </summary>
        public static Int32 NetworkConnectionTimedOut;

        static Error()
        {
            NetworkConnectionTimedOut = 23;
        }

        public static unsafe void SetTypeIsEnabled(Int32 type, [MarshalAs(UnmanagedType.U1)] Boolean enabled)
        {
            hkVdbDefaultErrorFilter* filter = Module1.GetDefaultErrorFilter();

            if (filter != null)
            {
                // The cast to hkVdbError.Enum does no range check, so any Int32 reaches the filter
                // unchanged.
                Module1.SetErrorFilter(filter, (hkVdbError.Enum)type, enabled);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe Boolean IsTypeEnabled(Int32 type)
        {
            hkVdbDefaultErrorFilter* filter = Module1.GetDefaultErrorFilter();

            if (filter != null)
            {
                // The native result is an integer flag, and any nonzero value counts as enabled.
                return (Module1.GetErrorFilter(filter, (hkVdbError.Enum)type) != 0);
            }
            else
            {
                return true;
            }
        }

        public static unsafe void SetIsEnabled(UInt32 id, [MarshalAs(UnmanagedType.U1)] Boolean enabled)
        {
            hkVdbDefaultErrorFilter* filter = Module1.GetDefaultErrorFilter();

            if (filter != null)
            {
                Module1.SetErrorFilter(filter, id, enabled);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe Boolean IsEnabled(UInt32 id)
        {
            hkVdbDefaultErrorFilter* filter = Module1.GetDefaultErrorFilter();

            if (filter != null)
            {
                return (Module1.GetErrorFilter(filter, id) != 0);
            }
            else
            {
                return true;
            }
        }
    }
}
