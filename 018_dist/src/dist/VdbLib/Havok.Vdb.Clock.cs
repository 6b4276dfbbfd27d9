/*
 * Reads the native system tick counter and its rate; elapsed seconds equal a tick difference
 * divided by GetTicksPerSecond.
 */
using System;

namespace Havok.Vdb
{
    public sealed class Clock
    {
        public static UInt64 GetTickCount()
        {
            return Module1.GetSystemTicks();
        }

        public static UInt64 GetTicksPerSecond()
        {
            return Module1.GetSystemTicksPerSecond();
        }
    }
}
