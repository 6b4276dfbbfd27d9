/*
 * Checks that Clock's ticks divided by ticks per second measure time: a 200 ms sleep must read
 * between 0.15 and 5 seconds.
 */
using System.Threading;
using Havok.Vdb;
using Xunit;

namespace DORVILIN.Tests.Vdb
{
    public class ClockTests
    {
        [Fact]
        public void TicksOverTicksPerSecondMeasureElapsedSeconds()
        {
            ulong start = Clock.GetTickCount();
            Thread.Sleep(200);
            double seconds = (double)(Clock.GetTickCount() - start) / Clock.GetTicksPerSecond();

            Assert.InRange(seconds, 0.15, 5.0);
        }
    }
}
