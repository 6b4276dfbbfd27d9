using Havok.Vdb;
using Xunit;

namespace Vdb.Tests
{
    public class PlaybackHandlerTests
    {
        [Fact]
        public unsafe void AFrameIsPartialUntilAllItsDataHasArrived()
        {
            hkVdbClient* native = hkVdbClient.create();
            native->m_frameHandler->m_frames = (hkVdbFrame*)hkMemHeap.alloc(2 * sizeof(hkVdbFrame));
            native->m_frameHandler->m_frames[0] = new hkVdbFrame { m_frameNumber = 10, m_missingData = 0 };
            native->m_frameHandler->m_frames[1] = new hkVdbFrame { m_frameNumber = 11, m_missingData = 3 };
            native->m_frameHandler->m_numFrames = 2;

            using (var playback = new PlaybackHandler(native))
            {
                Assert.False(playback.IsPartial(10));
                Assert.True(playback.IsPartial(11));
                Assert.True(playback.IsPartial(12));
                Assert.Equal(2, native->m_referenceCount);
            }
            Assert.Equal(1, native->m_referenceCount);
        }
    }
}
