/*
 * Client-side system that routes each received player command RPC to the presentation GameObject
 * of the player ghost owned by the sender. For every RPC it scans ghosts that have GhostOwner and
 * FirstPersonCharacterControl and compares each owner's NetworkId with SenderNetworkId. On the
 * first match it asks GhostPresentationGameObjectSystem for the linked GameObject and passes the
 * text to its PlayerCustomizationApplier. Every processed RPC is queued for destruction in a
 * command buffer, whether or not it was delivered.
 */
using DORVILIN.Components;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.Hybrid;
using UnityEngine;

namespace DORVILIN.Core.Systems
{
    [DisableAutoCreation]
    public partial class MonoSentRpcClientSystem : SystemBase
    {
        /// <summary>
        /// Off by default. When set, each step is logged, and a missing owner, GameObject or
        /// applier raises a warning instead of being skipped silently.
        /// </summary>
        private bool _debugLogging = false;


        [UnityEngine.Scripting.Preserve]
        protected override void OnUpdate()
        {
            EntityCommandBuffer ecb = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);

            // Looked up once per update and reused for every RPC in the loop.
            var gameObjectSystem = World.GetExistingSystemManaged<GhostPresentationGameObjectSystem>();

            foreach (var (commandRpc, rpcEntity) in
                     SystemAPI.Query<RefRO<PlayerCommandRpc>>()
                         .WithAll<ReceiveRpcCommandRequest>()
                         .WithEntityAccess())
            {
                var payload = commandRpc.ValueRO;

                if (_debugLogging)
                    Debug.Log(
                        $"[Client] Got PlayerCommandRpc SenderNetworkId={payload.SenderNetworkId} Text='{payload.Text.ToString()}' rpcEntity={rpcEntity.Index}");

                bool found = false;
                // The nested query runs once per RPC, so the cost grows with RPC count times
                // player ghosts.
                foreach (var (ghostOwner, ghost, ghostEntity) in
                         SystemAPI.Query<RefRO<GhostOwner>, RefRO<FirstPersonCharacterControl>>().WithEntityAccess())
                {
                    var owner = ghostOwner.ValueRO;

                    if (owner.NetworkId == payload.SenderNetworkId)
                    {
                        if (_debugLogging)
                            Debug.Log(
                                $"[Client] Found matching GhostOwner entity {ghostEntity.Index} for NetworkId={owner.NetworkId}");

                        found = true;
                        // The three not-found cases (no owner, no GameObject, no applier) only
                        // skip delivery.
                        var go = gameObjectSystem.GetGameObjectForEntity(EntityManager, ghostEntity);
                        if (go != null)
                        {
                            var applier = go.GetComponent<PlayerCustomizationApplier>();
                            if (applier != null)
                            {
                                applier.MessageGot(payload.Text);
                                if (_debugLogging)
                                    Debug.Log($"[Client] Delivered message to GameObject '{go.name}'");
                            }
                            else
                            {
                                if (_debugLogging)
                                    Debug.LogWarning(
                                        $"[Client] Presentation GameObject has no PlayerCustomizationApplier: {go.name}");
                            }
                        }
                        else
                        {
                            if (_debugLogging)
                                Debug.LogWarning(
                                    $"[Client] No presentation GameObject for entity {ghostEntity.Index}");
                        }

                        // Stops at the first matching ghost, so any further ghosts with the same
                        // owner never get the message.
                        break;
                    }
                }

                if (!found)
                {
                    if (_debugLogging)
                        Debug.LogWarning($"[Client] No GhostOwner found for SenderNetworkId={payload.SenderNetworkId}");
                }

                // Destroy the RPC entity to prevent repeated processing
                ecb.DestroyEntity(rpcEntity);
            }

            // Unmatched RPCs are destroyed too, so their message is dropped rather than retried on
            // a later update.
            ecb.Playback(EntityManager);
            ecb.Dispose();
        }
    }
}
