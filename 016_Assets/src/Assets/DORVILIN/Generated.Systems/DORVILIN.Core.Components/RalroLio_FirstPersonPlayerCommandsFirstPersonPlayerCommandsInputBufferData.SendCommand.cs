/*
 * Runs on the command-send side. Each update it asks the wrapped CommandSendSystem whether a send
 * job should run, and if so builds its job data and schedules a chunk job over its query, which
 * writes player command buffers through the paired serializer. OnCreate must set up the wrapper
 * before OnUpdate uses it.
 */
using Unity.Entities;
using Unity.NetCode;

namespace RalroLio {
    [UpdateInGroup(typeof(CommandSendSystemGroup))]
    [global::Unity.Burst.BurstCompile]
    internal partial struct RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSendCommandSystem : ISystem {
        /// <summary>
        /// Holds the query and send state that OnCreate prepares and OnUpdate reads each frame.
        /// </summary>
        Unity.NetCode.CommandSendSystem<
            RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSerializer,
            Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>
        > m_CommandSend;

        [global::Unity.Burst.BurstCompile]
        public void OnCreate(ref Unity.Entities.SystemState state) { m_CommandSend.OnCreate(ref state); }

        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref Unity.Entities.SystemState state) {
            // When the wrapper reports nothing to do, no job is scheduled and state.Dependency is
            // left as it was.
            if (!m_CommandSend.ShouldRunCommandJob(ref state)) return;
            var sendJob = new SendJob {
                data = m_CommandSend.InitJobData(ref state)
            };
            // Assigning the handle back to state.Dependency makes later systems wait for this job.
            state.Dependency = sendJob.Schedule(m_CommandSend.Query, state.Dependency);
        }

        [global::Unity.Burst.BurstCompile]
        private partial struct SendJob : global::Unity.Entities.IJobChunk {
            public Unity.NetCode.CommandSendSystem<
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSerializer,
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>
            >.SendJobData data;
            /// <summary>
            /// Only the chunk and its index reach data.Execute; the enabled-mask arguments go
            /// unused.
            /// </summary>
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in global::Unity.Burst.Intrinsics.v128 chunkEnabledMask) {
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }
}
}
