/*
 * Runs on the command-receive side. Each update it builds job data from the wrapped
 * CommandReceiveSystem and schedules a chunk job over that system's query, which reads player
 * command buffers through the paired serializer. OnCreate must set up the wrapper before OnUpdate
 * asks it for job data or a query.
 */
using Unity.Entities;
using Unity.NetCode;

namespace RalroLio {
    [UpdateInGroup(typeof(CommandReceiveSystemGroup))]
    [global::Unity.Burst.BurstCompile]
    internal partial struct RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataReceiveCommandSystem : ISystem {
        /// <summary>
        /// Holds the query and receive state that OnCreate prepares and OnUpdate reads each frame.
        /// </summary>
        Unity.NetCode.CommandReceiveSystem<
            RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSerializer,
            Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>
        > m_CommandRecv;

        [global::Unity.Burst.BurstCompile]
        public void OnCreate(ref Unity.Entities.SystemState state) { m_CommandRecv.OnCreate(ref state); }

        [global::Unity.Burst.BurstCompile]
        public void OnUpdate(ref Unity.Entities.SystemState state) {
            var receiveJob = new ReceiveJob {
                data = m_CommandRecv.InitJobData(ref state)
            };
            // Assigning the handle back to state.Dependency makes later systems wait for this job
            // instead of running alongside it.
            state.Dependency = receiveJob.Schedule(m_CommandRecv.Query, state.Dependency);
        }

        [global::Unity.Burst.BurstCompile]
        private partial struct ReceiveJob : global::Unity.Entities.IJobChunk {
            public Unity.NetCode.CommandReceiveSystem<
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSerializer,
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>
            >.ReceiveJobData data;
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
