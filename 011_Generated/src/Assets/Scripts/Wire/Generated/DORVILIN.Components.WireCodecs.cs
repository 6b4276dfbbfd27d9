/*
 * Converts a fixed set of ECS component types between their in-memory structs and a packed byte
 * layout, keyed by a 32-bit type id. Switch tables over the same 24 ids give each type's world,
 * its state-only, network and motion flags, its ComponentType and its layout version. Serialize
 * packs each struct field at a fixed byte offset. ValidatePayload and Deserialize check sizes and
 * the bool and text bytes before anything is decoded. Enqueue joins these steps: it validates a
 * WireRecord inside a storage block, decodes it and queues an add or set on an EntityCommandBuffer
 * for one entity.
 */
using System;
using Unity.Entities;
using DORVILIN.Core.Components;
using DORVILIN.Core.Components.Network;
using DORVILIN.Editor.Attributes;
using DORVILIN.Mechanics.Components;
using DORVILIN.Mechanics.Components.Network;
using DORVILIN.Serialization.Wire;
using Unity.Collections;
using Unity.Mathematics;

#pragma warning disable 0162, 0219
namespace DORVILIN.Serialization.Wire.Generated
{
    /// <summary>
    /// Every member is static and reads only its arguments and constant tables, so the class holds
    /// no state. Calls need no set order, because Enqueue runs its own validation before it
    /// decodes.
    /// </summary>
    public static class ComponentCodecs
    {
        /// <summary>
        /// Always true, because every table below is a switch over constants and needs no setup.
        /// </summary>
        public static bool IsReady => true;
        public static string HistoryFingerprint => "H2umQG1eX05e/DwOmWfFCsJNh32tbd4+HZnGraujKmo=";
        /// <summary>
        /// True only for PhysicsWaypointElement, PhysicsWaypointFollower and
        /// MaterialSwitcherCounter. For these, Enqueue queues SetComponent or SetBuffer instead of
        /// AddComponent or AddBuffer. On playback an EntityCommandBuffer set needs the entity to
        /// already carry the component.
        /// </summary>
        public static bool IsNetworkComponent(uint id)
        {
            switch (id)
            {
                case 536175717u: // PhysicsWaypointElement
                case 4234966632u: // PhysicsWaypointFollower
                case 4236587760u: // MaterialSwitcherCounter
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps each known id to the world it belongs to. Sixteen ids map to Server, two to Client
        /// (PointerHintState and UiPanelState) and six to Both, and every state-only id still has a
        /// world.
        /// </summary>
        public static DORVILINComponentWorld GetWorld(uint id)
        {
            switch (id)
            {
                case 124255568u: // RotateToPosition
                    return DORVILINComponentWorld.Server;
                case 469756040u: // CurrentEulerData
                    return DORVILINComponentWorld.Server;
                case 536175717u: // PhysicsWaypointElement
                    return DORVILINComponentWorld.Both;
                case 630800112u: // PickUpSettings
                    return DORVILINComponentWorld.Server;
                case 791726407u: // WaypointIndex
                    return DORVILINComponentWorld.Server;
                case 794868028u: // WaypointBuffer
                    return DORVILINComponentWorld.Server;
                case 1049757317u: // RotateWaypointTag
                    return DORVILINComponentWorld.Server;
                case 1085681521u: // ObjectIdentity
                    return DORVILINComponentWorld.Server;
                case 1286434438u: // PointerHintState
                    return DORVILINComponentWorld.Client;
                case 1428546927u: // TriggerGraphRule
                    return DORVILINComponentWorld.Server;
                case 1459842060u: // CursorTriggerRule
                    return DORVILINComponentWorld.Both;
                case 1879717005u: // MoveAlongVectorData
                    return DORVILINComponentWorld.Server;
                case 1889181775u: // UiPanelState
                    return DORVILINComponentWorld.Client;
                case 1896179554u: // RaycastData
                    return DORVILINComponentWorld.Server;
                case 1899374720u: // RotateAroundAxis
                    return DORVILINComponentWorld.Server;
                case 2110117815u: // NetworkObjectIdentity
                    return DORVILINComponentWorld.Both;
                case 2206399068u: // RayInteractable
                    return DORVILINComponentWorld.Server;
                case 2441675021u: // RotateToEuler
                    return DORVILINComponentWorld.Server;
                case 2807725849u: // RotateAroundPoint
                    return DORVILINComponentWorld.Server;
                case 3306237143u: // WaypointFollower
                    return DORVILINComponentWorld.Server;
                case 3471484083u: // MovingPlatformTag
                    return DORVILINComponentWorld.Both;
                case 3514418345u: // GrabbableTag
                    return DORVILINComponentWorld.Server;
                case 4234966632u: // PhysicsWaypointFollower
                    return DORVILINComponentWorld.Both;
                case 4236587760u: // MaterialSwitcherCounter
                    return DORVILINComponentWorld.Both;
            }
            // Any id not listed falls through to None, and that includes the 0 that GetTypeId
            // returns for an unknown type.
            return DORVILINComponentWorld.None;
        }

        /// <summary>
        /// These six ids have no wire layout. GetLayout returns StateOnly for them before it fills
        /// any size, and Serialize and Deserialize reach StateOnly through their default branch.
        /// They still get a world, a ComponentType and a version from the other tables.
        /// </summary>
        public static bool IsStateOnly(uint id)
        {
            switch (id)
            {
                case 469756040u: // CurrentEulerData
                case 791726407u: // WaypointIndex
                case 1049757317u: // RotateWaypointTag
                case 1896179554u: // RaycastData
                case 3471484083u: // MovingPlatformTag
                case 3514418345u: // GrabbableTag
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Calls EntityManager.CompleteDependencyBeforeRW for the matching type. That waits for
        /// scheduled jobs that use the type, so the main thread can then read or write it. The
        /// state-only types are covered too. An unknown id does nothing and raises no error.
        /// </summary>
        public static void CompleteWriteDependency(uint id, EntityManager manager)
        {
            switch (id)
            {
                case 124255568u: // RotateToPosition
                    manager.CompleteDependencyBeforeRW<RotateToPosition>();
                    break;
                case 469756040u: // CurrentEulerData
                    manager.CompleteDependencyBeforeRW<CurrentEulerData>();
                    break;
                case 536175717u: // PhysicsWaypointElement
                    manager.CompleteDependencyBeforeRW<PhysicsWaypointElement>();
                    break;
                case 630800112u: // PickUpSettings
                    manager.CompleteDependencyBeforeRW<PickUpSettings>();
                    break;
                case 791726407u: // WaypointIndex
                    manager.CompleteDependencyBeforeRW<WaypointIndex>();
                    break;
                case 794868028u: // WaypointBuffer
                    manager.CompleteDependencyBeforeRW<WaypointBuffer>();
                    break;
                case 1049757317u: // RotateWaypointTag
                    manager.CompleteDependencyBeforeRW<RotateWaypointTag>();
                    break;
                case 1085681521u: // ObjectIdentity
                    manager.CompleteDependencyBeforeRW<ObjectIdentity>();
                    break;
                case 1286434438u: // PointerHintState
                    manager.CompleteDependencyBeforeRW<PointerHintState>();
                    break;
                case 1428546927u: // TriggerGraphRule
                    manager.CompleteDependencyBeforeRW<TriggerGraphRule>();
                    break;
                case 1459842060u: // CursorTriggerRule
                    manager.CompleteDependencyBeforeRW<CursorTriggerRule>();
                    break;
                case 1879717005u: // MoveAlongVectorData
                    manager.CompleteDependencyBeforeRW<MoveAlongVectorData>();
                    break;
                case 1889181775u: // UiPanelState
                    manager.CompleteDependencyBeforeRW<UiPanelState>();
                    break;
                case 1896179554u: // RaycastData
                    manager.CompleteDependencyBeforeRW<RaycastData>();
                    break;
                case 1899374720u: // RotateAroundAxis
                    manager.CompleteDependencyBeforeRW<RotateAroundAxis>();
                    break;
                case 2110117815u: // NetworkObjectIdentity
                    manager.CompleteDependencyBeforeRW<NetworkObjectIdentity>();
                    break;
                case 2206399068u: // RayInteractable
                    manager.CompleteDependencyBeforeRW<RayInteractable>();
                    break;
                case 2441675021u: // RotateToEuler
                    manager.CompleteDependencyBeforeRW<RotateToEuler>();
                    break;
                case 2807725849u: // RotateAroundPoint
                    manager.CompleteDependencyBeforeRW<RotateAroundPoint>();
                    break;
                case 3306237143u: // WaypointFollower
                    manager.CompleteDependencyBeforeRW<WaypointFollower>();
                    break;
                case 3471484083u: // MovingPlatformTag
                    manager.CompleteDependencyBeforeRW<MovingPlatformTag>();
                    break;
                case 3514418345u: // GrabbableTag
                    manager.CompleteDependencyBeforeRW<GrabbableTag>();
                    break;
                case 4234966632u: // PhysicsWaypointFollower
                    manager.CompleteDependencyBeforeRW<PhysicsWaypointFollower>();
                    break;
                case 4236587760u: // MaterialSwitcherCounter
                    manager.CompleteDependencyBeforeRW<MaterialSwitcherCounter>();
                    break;
            }
        }

        /// <summary>
        /// Returns a read-write ComponentType for every known id, including the state-only types
        /// and the four buffer element types.
        /// </summary>
        public static ComponentType GetComponentType(uint id)
        {
            switch (id)
            {
                case 124255568u: // RotateToPosition
                    return ComponentType.ReadWrite<RotateToPosition>();
                case 469756040u: // CurrentEulerData
                    return ComponentType.ReadWrite<CurrentEulerData>();
                case 536175717u: // PhysicsWaypointElement
                    return ComponentType.ReadWrite<PhysicsWaypointElement>();
                case 630800112u: // PickUpSettings
                    return ComponentType.ReadWrite<PickUpSettings>();
                case 791726407u: // WaypointIndex
                    return ComponentType.ReadWrite<WaypointIndex>();
                case 794868028u: // WaypointBuffer
                    return ComponentType.ReadWrite<WaypointBuffer>();
                case 1049757317u: // RotateWaypointTag
                    return ComponentType.ReadWrite<RotateWaypointTag>();
                case 1085681521u: // ObjectIdentity
                    return ComponentType.ReadWrite<ObjectIdentity>();
                case 1286434438u: // PointerHintState
                    return ComponentType.ReadWrite<PointerHintState>();
                case 1428546927u: // TriggerGraphRule
                    return ComponentType.ReadWrite<TriggerGraphRule>();
                case 1459842060u: // CursorTriggerRule
                    return ComponentType.ReadWrite<CursorTriggerRule>();
                case 1879717005u: // MoveAlongVectorData
                    return ComponentType.ReadWrite<MoveAlongVectorData>();
                case 1889181775u: // UiPanelState
                    return ComponentType.ReadWrite<UiPanelState>();
                case 1896179554u: // RaycastData
                    return ComponentType.ReadWrite<RaycastData>();
                case 1899374720u: // RotateAroundAxis
                    return ComponentType.ReadWrite<RotateAroundAxis>();
                case 2110117815u: // NetworkObjectIdentity
                    return ComponentType.ReadWrite<NetworkObjectIdentity>();
                case 2206399068u: // RayInteractable
                    return ComponentType.ReadWrite<RayInteractable>();
                case 2441675021u: // RotateToEuler
                    return ComponentType.ReadWrite<RotateToEuler>();
                case 2807725849u: // RotateAroundPoint
                    return ComponentType.ReadWrite<RotateAroundPoint>();
                case 3306237143u: // WaypointFollower
                    return ComponentType.ReadWrite<WaypointFollower>();
                case 3471484083u: // MovingPlatformTag
                    return ComponentType.ReadWrite<MovingPlatformTag>();
                case 3514418345u: // GrabbableTag
                    return ComponentType.ReadWrite<GrabbableTag>();
                case 4234966632u: // PhysicsWaypointFollower
                    return ComponentType.ReadWrite<PhysicsWaypointFollower>();
                case 4236587760u: // MaterialSwitcherCounter
                    return ComponentType.ReadWrite<MaterialSwitcherCounter>();
            }
            // An unknown id gives the default ComponentType value rather than throwing, so a miss
            // shows up only as that default.
            return default;
        }

        /// <summary>
        /// Works the other way from the id tables: T is compared against each known struct in turn
        /// and the first match gives the id. For T = WaypointFollower the test against
        /// WaypointFollower matches and 3306237143 is returned.
        /// </summary>
        public static uint GetTypeId<T>()
            where T : unmanaged
        {
            if (typeof(T) == typeof(RotateToPosition)) return 124255568u;
            if (typeof(T) == typeof(CurrentEulerData)) return 469756040u;
            if (typeof(T) == typeof(PhysicsWaypointElement)) return 536175717u;
            if (typeof(T) == typeof(PickUpSettings)) return 630800112u;
            if (typeof(T) == typeof(WaypointIndex)) return 791726407u;
            if (typeof(T) == typeof(WaypointBuffer)) return 794868028u;
            if (typeof(T) == typeof(RotateWaypointTag)) return 1049757317u;
            if (typeof(T) == typeof(ObjectIdentity)) return 1085681521u;
            if (typeof(T) == typeof(PointerHintState)) return 1286434438u;
            if (typeof(T) == typeof(TriggerGraphRule)) return 1428546927u;
            if (typeof(T) == typeof(CursorTriggerRule)) return 1459842060u;
            if (typeof(T) == typeof(MoveAlongVectorData)) return 1879717005u;
            if (typeof(T) == typeof(UiPanelState)) return 1889181775u;
            if (typeof(T) == typeof(RaycastData)) return 1896179554u;
            if (typeof(T) == typeof(RotateAroundAxis)) return 1899374720u;
            if (typeof(T) == typeof(NetworkObjectIdentity)) return 2110117815u;
            if (typeof(T) == typeof(RayInteractable)) return 2206399068u;
            if (typeof(T) == typeof(RotateToEuler)) return 2441675021u;
            if (typeof(T) == typeof(RotateAroundPoint)) return 2807725849u;
            if (typeof(T) == typeof(WaypointFollower)) return 3306237143u;
            if (typeof(T) == typeof(MovingPlatformTag)) return 3471484083u;
            if (typeof(T) == typeof(GrabbableTag)) return 3514418345u;
            if (typeof(T) == typeof(PhysicsWaypointFollower)) return 4234966632u;
            if (typeof(T) == typeof(MaterialSwitcherCounter)) return 4236587760u;
            // With no match the result is 0, which no switch in this class lists. Serialize and
            // Deserialize then return ComponentUnknown, and GetWorld returns None.
            return 0;
        }

        /// <summary>
        /// Describes one type's wire element. wireSize is the packed byte count per element for the
        /// given version, nativeSize is the sizeof of the struct, and buffer says whether a record
        /// may hold more than one element. Only version 1 has a layout for any type.
        /// </summary>
        public static unsafe CodecResult GetLayout(uint id, uint version, out int wireSize, out int nativeSize, out bool buffer)
        {
            // The outs are zeroed first, so every early return leaves defined values. State-only
            // and unknown ids return with all three still at 0 or false.
            wireSize = 0;
            nativeSize = 0;
            buffer = false;
            switch (id)
            {
                // For a known type with a version other than 1, nativeSize and buffer are already
                // set when VersionUnsupported returns, but wireSize stays 0.
                case 124255568u:
                    nativeSize = sizeof(RotateToPosition);
                    buffer = false;
                    // 18 bytes: one float at 0, two bool bytes at 4 and 5, then the three
                    // TargetPos floats at 6, 10 and 14, with no padding.
                    if (version == 1) { wireSize = 18; break; }
                    return CodecResult.VersionUnsupported;
                case 469756040u:
                    return CodecResult.StateOnly;
                // A buffer element type, so a record may carry any count of these 12-byte
                // elements, one float3 each. The other buffer types are WaypointBuffer,
                // TriggerGraphRule and CursorTriggerRule.
                case 536175717u:
                    nativeSize = sizeof(PhysicsWaypointElement);
                    buffer = true;
                    if (version == 1) { wireSize = 12; break; }
                    return CodecResult.VersionUnsupported;
                case 630800112u:
                    nativeSize = sizeof(PickUpSettings);
                    buffer = false;
                    if (version == 1) { wireSize = 28; break; }
                    return CodecResult.VersionUnsupported;
                case 791726407u:
                    return CodecResult.StateOnly;
                case 794868028u:
                    nativeSize = sizeof(WaypointBuffer);
                    buffer = true;
                    if (version == 1) { wireSize = 12; break; }
                    return CodecResult.VersionUnsupported;
                case 1049757317u:
                    return CodecResult.StateOnly;
                case 1085681521u:
                    nativeSize = sizeof(ObjectIdentity);
                    buffer = false;
                    if (version == 1) { wireSize = 4; break; }
                    return CodecResult.VersionUnsupported;
                case 1286434438u:
                    nativeSize = sizeof(PointerHintState);
                    buffer = false;
                    // 136 bytes: an 8-byte float2, then the 128 raw bytes of a
                    // FixedString128Bytes.
                    if (version == 1) { wireSize = 136; break; }
                    return CodecResult.VersionUnsupported;
                case 1428546927u:
                    nativeSize = sizeof(TriggerGraphRule);
                    buffer = true;
                    if (version == 1) { wireSize = 22; break; }
                    return CodecResult.VersionUnsupported;
                case 1459842060u:
                    nativeSize = sizeof(CursorTriggerRule);
                    buffer = true;
                    if (version == 1) { wireSize = 10; break; }
                    return CodecResult.VersionUnsupported;
                case 1879717005u:
                    nativeSize = sizeof(MoveAlongVectorData);
                    buffer = false;
                    if (version == 1) { wireSize = 24; break; }
                    return CodecResult.VersionUnsupported;
                case 1889181775u:
                    nativeSize = sizeof(UiPanelState);
                    buffer = false;
                    if (version == 1) { wireSize = 148; break; }
                    return CodecResult.VersionUnsupported;
                case 1896179554u:
                    return CodecResult.StateOnly;
                case 1899374720u:
                    nativeSize = sizeof(RotateAroundAxis);
                    buffer = false;
                    if (version == 1) { wireSize = 16; break; }
                    return CodecResult.VersionUnsupported;
                case 2110117815u:
                    nativeSize = sizeof(NetworkObjectIdentity);
                    buffer = false;
                    // 33 bytes: one byte for GhostType, then the 32 raw bytes of a
                    // FixedString32Bytes.
                    if (version == 1) { wireSize = 33; break; }
                    return CodecResult.VersionUnsupported;
                case 2206399068u:
                    nativeSize = sizeof(RayInteractable);
                    buffer = false;
                    if (version == 1) { wireSize = 8; break; }
                    return CodecResult.VersionUnsupported;
                case 2441675021u:
                    nativeSize = sizeof(RotateToEuler);
                    buffer = false;
                    if (version == 1) { wireSize = 28; break; }
                    return CodecResult.VersionUnsupported;
                case 2807725849u:
                    nativeSize = sizeof(RotateAroundPoint);
                    buffer = false;
                    if (version == 1) { wireSize = 36; break; }
                    return CodecResult.VersionUnsupported;
                case 3306237143u:
                    nativeSize = sizeof(WaypointFollower);
                    buffer = false;
                    // 9 bytes with no padding: a float, one bool byte, then a float starting at
                    // offset 5.
                    if (version == 1) { wireSize = 9; break; }
                    return CodecResult.VersionUnsupported;
                case 3471484083u:
                    return CodecResult.StateOnly;
                case 3514418345u:
                    return CodecResult.StateOnly;
                case 4234966632u:
                    nativeSize = sizeof(PhysicsWaypointFollower);
                    buffer = false;
                    if (version == 1) { wireSize = 13; break; }
                    return CodecResult.VersionUnsupported;
                case 4236587760u:
                    nativeSize = sizeof(MaterialSwitcherCounter);
                    buffer = false;
                    if (version == 1) { wireSize = 12; break; }
                    return CodecResult.VersionUnsupported;
                // Any id outside the 24 known ones is reported as ComponentUnknown, with all outs
                // left at zero.
                default:
                    return CodecResult.ComponentUnknown;
            }
            // Reached only through a break, which means a known id that is not state-only, at
            // version 1.
            return CodecResult.Ok;
        }

        /// <summary>
        /// Every known id is at version 1, and 0 means the id is unknown. Serialize takes no
        /// version argument and writes the version 1 layout, which matches the 1 returned here.
        /// </summary>
        public static uint CurrentVersion(uint id)
        {
            switch (id)
            {
                case 124255568u: // RotateToPosition
                    return 1;
                case 469756040u: // CurrentEulerData
                    return 1;
                case 536175717u: // PhysicsWaypointElement
                    return 1;
                case 630800112u: // PickUpSettings
                    return 1;
                case 791726407u: // WaypointIndex
                    return 1;
                case 794868028u: // WaypointBuffer
                    return 1;
                case 1049757317u: // RotateWaypointTag
                    return 1;
                case 1085681521u: // ObjectIdentity
                    return 1;
                case 1286434438u: // PointerHintState
                    return 1;
                case 1428546927u: // TriggerGraphRule
                    return 1;
                case 1459842060u: // CursorTriggerRule
                    return 1;
                case 1879717005u: // MoveAlongVectorData
                    return 1;
                case 1889181775u: // UiPanelState
                    return 1;
                case 1896179554u: // RaycastData
                    return 1;
                case 1899374720u: // RotateAroundAxis
                    return 1;
                case 2110117815u: // NetworkObjectIdentity
                    return 1;
                case 2206399068u: // RayInteractable
                    return 1;
                case 2441675021u: // RotateToEuler
                    return 1;
                case 2807725849u: // RotateAroundPoint
                    return 1;
                case 3306237143u: // WaypointFollower
                    return 1;
                case 3471484083u: // MovingPlatformTag
                    return 1;
                case 3514418345u: // GrabbableTag
                    return 1;
                case 4234966632u: // PhysicsWaypointFollower
                    return 1;
                case 4236587760u: // MaterialSwitcherCounter
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Nine ids, mixing layouts: the set includes the buffer type WaypointBuffer and the
        /// state-only RotateWaypointTag. It shares no id with IsPhysicsMotion.
        /// </summary>
        public static bool IsTransformMotion(uint id)
        {
            switch (id)
            {
                case 124255568u: // RotateToPosition
                case 630800112u: // PickUpSettings
                case 794868028u: // WaypointBuffer
                case 1049757317u: // RotateWaypointTag
                case 1879717005u: // MoveAlongVectorData
                case 1899374720u: // RotateAroundAxis
                case 2441675021u: // RotateToEuler
                case 2807725849u: // RotateAroundPoint
                case 3306237143u: // WaypointFollower
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the two physics waypoint ids. Both are also in IsNetworkComponent and map to Both
        /// in GetWorld.
        /// </summary>
        public static bool IsPhysicsMotion(uint id)
        {
            switch (id)
            {
                case 536175717u: // PhysicsWaypointElement
                case 4234966632u: // PhysicsWaypointFollower
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Typed entry point for writing count structs of T. It turns count into a source byte
        /// length and hands off to the id-based Serialize, which runs the size checks.
        /// </summary>
        public static unsafe CodecResult Serialize<T>(T* source, int count, byte* destination, int length) where T : unmanaged
        {
            // Multiplying in long stops the byte count from wrapping. With sizeof(T) = 16 and
            // count = 200,000,000 the product is 3.2 billion, above int.MaxValue, so
            // LayoutMismatch is returned instead of a negative length.
            if (count < 0 || (long)count * sizeof(T) > int.MaxValue) return CodecResult.LayoutMismatch;
            // If T has no id, GetTypeId gives 0 and the call ends with ComponentUnknown. If T is
            // state-only, the call ends with StateOnly.
            return Serialize(GetTypeId<T>(), source, count * sizeof(T), destination, length, count);
        }

        /// <summary>
        /// Typed entry point for reading. version selects the layout, length is the number of bytes
        /// available at source, and count is how many T values destination holds.
        /// </summary>
        public static unsafe CodecResult Deserialize<T>(uint version, byte* source, int length, T* destination, int count) where T : unmanaged
        {
            if (count < 0 || (long)count * sizeof(T) > int.MaxValue) return CodecResult.LayoutMismatch;
            // Only the destination byte size is worked out here. Inside Deserialize, both lengths
            // and the count are passed to WirePrimitives.Validate.
            return Deserialize(GetTypeId<T>(), version, source, length, destination, count * sizeof(T), count);
        }

        /// <summary>
        /// Decodes a record that lives inside a larger storage block. The record supplies the type
        /// id, version, offset, byte length and element count.
        /// </summary>
        public static unsafe CodecResult DeserializeRecord(in WireRecord record, byte* storage, int storageLength, void* destination, int destinationLength)
        {
            // Rejects a record that IsInside reports as not lying within storageLength. It also
            // rejects a null storage pointer paired with a nonzero length. A null pointer with
            // length 0 passes this test.
            if (!record.IsInside(storageLength) || (storage == null && storageLength != 0)) return CodecResult.LayoutMismatch;
            // ValidatePayload is not called here. For the seven types that have bool or
            // fixed-string bytes, Deserialize repeats those value checks itself.
            return Deserialize(record.TypeId, record.Version, storage + record.Offset, record.ByteLength, destination, destinationLength, record.ElementCount);
        }

        /// <summary>
        /// Applies the same bounds test as DeserializeRecord, then runs ValidatePayload on the
        /// record's slice of storage without writing anything.
        /// </summary>
        public static unsafe CodecResult ValidateRecord(in WireRecord record, byte* storage, int storageLength)
        {
            if (!record.IsInside(storageLength) || (storage == null && storageLength != 0)) return CodecResult.LayoutMismatch;
            return ValidatePayload(record.TypeId, record.Version, storage + record.Offset, record.ByteLength, record.ElementCount);
        }

        /// <summary>
        /// Checks a payload without decoding it, in three steps: the layout, then the exact size,
        /// then the bytes that have a limited range.
        /// </summary>
        public static unsafe CodecResult ValidatePayload(uint id, uint version, byte* source, int length, int count)
        {
            // Any layout result other than Ok is passed back unchanged: StateOnly,
            // VersionUnsupported or ComponentUnknown.
            CodecResult result = GetLayout(id, version, out var wireSize, out var nativeSize, out var buffer);
            if (result != CodecResult.Ok) return result;
            // A non-buffer type must have count exactly 1, and length must equal count times
            // wireSize with no slack. A TriggerGraphRule record with count 3 needs a length of 66,
            // so 65 or 67 fails. The products are taken in long so they cannot wrap. A
            // count-times-nativeSize total above int.MaxValue is refused. A zero length with a
            // null source passes, and so does a buffer count of 0.
            if (count < 0 || (!buffer && count != 1) || length < 0 || (long)count * wireSize != length || (long)count * nativeSize > int.MaxValue || (length != 0 && source == null)) return CodecResult.LayoutMismatch;
            // Only seven types have bytes whose values are checked; every other type passes on
            // size alone.
            switch (id)
            {
                // GetLayout has already refused every version other than 1, so these version
                // guards never end a case early.
                case 124255568u:
                    if (version != 1) break;
                    // Each bool byte must be 0 or 1. For element i these are source[i*18+4] and
                    // source[i*18+5], so with count 1 a value of 2 at offset 4 returns
                    // InvalidValue.
                    for (int i = 0; i < count; i++) { byte* b = source + i * 18; if (b[4] > 1) return CodecResult.InvalidValue; if (b[5] > 1) return CodecResult.InvalidValue; }
                    break;
                case 1286434438u:
                    if (version != 1) break;
                    // The text starts after the 8-byte float2, and IsValidFixedString checks the
                    // 128 bytes at that offset for each element.
                    for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*136 + 8, 128)) return CodecResult.InvalidValue;
                    break;
                case 1428546927u:
                    if (version != 1) break;
                    // The Teleport byte is the last of each 22-byte element, so with three
                    // elements the checked offsets are 21, 43 and 65.
                    for (int i = 0; i < count; i++) { if (source[i*22+21] > 1) return CodecResult.InvalidValue; }
                    break;
                case 1889181775u:
                    if (version != 1) break;
                    for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*148 + 8, 128)) return CodecResult.InvalidValue;
                    break;
                case 2110117815u:
                    if (version != 1) break;
                    // The name starts at byte 1 of each 33-byte element, right after the GhostType
                    // byte.
                    for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*33 + 1, 32)) return CodecResult.InvalidValue;
                    break;
                case 3306237143u:
                    if (version != 1) break;
                    // The bool byte sits at offset 4, between the two floats.
                    for (int i = 0; i < count; i++) { if (source[i*9+4] > 1) return CodecResult.InvalidValue; }
                    break;
                case 4234966632u:
                    if (version != 1) break;
                    // The Loop byte follows the 4-byte Index at offset 4 of each 13-byte element.
                    for (int i = 0; i < count; i++) { if (source[i*13+4] > 1) return CodecResult.InvalidValue; }
                    break;
            }
            // Ok here means the size matched exactly and every range-checked byte passed.
            return CodecResult.Ok;
        }

        /// <summary>
        /// Packs count structs from source into destination, with element i starting at i times the
        /// wire size. There is no version argument, so the version 1 layout is always written.
        /// Before anything is written, WirePrimitives.Validate receives the native size, the wire
        /// size and whether the type is a buffer.
        /// </summary>
        public static unsafe CodecResult Serialize(uint id, void* source, int sourceLength, byte* destination, int destinationLength, int count)
        {
            switch (id)
            {
                case 124255568u:
                {
                    // Whatever Validate reports is returned before any byte is written, so a
                    // failed size check leaves destination unchanged.
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(RotateToPosition), 18, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (RotateToPosition*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 18;
                        // Each bool becomes a single 0 or 1 byte. The floats go through WriteFloat
                        // at offsets 0, 6, 10 and 14, packed with no padding.
                        WirePrimitives.WriteFloat(b, value.RotationSpeed); b[4] = value.ShoodStopOnRotationComplete ? (byte)1 : (byte)0; b[5] = value.SmoothRotation ? (byte)1 : (byte)0; WirePrimitives.WriteFloat(b + 6, value.TargetPos.x); WirePrimitives.WriteFloat(b + 10, value.TargetPos.y); WirePrimitives.WriteFloat(b + 14, value.TargetPos.z);
                    }
                    break;
                }
                case 536175717u:
                {
                    // The last argument is true for the four buffer element types and false for
                    // the rest, matching the buffer flag in GetLayout.
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(PhysicsWaypointElement), 12, true);
                    if (result != CodecResult.Ok) return result;
                    var items = (PhysicsWaypointElement*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 12;
                        WirePrimitives.WriteFloat(b, value.Position.x); WirePrimitives.WriteFloat(b + 4, value.Position.y); WirePrimitives.WriteFloat(b + 8, value.Position.z);
                    }
                    break;
                }
                case 630800112u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(PickUpSettings), 28, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (PickUpSettings*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 28;
                        // Seven floats in field order: BoundsCenter from offset 0, BoundsExtents
                        // from 12 and SurfaceOffset at 24.
                        WirePrimitives.WriteFloat(b, value.BoundsCenter.x); WirePrimitives.WriteFloat(b + 4, value.BoundsCenter.y); WirePrimitives.WriteFloat(b + 8, value.BoundsCenter.z); WirePrimitives.WriteFloat(b + 12, value.BoundsExtents.x); WirePrimitives.WriteFloat(b + 16, value.BoundsExtents.y); WirePrimitives.WriteFloat(b + 20, value.BoundsExtents.z); WirePrimitives.WriteFloat(b + 24, value.SurfaceOffset);
                    }
                    break;
                }
                case 794868028u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(WaypointBuffer), 12, true);
                    if (result != CodecResult.Ok) return result;
                    var items = (WaypointBuffer*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 12;
                        WirePrimitives.WriteFloat(b, value.Position.x); WirePrimitives.WriteFloat(b + 4, value.Position.y); WirePrimitives.WriteFloat(b + 8, value.Position.z);
                    }
                    break;
                }
                case 1085681521u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(ObjectIdentity), 4, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (ObjectIdentity*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i];
                        // The int InstanceID is reinterpreted as uint and written in four bytes,
                        // so a negative id keeps its bit pattern. For example, -1 is written as
                        // 0xFFFFFFFF, and Deserialize turns it back into -1.
                        WirePrimitives.Write(destination + i * 4, unchecked((uint)value.InstanceID), 4);
                    }
                    break;
                }
                case 1286434438u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(PointerHintState), 136, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (PointerHintState*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 136;
                        // The text is checked inside the per-element loop. If element 2 of 3
                        // fails, element 1 is already written to destination when InvalidValue
                        // returns. The sizeof test guards the 128-byte slot that the string is
                        // copied into at offset 8.
                        WirePrimitives.WriteFloat(b, value.Offset.x); WirePrimitives.WriteFloat(b + 4, value.Offset.y); if (sizeof(FixedString128Bytes) != 128 || !WirePrimitives.IsValidFixedString((byte*)&value.Text, 128)) return CodecResult.InvalidValue;  WirePrimitives.WriteFixedString<FixedString128Bytes>(b + 8, value.Text);
                    }
                    break;
                }
                case 1428546927u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(TriggerGraphRule), 22, true);
                    if (result != CodecResult.Ok) return result;
                    var items = (TriggerGraphRule*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 22;
                        // Event is written in one byte. RequiredPlayers and SourceInstanceId take
                        // four bytes each, at 13 and 17. Teleport's 0 or 1 goes at 21.
                        WirePrimitives.WriteFloat(b, value.Destination.x); WirePrimitives.WriteFloat(b + 4, value.Destination.y); WirePrimitives.WriteFloat(b + 8, value.Destination.z); WirePrimitives.Write(b + 12, unchecked((uint)(int)value.Event), 1); WirePrimitives.Write(b + 13, unchecked((uint)value.RequiredPlayers), 4); WirePrimitives.Write(b + 17, unchecked((uint)value.SourceInstanceId), 4); b[21] = value.Teleport ? (byte)1 : (byte)0;
                    }
                    break;
                }
                case 1459842060u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(CursorTriggerRule), 10, true);
                    if (result != CodecResult.Ok) return result;
                    var items = (CursorTriggerRule*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 10;
                        // Event and Mode go through int to uint and take one byte each, at 4 and
                        // 5. SourceInstanceId fills bytes 6 to 9.
                        WirePrimitives.WriteFloat(b, value.Distance); WirePrimitives.Write(b + 4, unchecked((uint)(int)value.Event), 1); WirePrimitives.Write(b + 5, unchecked((uint)(int)value.Mode), 1); WirePrimitives.Write(b + 6, unchecked((uint)value.SourceInstanceId), 4);
                    }
                    break;
                }
                case 1879717005u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(MoveAlongVectorData), 24, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (MoveAlongVectorData*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 24;
                        WirePrimitives.WriteFloat(b, value.Direction.x); WirePrimitives.WriteFloat(b + 4, value.Direction.y); WirePrimitives.WriteFloat(b + 8, value.Direction.z); WirePrimitives.WriteFloat(b + 12, value.DistanceTraveled); WirePrimitives.WriteFloat(b + 16, value.MaxDistance); WirePrimitives.WriteFloat(b + 20, value.Speed);
                    }
                    break;
                }
                case 1889181775u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(UiPanelState), 148, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (UiPanelState*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 148;
                        // Same per-element text check as PointerHintState. WorldOffset follows the
                        // 128-byte string at offsets 136, 140 and 144.
                        WirePrimitives.WriteFloat(b, value.ScreenOffset.x); WirePrimitives.WriteFloat(b + 4, value.ScreenOffset.y); if (sizeof(FixedString128Bytes) != 128 || !WirePrimitives.IsValidFixedString((byte*)&value.Text, 128)) return CodecResult.InvalidValue;  WirePrimitives.WriteFixedString<FixedString128Bytes>(b + 8, value.Text); WirePrimitives.WriteFloat(b + 136, value.WorldOffset.x); WirePrimitives.WriteFloat(b + 140, value.WorldOffset.y); WirePrimitives.WriteFloat(b + 144, value.WorldOffset.z);
                    }
                    break;
                }
                case 1899374720u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(RotateAroundAxis), 16, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (RotateAroundAxis*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 16;
                        WirePrimitives.WriteFloat(b, value.Axis.x); WirePrimitives.WriteFloat(b + 4, value.Axis.y); WirePrimitives.WriteFloat(b + 8, value.Axis.z); WirePrimitives.WriteFloat(b + 12, value.Speed);
                    }
                    break;
                }
                case 2110117815u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(NetworkObjectIdentity), 33, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (NetworkObjectIdentity*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 33;
                        // GhostType takes byte 0 and UniqueName takes bytes 1 to 32. A name that
                        // fails IsValidFixedString stops the loop, and earlier elements stay
                        // written.
                        WirePrimitives.Write(b, unchecked((uint)(int)value.GhostType), 1); if (sizeof(FixedString32Bytes) != 32 || !WirePrimitives.IsValidFixedString((byte*)&value.UniqueName, 32)) return CodecResult.InvalidValue;  WirePrimitives.WriteFixedString<FixedString32Bytes>(b + 1, value.UniqueName);
                    }
                    break;
                }
                case 2206399068u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(RayInteractable), 8, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (RayInteractable*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 8;
                        // Both click counters are written as four-byte unsigned values at offsets
                        // 0 and 4.
                        WirePrimitives.Write(b, unchecked((uint)value.CountClick), 4); WirePrimitives.Write(b + 4, unchecked((uint)value.CurrentClick), 4);
                    }
                    break;
                }
                case 2441675021u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(RotateToEuler), 28, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (RotateToEuler*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 28;
                        WirePrimitives.WriteFloat(b, value.Speed); WirePrimitives.WriteFloat(b + 4, value.TargetEuler.x); WirePrimitives.WriteFloat(b + 8, value.TargetEuler.y); WirePrimitives.WriteFloat(b + 12, value.TargetEuler.z); WirePrimitives.WriteFloat(b + 16, value.Threshold.x); WirePrimitives.WriteFloat(b + 20, value.Threshold.y); WirePrimitives.WriteFloat(b + 24, value.Threshold.z);
                    }
                    break;
                }
                case 2807725849u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(RotateAroundPoint), 36, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (RotateAroundPoint*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 36;
                        // Nine floats, 36 bytes, in the order Angle, Axis, CenterPoint, Radius,
                        // Speed.
                        WirePrimitives.WriteFloat(b, value.Angle); WirePrimitives.WriteFloat(b + 4, value.Axis.x); WirePrimitives.WriteFloat(b + 8, value.Axis.y); WirePrimitives.WriteFloat(b + 12, value.Axis.z); WirePrimitives.WriteFloat(b + 16, value.CenterPoint.x); WirePrimitives.WriteFloat(b + 20, value.CenterPoint.y); WirePrimitives.WriteFloat(b + 24, value.CenterPoint.z); WirePrimitives.WriteFloat(b + 28, value.Radius); WirePrimitives.WriteFloat(b + 32, value.Speed);
                    }
                    break;
                }
                case 3306237143u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(WaypointFollower), 9, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (WaypointFollower*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 9;
                        // The float after the bool starts at offset 5, not 8, because the layout
                        // has no alignment padding.
                        WirePrimitives.WriteFloat(b, value.MovementSpeed); b[4] = value.ShoodStopOnEnd ? (byte)1 : (byte)0; WirePrimitives.WriteFloat(b + 5, value.WaypointReachedDistance);
                    }
                    break;
                }
                case 4234966632u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(PhysicsWaypointFollower), 13, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (PhysicsWaypointFollower*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 13;
                        // Index is stored as four bytes and Loop as 0 or 1, followed by two floats
                        // at offsets 5 and 9.
                        WirePrimitives.Write(b, unchecked((uint)value.Index), 4); b[4] = value.Loop ? (byte)1 : (byte)0; WirePrimitives.WriteFloat(b + 5, value.ReachedDistance); WirePrimitives.WriteFloat(b + 9, value.Speed);
                    }
                    break;
                }
                case 4236587760u:
                {
                    CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, sizeof(MaterialSwitcherCounter), 12, false);
                    if (result != CodecResult.Ok) return result;
                    var items = (MaterialSwitcherCounter*)source;
                    for (int i = 0; i < count; i++)
                    {
                        var value = items[i]; byte* b = destination + i * 12;
                        // Three four-byte counters in the order count, currentCount, maxCount.
                        WirePrimitives.Write(b, unchecked((uint)value.count), 4); WirePrimitives.Write(b + 4, unchecked((uint)value.currentCount), 4); WirePrimitives.Write(b + 8, unchecked((uint)value.maxCount), 4);
                    }
                    break;
                }
                // State-only ids have no layout and return StateOnly. Anything else, including id
                // 0, returns ComponentUnknown.
                default:
                    if (IsStateOnly(id)) return CodecResult.StateOnly;
                    return CodecResult.ComponentUnknown;
            }
            return CodecResult.Ok;
        }

        /// <summary>
        /// Unpacks count elements of the given version from source into destination structs. Only
        /// version 1 exists, and any other version of a known type returns VersionUnsupported
        /// before anything is read. For types with bool or string bytes, every element is checked
        /// before the first struct is written, so a rejected payload leaves destination untouched.
        /// </summary>
        public static unsafe CodecResult Deserialize(uint id, uint version, byte* source, int sourceLength, void* destination, int destinationLength, int count)
        {
            switch (id)
            {
                case 124255568u:
                {
                    if (version == 1)
                    {
                        // The wire size comes before the native size here, the reverse of
                        // Serialize, so each call lists the source element size first.
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 18, sizeof(RotateToPosition), false);
                        if (result != CodecResult.Ok) return result;
                        // Both bool bytes of every element are checked in a separate loop, and
                        // decoding begins only after all of them pass.
                        for (int i = 0; i < count; i++) { byte* b = source + i * 18; if (b[4] > 1) return CodecResult.InvalidValue; if (b[5] > 1) return CodecResult.InvalidValue; }
                        var items = (RotateToPosition*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            // Each element is built from default, so any field not read here stays
                            // zero. It is then stored into items[i] as a whole struct. A nonzero
                            // bool byte reads as true, but the check above has already limited
                            // these bytes to 0 or 1.
                            byte* b = source + i * 18; var value = default(RotateToPosition);
                            value.RotationSpeed = WirePrimitives.ReadFloat(b);
                            value.ShoodStopOnRotationComplete = b[4] != 0;
                            value.SmoothRotation = b[5] != 0;
                            value.TargetPos = new float3(WirePrimitives.ReadFloat(b + 6), WirePrimitives.ReadFloat(b + 10), WirePrimitives.ReadFloat(b + 14));
                            items[i] = value;
                        }
                        break;
                    }
                    // A known type at another version ends here without touching source or
                    // destination.
                    return CodecResult.VersionUnsupported;
                }
                case 536175717u:
                {
                    if (version == 1)
                    {
                        // Buffer element types pass true. There are no byte values to check, so
                        // decoding starts right after Validate.
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 12, sizeof(PhysicsWaypointElement), true);
                        if (result != CodecResult.Ok) return result;
                        var items = (PhysicsWaypointElement*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 12; var value = default(PhysicsWaypointElement);
                            value.Position = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 630800112u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 28, sizeof(PickUpSettings), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (PickUpSettings*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 28; var value = default(PickUpSettings);
                            value.BoundsCenter = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            value.BoundsExtents = new float3(WirePrimitives.ReadFloat(b + 12), WirePrimitives.ReadFloat(b + 16), WirePrimitives.ReadFloat(b + 20));
                            value.SurfaceOffset = WirePrimitives.ReadFloat(b + 24);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 794868028u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 12, sizeof(WaypointBuffer), true);
                        if (result != CodecResult.Ok) return result;
                        var items = (WaypointBuffer*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 12; var value = default(WaypointBuffer);
                            value.Position = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1085681521u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 4, sizeof(ObjectIdentity), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (ObjectIdentity*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 4; var value = default(ObjectIdentity);
                            // The four bytes come back as uint and are reinterpreted as int,
                            // undoing the cast in Serialize: 0xFFFFFFFF reads back as -1.
                            value.InstanceID = unchecked((int)WirePrimitives.Read(b, 4));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1286434438u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 136, sizeof(PointerHintState), false);
                        // Every 128-byte text slot at offset 8 is checked before any struct is
                        // written.
                        if (result != CodecResult.Ok) return result; for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*136 + 8, 128)) return CodecResult.InvalidValue;
                        var items = (PointerHintState*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 136; var value = default(PointerHintState);
                            value.Offset = new float2(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4));
                            // The sizeof test compares two constants on the struct type. When the
                            // size is 128, ReadFixedString copies the slot at offset 8 into Text.
                            if (sizeof(FixedString128Bytes) != 128) return CodecResult.InvalidValue; value.Text = WirePrimitives.ReadFixedString<FixedString128Bytes>(b + 8);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1428546927u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 22, sizeof(TriggerGraphRule), true);
                        // Only the Teleport byte at offset 21 of each element is range-checked
                        // before decoding starts.
                        if (result != CodecResult.Ok) return result; for (int i = 0; i < count; i++) { if (source[i*22+21] > 1) return CodecResult.InvalidValue; }
                        var items = (TriggerGraphRule*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 22; var value = default(TriggerGraphRule);
                            value.Destination = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            // Event is read back from its single byte and cast to ActionType
                            // through byte.
                            value.Event = (ActionType)(byte)WirePrimitives.Read(b + 12, 1);
                            value.RequiredPlayers = unchecked((uint)WirePrimitives.Read(b + 13, 4));
                            value.SourceInstanceId = unchecked((int)WirePrimitives.Read(b + 17, 4));
                            value.Teleport = b[21] != 0;
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1459842060u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 10, sizeof(CursorTriggerRule), true);
                        if (result != CodecResult.Ok) return result;
                        var items = (CursorTriggerRule*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 10; var value = default(CursorTriggerRule);
                            value.Distance = WirePrimitives.ReadFloat(b);
                            value.Event = (ActionType)(byte)WirePrimitives.Read(b + 4, 1);
                            value.Mode = (CursorTriggerMode)(byte)WirePrimitives.Read(b + 5, 1);
                            value.SourceInstanceId = unchecked((int)WirePrimitives.Read(b + 6, 4));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1879717005u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 24, sizeof(MoveAlongVectorData), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (MoveAlongVectorData*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 24; var value = default(MoveAlongVectorData);
                            value.Direction = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            value.DistanceTraveled = WirePrimitives.ReadFloat(b + 12);
                            value.MaxDistance = WirePrimitives.ReadFloat(b + 16);
                            value.Speed = WirePrimitives.ReadFloat(b + 20);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1889181775u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 148, sizeof(UiPanelState), false);
                        // Same up-front text check as PointerHintState, using the 148-byte stride
                        // and the slot at offset 8.
                        if (result != CodecResult.Ok) return result; for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*148 + 8, 128)) return CodecResult.InvalidValue;
                        var items = (UiPanelState*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 148; var value = default(UiPanelState);
                            value.ScreenOffset = new float2(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4));
                            if (sizeof(FixedString128Bytes) != 128) return CodecResult.InvalidValue; value.Text = WirePrimitives.ReadFixedString<FixedString128Bytes>(b + 8);
                            value.WorldOffset = new float3(WirePrimitives.ReadFloat(b + 136), WirePrimitives.ReadFloat(b + 140), WirePrimitives.ReadFloat(b + 144));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 1899374720u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 16, sizeof(RotateAroundAxis), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (RotateAroundAxis*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 16; var value = default(RotateAroundAxis);
                            value.Axis = new float3(WirePrimitives.ReadFloat(b), WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8));
                            value.Speed = WirePrimitives.ReadFloat(b + 12);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 2110117815u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 33, sizeof(NetworkObjectIdentity), false);
                        // Every 32-byte name slot at offset 1 is checked before any element is
                        // decoded.
                        if (result != CodecResult.Ok) return result; for (int i = 0; i < count; i++) if (!WirePrimitives.IsValidFixedString(source + i*33 + 1, 32)) return CodecResult.InvalidValue;
                        var items = (NetworkObjectIdentity*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 33; var value = default(NetworkObjectIdentity);
                            // GhostType comes from byte 0, cast through byte to the enum.
                            value.GhostType = (GhostType)(byte)WirePrimitives.Read(b, 1);
                            if (sizeof(FixedString32Bytes) != 32) return CodecResult.InvalidValue; value.UniqueName = WirePrimitives.ReadFixedString<FixedString32Bytes>(b + 1);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 2206399068u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 8, sizeof(RayInteractable), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (RayInteractable*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 8; var value = default(RayInteractable);
                            // Both click counters read back as four-byte uint values at offsets 0
                            // and 4.
                            value.CountClick = unchecked((uint)WirePrimitives.Read(b, 4));
                            value.CurrentClick = unchecked((uint)WirePrimitives.Read(b + 4, 4));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 2441675021u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 28, sizeof(RotateToEuler), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (RotateToEuler*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 28; var value = default(RotateToEuler);
                            value.Speed = WirePrimitives.ReadFloat(b);
                            value.TargetEuler = new float3(WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8), WirePrimitives.ReadFloat(b + 12));
                            value.Threshold = new float3(WirePrimitives.ReadFloat(b + 16), WirePrimitives.ReadFloat(b + 20), WirePrimitives.ReadFloat(b + 24));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 2807725849u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 36, sizeof(RotateAroundPoint), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (RotateAroundPoint*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 36; var value = default(RotateAroundPoint);
                            value.Angle = WirePrimitives.ReadFloat(b);
                            value.Axis = new float3(WirePrimitives.ReadFloat(b + 4), WirePrimitives.ReadFloat(b + 8), WirePrimitives.ReadFloat(b + 12));
                            value.CenterPoint = new float3(WirePrimitives.ReadFloat(b + 16), WirePrimitives.ReadFloat(b + 20), WirePrimitives.ReadFloat(b + 24));
                            value.Radius = WirePrimitives.ReadFloat(b + 28);
                            value.Speed = WirePrimitives.ReadFloat(b + 32);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 3306237143u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 9, sizeof(WaypointFollower), false);
                        if (result != CodecResult.Ok) return result;
                        // The bool byte at offset 4 of each 9-byte element is checked before
                        // anything is written.
                        for (int i = 0; i < count; i++) { if (source[i*9+4] > 1) return CodecResult.InvalidValue; }
                        var items = (WaypointFollower*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 9; var value = default(WaypointFollower);
                            value.MovementSpeed = WirePrimitives.ReadFloat(b);
                            value.ShoodStopOnEnd = b[4] != 0;
                            value.WaypointReachedDistance = WirePrimitives.ReadFloat(b + 5);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 4234966632u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 13, sizeof(PhysicsWaypointFollower), false);
                        // The Loop byte at offset 4 of each 13-byte element is checked before
                        // anything is written.
                        if (result != CodecResult.Ok) return result; for (int i = 0; i < count; i++) { if (source[i*13+4] > 1) return CodecResult.InvalidValue; }
                        var items = (PhysicsWaypointFollower*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 13; var value = default(PhysicsWaypointFollower);
                            // Index round-trips through uint the same way as
                            // ObjectIdentity.InstanceID.
                            value.Index = unchecked((int)WirePrimitives.Read(b, 4));
                            value.Loop = b[4] != 0;
                            value.ReachedDistance = WirePrimitives.ReadFloat(b + 5);
                            value.Speed = WirePrimitives.ReadFloat(b + 9);
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                case 4236587760u:
                {
                    if (version == 1)
                    {
                        CodecResult result = WirePrimitives.Validate(source, sourceLength, destination, destinationLength, count, 12, sizeof(MaterialSwitcherCounter), false);
                        if (result != CodecResult.Ok) return result;
                        var items = (MaterialSwitcherCounter*)destination;
                        for (int i = 0; i < count; i++)
                        {
                            byte* b = source + i * 12; var value = default(MaterialSwitcherCounter);
                            // The three counters read back as uint in the order they were written.
                            value.count = unchecked((uint)WirePrimitives.Read(b, 4));
                            value.currentCount = unchecked((uint)WirePrimitives.Read(b + 4, 4));
                            value.maxCount = unchecked((uint)WirePrimitives.Read(b + 8, 4));
                            items[i] = value;
                        }
                        break;
                    }
                    return CodecResult.VersionUnsupported;
                }
                // Same fallback as Serialize: StateOnly for the six state-only ids,
                // ComponentUnknown for everything else.
                default:
                    if (IsStateOnly(id)) return CodecResult.StateOnly;
                    return CodecResult.ComponentUnknown;
            }
            return CodecResult.Ok;
        }

        /// <summary>
        /// Turns one WireRecord into a deferred command for entity. It validates the record,
        /// decodes it and queues AddComponent or AddBuffer, or SetComponent or SetBuffer for ids in
        /// IsNetworkComponent. Nothing touches the entity until the command buffer plays back.
        /// </summary>
        public static unsafe CodecResult Enqueue(in WireRecord record, byte* storage, int storageLength, Entity entity, ref EntityCommandBuffer commands)
        {
            // Validation covers the bounds, the exact size, the element count and the bool and
            // text bytes. Any failure, such as LayoutMismatch, InvalidValue, StateOnly or
            // VersionUnsupported, returns here before any command is queued.
            CodecResult validation = ValidateRecord(record, storage, storageLength);
            if (validation != CodecResult.Ok) return validation;
            // The layout is fetched again only to get wireSize, the stride between buffer
            // elements. Validation has passed, so this call returns Ok.
            GetLayout(record.TypeId, record.Version, out var wireSize, out _, out _);
            // Offset is relative to storage, and ValidateRecord has already shown that the record
            // lies within storageLength.
            byte* source = storage + record.Offset;
            switch (record.TypeId)
            {
                // For a single component, ValidatePayload has forced ElementCount to 1, so
                // ByteLength is one wire element. One struct is decoded into a stack local.
                case 124255568u:
                {
                    var value = default(RotateToPosition);
                    // Decoding goes straight into the local through its address, with the struct's
                    // own size as the destination length.
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(RotateToPosition), 1);
                    // RotateToPosition is not a network component, so the AddComponent branch is
                    // the one taken.
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                // Buffers are decoded one element at a time, and element i starts at source + i *
                // wireSize. With ElementCount 0 the buffer is still queued, empty.
                case 536175717u:
                {
                    // PhysicsWaypointElement is a network component, so SetBuffer is queued. On
                    // playback the entity must already have this buffer, and its contents are
                    // replaced by the elements added below.
                    var buffer = IsNetworkComponent(record.TypeId) ? commands.SetBuffer<PhysicsWaypointElement>(entity) : commands.AddBuffer<PhysicsWaypointElement>(entity);
                    for (int i = 0; i < record.ElementCount; i++)
                    {
                        var value = default(PhysicsWaypointElement);
                        // Each element is decoded alone, with count 1 and length wireSize, through
                        // the same per-type path as the bulk Deserialize.
                        Deserialize(record.TypeId, record.Version, source + i * wireSize, wireSize, &value, sizeof(PhysicsWaypointElement), 1);
                        buffer.Add(value);
                    }
                    break;
                }
                case 630800112u:
                {
                    var value = default(PickUpSettings);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(PickUpSettings), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                // WaypointBuffer is not in IsNetworkComponent, so AddBuffer is queued, with a
                // stride of 12 bytes.
                case 794868028u:
                {
                    var buffer = IsNetworkComponent(record.TypeId) ? commands.SetBuffer<WaypointBuffer>(entity) : commands.AddBuffer<WaypointBuffer>(entity);
                    for (int i = 0; i < record.ElementCount; i++)
                    {
                        var value = default(WaypointBuffer);
                        Deserialize(record.TypeId, record.Version, source + i * wireSize, wireSize, &value, sizeof(WaypointBuffer), 1);
                        buffer.Add(value);
                    }
                    break;
                }
                case 1085681521u:
                {
                    var value = default(ObjectIdentity);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(ObjectIdentity), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 1286434438u:
                {
                    var value = default(PointerHintState);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(PointerHintState), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 1428546927u:
                {
                    // TriggerGraphRule uses a 22-byte stride. It is not a network type, so
                    // AddBuffer is queued.
                    var buffer = IsNetworkComponent(record.TypeId) ? commands.SetBuffer<TriggerGraphRule>(entity) : commands.AddBuffer<TriggerGraphRule>(entity);
                    for (int i = 0; i < record.ElementCount; i++)
                    {
                        var value = default(TriggerGraphRule);
                        Deserialize(record.TypeId, record.Version, source + i * wireSize, wireSize, &value, sizeof(TriggerGraphRule), 1);
                        buffer.Add(value);
                    }
                    break;
                }
                case 1459842060u:
                {
                    // CursorTriggerRule uses a 10-byte stride and is queued with AddBuffer.
                    var buffer = IsNetworkComponent(record.TypeId) ? commands.SetBuffer<CursorTriggerRule>(entity) : commands.AddBuffer<CursorTriggerRule>(entity);
                    for (int i = 0; i < record.ElementCount; i++)
                    {
                        var value = default(CursorTriggerRule);
                        Deserialize(record.TypeId, record.Version, source + i * wireSize, wireSize, &value, sizeof(CursorTriggerRule), 1);
                        buffer.Add(value);
                    }
                    break;
                }
                case 1879717005u:
                {
                    var value = default(MoveAlongVectorData);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(MoveAlongVectorData), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 1889181775u:
                {
                    var value = default(UiPanelState);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(UiPanelState), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 1899374720u:
                {
                    var value = default(RotateAroundAxis);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(RotateAroundAxis), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 2110117815u:
                {
                    var value = default(NetworkObjectIdentity);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(NetworkObjectIdentity), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 2206399068u:
                {
                    var value = default(RayInteractable);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(RayInteractable), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 2441675021u:
                {
                    var value = default(RotateToEuler);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(RotateToEuler), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 2807725849u:
                {
                    var value = default(RotateAroundPoint);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(RotateAroundPoint), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                case 3306237143u:
                {
                    var value = default(WaypointFollower);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(WaypointFollower), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                // PhysicsWaypointFollower is a network type, so SetComponent is queued and the
                // entity must already carry it at playback.
                case 4234966632u:
                {
                    var value = default(PhysicsWaypointFollower);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(PhysicsWaypointFollower), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                // MaterialSwitcherCounter is also a network type and takes the SetComponent
                // branch.
                case 4236587760u:
                {
                    var value = default(MaterialSwitcherCounter);
                    Deserialize(record.TypeId, record.Version, source, record.ByteLength, &value, sizeof(MaterialSwitcherCounter), 1);
                    if (IsNetworkComponent(record.TypeId)) commands.SetComponent(entity, value);
                    else commands.AddComponent(entity, value);
                    break;
                }
                // Every id that passes ValidateRecord has a case above, so only ids outside that
                // set land here.
                default:
                    return CodecResult.ComponentUnknown;
            }
            // Ok means the commands are queued, not yet applied to the entity.
            return CodecResult.Ok;
        }
    }
}
#pragma warning restore 0162, 0219
