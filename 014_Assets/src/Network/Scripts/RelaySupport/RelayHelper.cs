using System.Collections.Generic;
using DORVILIN.Bootstrap;
using DORVILIN.Components;
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.RelaySupport
{
    // The relay join code of the running room, as RelayFrontend hands it to the network world.
    public struct JoinCode : IComponentData
    {
        public FixedString64Bytes Value;
    }

    public static class RelayHelper
    {
        // The join code of the room this client is in; empty when there is none (solo, LAN, hub).
        public static string GetJoinCode()
        {
            var world = NetCodeWorlds.ClientWorld;
            if (world == null || !world.IsCreated) return string.Empty;
            using var query = world.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<JoinCode>());
            return query.IsEmpty ? string.Empty : query.GetSingleton<JoinCode>().Value.ToString();
        }

        // The names of the players present in the room, as replicated to this client.
        public static string[] GetPlayerNames()
        {
            var world = NetCodeWorlds.ClientWorld;
            if (world == null || !world.IsCreated) return new string[0];
            using var query = world.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<FirstPersonPlayer>());
            using var players = query.ToComponentDataArray<FirstPersonPlayer>(Allocator.Temp);
            var names = new List<string>(players.Length);
            foreach (var p in players) names.Add(p.UserName.ToString());
            return names.ToArray();
        }
    }
}
