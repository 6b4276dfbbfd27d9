/*
 * A Netcode-replicated ECS component pairing short text with an entity reference.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Burst;
using DORVILIN.Core.Components;

namespace DORVILIN.Authoring
{
    public struct TextComp : IComponentData
    {
        /// <summary>
        /// Fixed-size storage, so at most 125 UTF-8 bytes of text fit.
        /// </summary>
        [GhostField] public FixedString128Bytes Value;
        
        [GhostField] public Entity TargetEntity;
    }
}
