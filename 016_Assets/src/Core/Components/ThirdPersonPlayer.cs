using System;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Components;

/// <summary>
/// A component that makes an entity a ThirdPersonPlayer - the base for any character data an App needs. For instance related to movement, customization etc.
/// </summary>
[Serializable]
[GhostComponent(PrefabType = GhostPrefabType.All, SendTypeOptimization = GhostSendType.AllClients)]
public partial struct ThirdPersonPlayer : IComponentData
{
    /// <summary>
    /// Replicated to every client; resolves there only if the referenced entity is itself a ghost.
    /// </summary>
    [GhostField] public Entity ControlledCharacter;
    [GhostField] public Entity ControlledCamera;
    /// <summary>
    /// Holds at most 29 UTF-8 bytes.
    /// </summary>
    [GhostField] public FixedString32Bytes UserName;
    [GhostField] public FixedString32Bytes CustomizationColor;
}
