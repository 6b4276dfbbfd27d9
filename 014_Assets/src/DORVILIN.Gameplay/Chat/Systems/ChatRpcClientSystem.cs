/*
 * Client-side system that turns each received chat RPC entity into a ChatEvents message callback,
 * converting the fixed-size nickname and message to managed strings. RPC entities are queued for
 * destruction in a temporary command buffer and removed only after the query loop ends.
 */
using DORVILIN.Chat;
using DORVILIN.Components;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Core.Systems
{
    [DisableAutoCreation]
    public partial class ChatRpcClientSystem : SystemBase
    {
        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            EntityCommandBuffer ecb = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);

            foreach (var (chatRpc, rpcEntity) in
                     SystemAPI.Query<RefRO<PlayerChatRpc>>()
                         .WithAll<ReceiveRpcCommandRequest>()
                         .WithEntityAccess())
            {
                var payload = chatRpc.ValueRO;

                // Raise a typed C# event
                ChatEvents.RaiseMessageReceived(
                    payload.SenderNetworkId,
                    payload.Nickname.ToString(),
                    payload.Message.ToString());

                // Deferred because structural changes cannot be made while iterating the query.
                ecb.DestroyEntity(rpcEntity);
            }

            ecb.Playback(EntityManager);
            ecb.Dispose();
        }
    }
}
