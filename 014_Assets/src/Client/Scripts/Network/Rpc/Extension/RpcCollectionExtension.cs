/*
 * Runs a caller-supplied callback on the outgoing RPC stream buffer of each network connection
 * entity, so the same RPC can be queued for every connection.
 */
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Network.Rpc.Extension
{
    public struct RpcCollectionExtension
    {
        public delegate void RpcQueueScheduler(DynamicBuffer<OutgoingRpcDataStreamBuffer> streamBuffer);

        public static void CreateAndScheduleQueue(RpcQueueScheduler scheduler,
            in QueryEnumerable<NetworkStreamConnection> enumerable,
            in BufferLookup<OutgoingRpcDataStreamBuffer> streamBufferLookup)
        {
            foreach ((var _, var entity) in enumerable.WithEntityAccess())
            {
                // Connections without an outgoing RPC buffer are skipped instead of failing the
                // lookup.
                if (streamBufferLookup.HasBuffer(entity))
                {
                    scheduler.Invoke(streamBufferLookup[entity]);
                }
            }
        }
    }
}
