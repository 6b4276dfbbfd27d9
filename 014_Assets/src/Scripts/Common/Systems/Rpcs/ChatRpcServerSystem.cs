/*
 * Relays chat messages on the server. Each update it takes the connection entities once, then for
 * every received PlayerChatRpc it queues one copy per connection and destroys the incoming
 * request. Each copy carries the sender id, replaced by the source connection's NetworkId when
 * that is available. All entity creation and destruction goes through one temporary command
 * buffer, played back after the loop, because structural changes are not allowed while iterating
 * SystemAPI.Query.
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
    public partial class ChatRpcServerSystem : SystemBase
    {
        [Preserve]
        protected override void OnUpdate()
        {
            var ecb = new EntityCommandBuffer(Allocator.Temp);
            // This snapshot needs only NetworkStreamConnection, so connections that have no
            // NetworkId yet also receive chat.
            using var clients = GetEntityQuery(ComponentType.ReadOnly<NetworkStreamConnection>()).ToEntityArray(Allocator.Temp);

            foreach (var (chat, req, e) in
                     SystemAPI.Query<RefRO<PlayerChatRpc>, RefRO<ReceiveRpcCommandRequest>>().WithEntityAccess())
            {
                var p = chat.ValueRO;

                // 1) ставим корректный senderNetId
                int senderNetId = p.SenderNetworkId; // можно переопределить по SourceConnection
                var source = req.ValueRO.SourceConnection;
                // The client-supplied id is kept only when the source connection is null or lacks
                // a NetworkId. For example, a message claiming id 7 that arrives on a connection
                // with NetworkId 3 is rebroadcast as 3.
                if (source != Entity.Null && EntityManager.HasComponent<NetworkId>(source))
                    senderNetId = EntityManager.GetComponentData<NetworkId>(source).Value;

                bool senderWasIncluded = false;

                // 2) Рассылаем всем подключённым клиентам (включая отправителя)
                for (int i = 0; i < clients.Length; i++)
                {
                    var target = clients[i];
                    // If the source is in the snapshot, the loop already sends the sender its
                    // echo, and the direct send below is skipped.
                    if (target == source) senderWasIncluded = true;

                    var rpc = ecb.CreateEntity();
                    ecb.AddComponent(rpc, new PlayerChatRpc
                    {
                        SenderNetworkId = senderNetId,
                        Nickname = p.Nickname,
                        Message = p.Message
                    });
                    ecb.AddComponent(rpc, new SendRpcCommandRequest { TargetConnection = target });
                }

                // 3) Если отправителя нет в списке клиентов (редкий случай) — шлём ему лично
                if (!senderWasIncluded && source != Entity.Null)
                {
                    var rpc = ecb.CreateEntity();
                    ecb.AddComponent(rpc, new PlayerChatRpc
                    {
                        SenderNetworkId = senderNetId,
                        Nickname = p.Nickname,
                        Message = p.Message
                    });
                    ecb.AddComponent(rpc, new SendRpcCommandRequest { TargetConnection = source });
                }

                // 4) Удаляем исходный RPC на сервере
                ecb.DestroyEntity(e);
            }

            // Queued creates and destroys take effect only here, after iteration has finished.
            ecb.Playback(EntityManager);
            ecb.Dispose();

        }
    }
}
