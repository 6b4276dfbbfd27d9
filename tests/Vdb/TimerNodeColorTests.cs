using Havok.Vdb;
using Xunit;

namespace Vdb.Tests
{
    // The timer-node tree itself can't be built here (its per-node state holds a WPF Color); this is the
    // colour rule that gives each new timer node its automatic colour.
    public class TimerNodeColorTests
    {
        [Fact]
        public void AutoColorHueStepsGiveArgbColors()
        {
            Assert.Equal(0xFFFF6666u, Util.MakeRgb(0.0f, 0.6f, 1.0f, 1.0f));
            Assert.Equal(0xFF66FF66u, Util.MakeRgb(1.0f / 3.0f, 0.6f, 1.0f, 1.0f));
            Assert.Equal(0xFF6666FFu, Util.MakeRgb(2.0f / 3.0f, 0.6f, 1.0f, 1.0f));
            Assert.Equal(0x80FFFFFFu, Util.MakeRgb(0.5f, 0.0f, 1.0f, 0.5f));
        }
    }
}
