/*
 * Relays PlayerCommandRpc messages on the server. Each update it snapshots the connections that
 * already have a NetworkId, then for every received command it queues one copy per snapshot
 * connection and destroys the incoming request. Each copy carries the sender id, overridden by the
 * source connection's NetworkId when that exists. Structural changes are buffered and played back
 * after the query loop. Unlike the chat relay, a sender missing from the snapshot gets no separate
 * copy.
 */
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Systems
{
    [DisableAutoCreation]
    public partial class MonoSentRpcServerSystem : SystemBase
    {
        /// <summary>
        /// When true, a Debug.Log line is written for each received command and for each queued
        /// send.
        /// </summary>
        private bool _debugLogging;

        [Preserve]
        protected override void OnUpdate()
        {
            var ecb = new EntityCommandBuffer(Allocator.Temp);
            using var clients = GetEntityQuery(
                ComponentType.ReadOnly<NetworkStreamConnection>(),
                ComponentType.ReadOnly<NetworkId>()
            ).ToEntityArray(Allocator.Temp);

            // снимок NetworkId для клиентов
            var targetNetIds = new NativeArray<int>(clients.Length, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            // targetNetIds[i] pairs with clients[i] by index and is read only by the per-target
            // log. Uninitialized memory is acceptable because this loop writes every slot.
            for (int i = 0; i < clients.Length; i++)
            {
                targetNetIds[i] = EntityManager.GetComponentData<NetworkId>(clients[i]).Value;
            }

            foreach (var (cmdReq, recvReq, rpcEntity) in SystemAPI.Query<RefRO<PlayerCommandRpc>, RefRO<ReceiveRpcCommandRequest>>().WithEntityAccess())
            {
                var rpcData = cmdReq.ValueRO;

                int senderNetId = rpcData.SenderNetworkId;
                var source = recvReq.ValueRO.SourceConnection;
                // An id claimed by the client is replaced by the connection's real NetworkId when
                // the source has one.
                if (source != Entity.Null && EntityManager.HasComponent<NetworkId>(source))
                    senderNetId = EntityManager.GetComponentData<NetworkId>(source).Value;

                if (_debugLogging)
                {
                    UnityEngine.Debug.Log($"[Server] Received PlayerCommandRpc from SenderNetworkId={senderNetId} text='{rpcData.Text}' rpcEntity={rpcEntity.Index}");
                }

                // формируем RPC для каждой подключённой сетью и ставим TargetConnection
                for (int i = 0; i < clients.Length; i++)
                {
                    var target = clients[i];

                    // One entity is queued per target. For example, 4 connections and 2 commands
                    // in an update produce 8 outgoing RPC entities.
                    var sendRpc = ecb.CreateEntity();
                    ecb.AddComponent(sendRpc, new PlayerCommandRpc
                    {
                        SenderNetworkId = senderNetId,
                        Text = rpcData.Text
                    });
                    ecb.AddComponent(sendRpc, new SendRpcCommandRequest { TargetConnection = target });

                    if (_debugLogging)
                    {
                        UnityEngine.Debug.Log($"[Server] Enqueued RPC -> TargetConnection={target.Index} targetNetId={targetNetIds[i]}");
                    }
                }

                // удаляем исходный входящий RPC
                ecb.DestroyEntity(rpcEntity);
            }

            // Playback runs first so the buffer is applied before disposal. The clients array is
            // freed by its using declaration.
            ecb.Playback(EntityManager);
            ecb.Dispose();
            targetNetIds.Dispose();
        }
    }
}
