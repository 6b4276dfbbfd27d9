/*
 * Turns UI chat lines and emote or show-position commands into NetCode RPCs sent from the client
 * world. Each public call first looks up the client world and its single NetworkId. If either is
 * missing, the call does nothing: there is no error and no queueing. Otherwise it creates an
 * entity holding the RPC and a SendRpcCommandRequest, which NetCode's RPC system sends.
 */
using DORVILIN.Bootstrap;
using DORVILIN.Components;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

namespace DORVILIN.RelaySupport
{
    /// <summary>
    /// Member names are sent as text, so renaming a member changes the string the server receives.
    /// </summary>
    public enum PlayerCommandEnum
    {
        Happy,
        Sad,
        Surprised,
        Angry,
        Phone,
        ShowPosition
    }

    // Sends chat lines and emote commands from the UI to the server through the client world.
    public class PlayerMonoCommandSender : MonoBehaviour
    {
        public void SendChat(string nickname, string message)
        {
            if (TryGetClient(out var em, out var id))
                Send(em, new PlayerChatRpc { SenderNetworkId = id, Nickname = nickname, Message = message });
        }

        public void SendCommand(PlayerCommandEnum command)
        {
            // ShowPosition is sent as "SHOWPOS". Every other member becomes "EMOTE:" plus its
            // lowercased name, so Happy gives "EMOTE:happy".
            var text = command == PlayerCommandEnum.ShowPosition ? "SHOWPOS" : "EMOTE:" + command.ToString().ToLowerInvariant();
            if (TryGetClient(out var em, out var id))
                Send(em, new PlayerCommandRpc { SenderNetworkId = id, Text = text });
        }

        static void Send<T>(EntityManager em, T rpc) where T : unmanaged, IRpcCommand
        {
            // The request leaves TargetConnection unset, which on a client sends the RPC to the
            // server.
            var entity = em.CreateEntity();
            em.AddComponentData(entity, rpc);
            em.AddComponentData(entity, new SendRpcCommandRequest());
        }

        static bool TryGetClient(out EntityManager em, out int networkId)
        {
            em = default;
            networkId = 0;
            var world = NetCodeWorlds.ClientWorld;
            if (world == null || !world.IsCreated)
                return false;

            em = world.EntityManager;
            using var query = em.CreateEntityQuery(ComponentType.ReadOnly<NetworkId>());
            // NetworkId exists once the client is connected. With zero entities (not yet
            // connected) or more than one, the send gives up.
            if (query.CalculateEntityCount() != 1)
                return false;

            networkId = query.GetSingleton<NetworkId>().Value;
            return true;
        }
    }
}
