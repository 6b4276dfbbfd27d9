using Havok.Vdb;
using Xunit;

namespace Vdb.Tests
{
    public class MemoryStatsTests
    {
        [Fact]
        public unsafe void EachAllocatorEntryBecomesAMemoryNode()
        {
            var args = new MemStatsUpdatedEventArgs();
            Module1.FillMemoryChildren(null, args, hkVdbMemStats.create());
            Assert.Null(args.Children);

            hkVdbMemStats* stats = hkVdbMemStats.create(
                ("heap", 1000, 600, 800, 400, 4000, 300),
                ("temp", 64, 8, 32, 56, 64, 56));
            Module1.FillMemoryChildren(null, args, stats);

            Assert.Equal(2, args.Children.Count);
            IMemoryNode temp = args.Children[1];
            Assert.Equal("temp", temp.Name);
            Assert.Equal(64, temp.MemAllocated);
            Assert.Equal(8, temp.MemInUse);
            Assert.Equal(32, temp.MemPeakInUse);
            Assert.Equal(56, temp.MemAvailable);
            Assert.Equal(64, temp.MemTotalAvailable);
            Assert.Equal(56, temp.MemLargestBlock);
            Assert.Equal(300, args.Children[0].MemLargestBlock);
        }
    }
}
