/*
 * Each update walks the player entities and skips any whose controlled character is missing, lacks
 * control data, is already initialized, or has no presentation GameObject yet. Ready characters
 * receive the player's customization color and exactly one owner or non-owner marker, so later
 * updates skip them. Changes are queued in a command buffer and played back after the loop,
 * because adding components while iterating the query would change the structure it is reading.
 */
using DORVILIN.Components;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.Hybrid;

namespace DORVILIN.Core.Systems
{
    // Marks each player's character once its presentation object exists, so the owner / non-owner initialization systems pick it up.
    [DisableAutoCreation]
    public partial class CharacterInitializationTagClientSystem : SystemBase
    {
        protected override void OnCreate()
        {
            // The system does not update until at least one FirstPersonPlayer exists.
            RequireForUpdate<FirstPersonPlayer>();
        }

        protected override void OnUpdate()
        {
            // If this world has no presentation system, the null-conditional call below yields
            // null and every character is skipped.
            var presentation = World.GetExistingSystemManaged<GhostPresentationGameObjectSystem>();
            var ecb = new EntityCommandBuffer(Allocator.Temp);
            foreach (var (player, entity) in SystemAPI.Query<RefRO<FirstPersonPlayer>>().WithEntityAccess())
            {
                var character = player.ValueRO.ControlledCharacter;
                if (!EntityManager.Exists(character) || !EntityManager.HasComponent<FirstPersonCharacterControl>(character) ||
                    EntityManager.HasComponent<OwnerCharacterInitialized>(character) || EntityManager.HasComponent<NonOwnerCharacterInitialized>(character) ||
                    presentation?.GetGameObjectForEntity(EntityManager, character) == null)
                    continue;

                ecb.AddComponent(character, new PlayerCustomization { Color = player.ValueRO.CustomizationColor });
                // Ownership is read from the player entity, not the character; a player whose
                // GhostOwnerIsLocal is present but disabled counts as non-owner.
                if (EntityManager.HasComponent<GhostOwnerIsLocal>(entity) && EntityManager.IsComponentEnabled<GhostOwnerIsLocal>(entity))
                    ecb.AddComponent<OwnerCharacterInitialized>(character);
                else
                    ecb.AddComponent<NonOwnerCharacterInitialized>(character);
            }
            ecb.Playback(EntityManager);
        }
    }
}
