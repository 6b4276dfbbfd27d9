/*
 * Declares field-less markers for character initialization and input, a customization color, and a
 * local input record with a right-click counter and a left-click hold flag.
 */
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Components
{
    public struct OwnerCharacterInitialized : IComponentData { }
    public struct NonOwnerCharacterInitialized : IComponentData { }
    public struct EnablePlayerInput : IComponentData { }
}

public struct PlayerCustomization : IComponentData
{
    public FixedString32Bytes Color;
}

public struct LocalPlayerInputs : IComponentData
{
    public int RightClickCounter;
    public bool isLeftClickHold;
}
