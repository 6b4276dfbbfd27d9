/*
 * Tests the managed Client wrapper by writing directly into the native objects behind it. Memory
 * statistics pushed into the native stats handler come back as MemStatsUpdated events. Frame state
 * set on the native frame list is read by PlaybackHandler, and setting the current frame reaches
 * the native playback handler. The handlers of a Client that was never disposed are collected by
 * the garbage collector.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Havok.Vdb;
using Xunit;

namespace DORVILIN.Tests.Vdb
{
    public class ClientTests
    {
        [Fact]
        public unsafe void MemoryStatisticsTheNativeClientReceivesArriveThroughTheStatsHandler()
        {
            using (var client = new Client())
            {
                var updates = new List<MemStatsUpdatedEventArgs>();
                // The sender must be the StatsHandler itself, not the Client.
                client.StatsHandler.MemStatsUpdated.Event += (sender, args) => { Assert.Same(client.StatsHandler, sender); updates.Add(args); };

                // Each tuple gives a name and then allocated, in use, peak, available, total
                // available and largest block, in the order checked below.
                client.m_client->m_statsHandler->receiveMemStats(hkVdbMemStats.create(
                    ("heap", 1000, 600, 800, 400, 4000, 300),
                    ("temp", 64, 8, 32, 56, 64, 56)));
                // A call with no entries still raises an event, whose Children is null rather than
                // empty.
                client.m_client->m_statsHandler->receiveMemStats(hkVdbMemStats.create());

                Assert.Equal(2, updates.Count);
                Assert.Equal(new[] { "heap", "temp" }, new[] { updates[0].Children[0].Name, updates[0].Children[1].Name });
                IMemoryNode temp = updates[0].Children[1];
                Assert.Equal(new long[] { 64, 8, 32, 56, 64, 56 },
                    new[] { temp.MemAllocated, temp.MemInUse, temp.MemPeakInUse, temp.MemAvailable, temp.MemTotalAvailable, temp.MemLargestBlock });
                Assert.Equal(300, updates[0].Children[0].MemLargestBlock);
                Assert.Null(updates[1].Children);
            }
        }

        [Fact]
        public unsafe void PlaybackHandlerSeesAFramePartialUntilAllItsDataHasArrived()
        {
            using (var client = new Client())
            {
                hkVdbFrameHandler* frames = client.m_client->m_frameHandler;
                frames->m_frames = (hkVdbFrame*)hkMemHeap.alloc(2 * sizeof(hkVdbFrame));
                frames->m_frames[0] = new hkVdbFrame { m_frameNumber = 10, m_missingData = 0 };
                // A nonzero missing-data count marks frame 11 partial. Frame 12 is absent from the
                // list and is also reported partial.
                frames->m_frames[1] = new hkVdbFrame { m_frameNumber = 11, m_missingData = 3 };
                frames->m_numFrames = 2;

                PlaybackHandler playback = client.PlaybackHandler;
                Assert.False(playback.IsPartial(10));
                Assert.True(playback.IsPartial(11));
                Assert.True(playback.IsPartial(12));

                // The setter is forwarded to the native playback handler.
                playback.CurrentFrame = 10;
                Assert.Equal(10, client.m_client->m_playbackHandler->getCurrentFrame());
            }
        }

        [Fact]
        public void HandlersOfACollectedClientAreFinalizedWithoutEndingTheProcess()
        {
            // The Client is created in a separate non-inlined method, so no local in this frame
            // keeps it alive during collection.
            List<WeakReference> handlers = HandlersOfADroppedClient();

            // The first collection queues the finalizers, the wait runs them, and the second
            // collection reclaims what they released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.All(handlers, handler => Assert.False(handler.IsAlive));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<WeakReference> HandlersOfADroppedClient()
        {
            // This Client is never disposed and is left to its finalizer.
            var client = new Client();
            return new List<WeakReference>
            {
                new WeakReference(client.ProcessHandler), new WeakReference(client.SetupHandler),
                new WeakReference(client.PlaybackHandler), new WeakReference(client.FileHandler),
                new WeakReference(client.CustomPatchReportHandler), new WeakReference(client.CustomHandler),
                new WeakReference(client.StatsHandler), new WeakReference(client.DisplayHandler)
            };
        }
    }
}
