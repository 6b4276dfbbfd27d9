/*
 * Declares an RPC carrying a user name and customization color, and a component holding a player
 * prefab entity and a character prefab entity.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Components
{
    public struct EntryGameRequest : IRpcCommand
    {
        public FixedString32Bytes UserName;
        public FixedString32Bytes CustomizationColor;
    }

    public struct PlayerPrefab : IComponentData
    {
        public Entity Player;
        public Entity Character;
    }
}
