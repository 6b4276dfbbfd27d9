/*
 * Declares baked lookup data keyed by ActionOverrideEvent. ComponentOverridesStorage holds two
 * BlobMultiHashMap fields: one maps to OverrideKeyState values (a type ID and a flag), and the
 * other maps to OverrideKey values (type ID, version, offset, size and element count).
 * CodeCraftEntityStorage keys the same kinds of records by Entity and bundles the event into each
 * element. CodeCraftDataStorage holds a flat byte array. Components reach each blob through a
 * BlobAssetReference field.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Collections;
using Unity.Entities;
using UnityEngine;
namespace DORVILIN.Mechanics.Components
{
    public struct RelativeAnimationBaseTransform : IComponentData
            {
        public Unity.Transforms.LocalTransform Value;
    }

    public struct RelativeAnimationClipStartPose : IComponentData
            {
        public Draviro.Transforms.TransformQvvs Value;
    }
}
namespace DORVILIN.Mechanics.Components
{
    /// <summary>
    /// BakingType components exist only during baking and are stripped from runtime entities;
    /// CodeCraftAsset below has the same attribute, while CodeCraftDataAsset does not.
    /// </summary>
    [BakingType]
    public struct EntityOverride : IBufferElementData
            {
        public Entity Value;
    }

    /// <summary>
    /// Blob data is read-only once built, and one BlobAssetReference can be shared by many
    /// entities.
    /// </summary>
    public struct Overrides : IComponentData
            {
        public BlobAssetReference<ComponentOverridesStorage> ComponentsStorage;
    }

    public struct ComponentOverridesStorage
            {
        public BlobMultiHashMap<ActionOverrideEvent, OverrideKeyState> OverrideStates;
        public BlobMultiHashMap<ActionOverrideEvent, OverrideKey> Overrides;
    }

    [System.Serializable]
    public struct OverrideKeyState : IOverride, System.IEquatable<OverrideKeyState>
    {
        public uint TypeId;
        public bool ActivState;

        public bool Equals(OverrideKeyState other)
        {
            return TypeId == other.TypeId && ActivState == other.ActivState;
        }

        public override string ToString()
        {
            return "TypeId: " + TypeId.ToString() + ", state key: "+ ActivState.ToString();
        }
    }

    /// <summary>
    /// Equality covers all five fields, so two keys with the same TypeId still differ if their
    /// version, offset, size or count differ.
    /// </summary>
    public struct OverrideKey : IOverride, System.IEquatable<OverrideKey>
    {
        public uint TypeId;
        public uint Version;
        public int DataOffset;
        public int DataSize;
        public int ElementCount;

        public bool Equals(OverrideKey other)
        {
            return TypeId == other.TypeId && Version == other.Version && DataOffset == other.DataOffset && DataSize == other.DataSize && ElementCount == other.ElementCount;
        }
    }

    /// <summary>
    /// Equality compares only Event and ignores OverrideState, so two elements for the same event
    /// with different type IDs or flags count as equal; OverrideKeyElement below follows the same
    /// rule.
    /// </summary>
    public struct OverrideStateElement : System.IEquatable<OverrideStateElement>
    {
        public ActionOverrideEvent Event;
        public OverrideKeyState OverrideState;

        public bool Equals(OverrideStateElement other)
        {
            return other.Event.Equals(Event);
        }
    }

    public struct OverrideKeyElement : System.IEquatable<OverrideKeyElement>
    {
        public ActionOverrideEvent Event;
        public OverrideKey OverrideKey;

        public bool Equals(OverrideKeyElement other)
        {
            return other.Event.Equals(Event);
        }
    }

    public struct CodeCraftEntityStorage
    {
        public BlobMultiHashMap<Entity, OverrideStateElement> OverrideStatesComponents;
        public BlobMultiHashMap<Entity, OverrideKeyElement> OverridesComponents;
    }

    public struct CodeCraftDataStorage
    {
        public BlobArray<byte> AllDatas;
    }

    [BakingType]
    public struct CodeCraftAsset : IComponentData
            {
        public BlobAssetReference<CodeCraftEntityStorage> Storage;
    }

    public struct CodeCraftDataAsset : IComponentData
            {
        public BlobAssetReference<CodeCraftDataStorage> Storage;
    }
}
