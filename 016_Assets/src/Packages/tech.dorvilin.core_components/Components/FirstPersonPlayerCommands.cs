/*
 * Converts the Netcode input buffer element that wraps FirstPersonPlayerCommands to and from a
 * flat Snapshot struct, and delta-compresses snapshots against baselines with a 10-bit change
 * mask. On the sending side, CopyToSnapshot flattens the component and turns the hover target
 * entity into a ghost id plus spawn tick. CalculateChangeMask and then Serialize write only the
 * field groups whose mask bit is set. On the receiving side, Deserialize reads the same groups in
 * the same order and fills unchanged fields from the baseline, after which CopyFromSnapshot
 * rebuilds the component. SerializeCombined and SerializeWithPredictedBaseline compute the mask
 * and write the fields in one pass, and the latter first predicts a baseline from two older ones.
 * GetState builds one cached State per process and registers the static AOT_ entry points as
 * function pointers, so the bit numbering and field order must stay identical across every
 * serialize and deserialize method.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace RalroLio
{
    /// <summary>
    /// The struct has no instance fields, so every instance behaves the same. That is why each AOT_
    /// entry point simply constructs a fresh one, and why the only shared data lives in the static
    /// s_State and s_StateInitialized.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// One bit per field group, with values 1 through 512. Bit 0 covers both MoveInput
        /// components, bit 1 covers both look angles, bits 2 to 5 cover the four press counts, bit
        /// 6 covers the hover target id and spawn tick pair, bit 7 covers HoverDistance, bit 8
        /// covers ShiftHold and bit 9 covers Tick. Adding a group needs a new bit here and matching
        /// changes in every mask, write and read method.
        /// </summary>
        private const int ChangeMaskBits = 10;
        /// <summary>
        /// This is the per-element wire form; its size is what SnapshotSize and SizeInSnapshot
        /// report. Floats are kept at full precision and sent as packed float deltas. The entity
        /// reference is replaced by the id and spawn-tick pair, because an Entity value only has
        /// meaning inside the world that created it.
        /// </summary>
        internal struct Snapshot
        {
            public float InternalInput_MoveInput_x;
            public float InternalInput_MoveInput_y;
            public float InternalInput_LookYawPitchDegrees_x;
            public float InternalInput_LookYawPitchDegrees_y;
            /// <summary>
            /// These four counts are copied straight from the component's Count fields and are
            /// delta-encoded as unsigned values.
            /// </summary>
            public uint InternalInput_JumpPressed_Count;
            public uint InternalInput_LeftClickPressed_Count;
            public uint InternalInput_LeftClickReleased_Count;
            public uint InternalInput_TeleportPressed_Count;
            /// <summary>
            /// A value of 0 means no ghost was found for the hover target.
            /// CopyFromSnapshotGenerated then skips the lookup and leaves the entity null.
            /// </summary>
            public int InternalInput_HoverTarget;
            public uint InternalInput_HoverTargetSpawnTick;
            public float InternalInput_HoverDistance;
            /// <summary>
            /// This is stored as 0 or 1 so that a single raw bit carries it on the wire.
            /// </summary>
            public uint InternalInput_ShiftHold;
            /// <summary>
            /// Holds the raw SerializedData of the input's NetworkTick. It is rebuilt into a
            /// NetworkTick on the way back.
            /// </summary>
            public uint Tick;
        }

        /// <summary>
        /// Flattens one buffer element into a snapshot. Vectors are split into x and y, the bool
        /// becomes 1u or 0u, and the hover entity becomes the identity of its ghost. The serializer
        /// state supplies the lookup from entity to GhostInstance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref Unity.NetCode.InputBufferData<FirstPersonPlayerCommands> component)
        {
            snapshot.InternalInput_MoveInput_x = (component.InternalInput.MoveInput.x);
            snapshot.InternalInput_MoveInput_y = (component.InternalInput.MoveInput.y);
            snapshot.InternalInput_LookYawPitchDegrees_x = (component.InternalInput.LookYawPitchDegrees.x);
            snapshot.InternalInput_LookYawPitchDegrees_y = (component.InternalInput.LookYawPitchDegrees.y);
            snapshot.InternalInput_JumpPressed_Count = (component.InternalInput.JumpPressed.Count);
            snapshot.InternalInput_LeftClickPressed_Count = (component.InternalInput.LeftClickPressed.Count);
            snapshot.InternalInput_LeftClickReleased_Count = (component.InternalInput.LeftClickReleased.Count);
            snapshot.InternalInput_TeleportPressed_Count = (component.InternalInput.TeleportPressed.Count);
            // The defaults are written before the lookup. If HoverTarget is Entity.Null, or is an
            // entity without a GhostInstance, the snapshot keeps id 0 and NetworkTick.Invalid
            // instead of stale values.
            snapshot.InternalInput_HoverTarget = 0;
            snapshot.InternalInput_HoverTargetSpawnTick = Unity.NetCode.NetworkTick.Invalid.SerializedData;
            Unity.NetCode.GhostInstance hoverTargetGhostInstance;
            // Only entities that carry a GhostInstance can be referenced across the network. For
            // those, both the ghost id and the spawn tick are recorded so the receiver can tell
            // apart two ghosts that reuse the same id.
            if (serializerState.GhostFromEntity.TryGetComponent(component.InternalInput.HoverTarget, out hoverTargetGhostInstance))
            {
                snapshot.InternalInput_HoverTarget = (hoverTargetGhostInstance.ghostId);
                snapshot.InternalInput_HoverTargetSpawnTick = (hoverTargetGhostInstance.spawnTick.SerializedData);
            }
            snapshot.InternalInput_HoverDistance = (component.InternalInput.HoverDistance);
            // Any true maps to 1u and false to 0u, matching the single raw bit that the
            // serializers write for bit 8.
            snapshot.InternalInput_ShiftHold = (component.InternalInput.ShiftHold ? 1u : 0u);
            snapshot.Tick = (component.Tick.SerializedData);
        }

        /// <summary>
        /// Every field is taken from snapshotBefore, so the component ends up equal to that
        /// snapshot with no blending between snapshots. The hover target is resolved through the
        /// deserializer's ghost map back into a local Entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref Unity.NetCode.InputBufferData<FirstPersonPlayerCommands> component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            component.InternalInput.MoveInput = new float2((float)snapshotBefore.InternalInput_MoveInput_x, (float)snapshotBefore.InternalInput_MoveInput_y);
            component.InternalInput.LookYawPitchDegrees = new float2((float)snapshotBefore.InternalInput_LookYawPitchDegrees_x, (float)snapshotBefore.InternalInput_LookYawPitchDegrees_y);
            component.InternalInput.JumpPressed.Count = (uint)(snapshotBefore.InternalInput_JumpPressed_Count);
            component.InternalInput.LeftClickPressed.Count = (uint)(snapshotBefore.InternalInput_LeftClickPressed_Count);
            component.InternalInput.LeftClickReleased.Count = (uint)(snapshotBefore.InternalInput_LeftClickReleased_Count);
            component.InternalInput.TeleportPressed.Count = (uint)(snapshotBefore.InternalInput_TeleportPressed_Count);
            // HoverTarget is reset first so that an id of 0, or a failed map lookup, yields
            // Entity.Null rather than whatever entity the component held before.
            component.InternalInput.HoverTarget = default(Entity);
            if (snapshotBefore.InternalInput_HoverTarget != 0)
            {
                Entity hoverTargetEntity;
                // The map key needs both the id and the spawn tick. If that ghost has not been
                // spawned in this world yet, the lookup fails and HoverTarget stays null.
                if (deserializerState.GhostMap.TryGetValue(new SpawnedGhost{ghostId = snapshotBefore.InternalInput_HoverTarget,spawnTick = new NetworkTick{SerializedData = snapshotBefore.InternalInput_HoverTargetSpawnTick}}, out hoverTargetEntity))
                {
                    component.InternalInput.HoverTarget = hoverTargetEntity;
                }
            }
            component.InternalInput.HoverDistance = (float)snapshotBefore.InternalInput_HoverDistance;
            // Any nonzero stored value becomes true, so only exact zero reads as not held.
            component.InternalInput.ShiftHold = snapshotBefore.InternalInput_ShiftHold != 0u;
            // The tick is rebuilt from its raw serialized value. An invalid tick that was sent
            // stays invalid.
            component.Tick = new NetworkTick{SerializedData = snapshotBefore.Tick};
        }
        /// <summary>
        /// Copies every field of a backup element over the live element, including the Entity
        /// reference itself. Backup and component belong to the same world, so no ghost-id mapping
        /// is needed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref Unity.NetCode.InputBufferData<FirstPersonPlayerCommands> component, ref Unity.NetCode.InputBufferData<FirstPersonPlayerCommands> backup)
        {
            component.InternalInput.MoveInput.x = backup.InternalInput.MoveInput.x;
            component.InternalInput.MoveInput.y = backup.InternalInput.MoveInput.y;
            component.InternalInput.LookYawPitchDegrees.x = backup.InternalInput.LookYawPitchDegrees.x;
            component.InternalInput.LookYawPitchDegrees.y = backup.InternalInput.LookYawPitchDegrees.y;
            component.InternalInput.JumpPressed.Count = backup.InternalInput.JumpPressed.Count;
            component.InternalInput.LeftClickPressed.Count = backup.InternalInput.LeftClickPressed.Count;
            component.InternalInput.LeftClickReleased.Count = backup.InternalInput.LeftClickReleased.Count;
            component.InternalInput.TeleportPressed.Count = backup.InternalInput.TeleportPressed.Count;
            component.InternalInput.HoverTarget = backup.InternalInput.HoverTarget;
            component.InternalInput.HoverDistance = backup.InternalInput.HoverDistance;
            component.InternalInput.ShiftHold = backup.InternalInput.ShiftHold;
            component.Tick = backup.Tick;
        }

        /// <summary>
        /// Replaces the integer-like fields of snapshot with values predicted from two older
        /// baselines: the four counts, the hover id and spawn tick, and Tick. The float fields,
        /// HoverDistance and ShiftHold are left unchanged, so when this runs on a copy of baseline0
        /// those fields are still delta-encoded against baseline0. Unsigned fields pass through int
        /// for PredictInt and are cast back.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.InternalInput_JumpPressed_Count = (uint) predictor.PredictInt((int) snapshot.InternalInput_JumpPressed_Count, (int) baseline1.InternalInput_JumpPressed_Count,(int) baseline2.InternalInput_JumpPressed_Count);
            snapshot.InternalInput_LeftClickPressed_Count = (uint) predictor.PredictInt((int) snapshot.InternalInput_LeftClickPressed_Count, (int) baseline1.InternalInput_LeftClickPressed_Count,(int) baseline2.InternalInput_LeftClickPressed_Count);
            snapshot.InternalInput_LeftClickReleased_Count = (uint) predictor.PredictInt((int) snapshot.InternalInput_LeftClickReleased_Count, (int) baseline1.InternalInput_LeftClickReleased_Count,(int) baseline2.InternalInput_LeftClickReleased_Count);
            snapshot.InternalInput_TeleportPressed_Count = (uint) predictor.PredictInt((int) snapshot.InternalInput_TeleportPressed_Count, (int) baseline1.InternalInput_TeleportPressed_Count,(int) baseline2.InternalInput_TeleportPressed_Count);
            snapshot.InternalInput_HoverTarget = predictor.PredictInt(snapshot.InternalInput_HoverTarget, baseline1.InternalInput_HoverTarget, baseline2.InternalInput_HoverTarget);
            snapshot.InternalInput_HoverTargetSpawnTick = (uint) predictor.PredictInt((int) snapshot.InternalInput_HoverTargetSpawnTick, (int) baseline1.InternalInput_HoverTargetSpawnTick, (int) baseline2.InternalInput_HoverTargetSpawnTick);
            snapshot.Tick = (uint) predictor.PredictInt((int) snapshot.Tick, (int) baseline1.Tick,(int) baseline2.Tick);
        }

        /// <summary>
        /// Builds the 10-bit mask by comparing each field with the baseline. Grouped fields OR the
        /// same bit, so a change in either component of a vector sets it once. For example, if only
        /// JumpPressed_Count and Tick differ, the mask is 4 | 512 = 516. Floats are compared with
        /// !=, so any bit-level difference other than between equal values counts as a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset) 
        {
            uint changeMask0 = (snapshot.InternalInput_MoveInput_x != baseline.InternalInput_MoveInput_x ? 1u : 0) |
                (snapshot.InternalInput_MoveInput_y != baseline.InternalInput_MoveInput_y ? 1u : 0) |
                (snapshot.InternalInput_LookYawPitchDegrees_x != baseline.InternalInput_LookYawPitchDegrees_x ? 2u : 0) |
                (snapshot.InternalInput_LookYawPitchDegrees_y != baseline.InternalInput_LookYawPitchDegrees_y ? 2u : 0) |
                (snapshot.InternalInput_JumpPressed_Count != baseline.InternalInput_JumpPressed_Count ? 4u : 0) |
                (snapshot.InternalInput_LeftClickPressed_Count != baseline.InternalInput_LeftClickPressed_Count ? 8u : 0) |
                (snapshot.InternalInput_LeftClickReleased_Count != baseline.InternalInput_LeftClickReleased_Count ? 16u : 0) |
                (snapshot.InternalInput_TeleportPressed_Count != baseline.InternalInput_TeleportPressed_Count ? 32u : 0) |
                ((snapshot.InternalInput_HoverTarget != baseline.InternalInput_HoverTarget || snapshot.InternalInput_HoverTargetSpawnTick != baseline.InternalInput_HoverTargetSpawnTick) ? 64u : 0) |
                (snapshot.InternalInput_HoverDistance != baseline.InternalInput_HoverDistance ? 128u : 0) |
                (snapshot.InternalInput_ShiftHold != baseline.InternalInput_ShiftHold ? 256u : 0) |
                (snapshot.Tick != baseline.Tick ? 512u : 0);
            // The bits are stored at startOffset in a shared mask buffer. Serialize later reads
            // them from the same place, so the offset passed to both calls must match.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask0, startOffset + 0, ChangeMaskBits);
        }

        /// <summary>
        /// Writes deltas against the baseline using the mask that CalculateChangeMask stored
        /// earlier, so that method must run first with the same changeMaskData and startOffset. The
        /// write order here is the read order in DeserializeGenerated. Reordering one side without
        /// the other corrupts every field after the change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, ChangeMaskBits);
            // Both MoveInput components share bit 0. If only x changed, y is still written, as a
            // zero delta, so the reader can rely on one bit per group.
            if ((changeMask & 1) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_MoveInput_x, baseline.InternalInput_MoveInput_x, compressionModel);
            if ((changeMask & 1) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_MoveInput_y, baseline.InternalInput_MoveInput_y, compressionModel);
            if ((changeMask & 2) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_LookYawPitchDegrees_x, baseline.InternalInput_LookYawPitchDegrees_x, compressionModel);
            if ((changeMask & 2) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_LookYawPitchDegrees_y, baseline.InternalInput_LookYawPitchDegrees_y, compressionModel);
            if ((changeMask & 4) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_JumpPressed_Count, baseline.InternalInput_JumpPressed_Count, compressionModel);
            if ((changeMask & 8) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_LeftClickPressed_Count, baseline.InternalInput_LeftClickPressed_Count, compressionModel);
            if ((changeMask & 16) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_LeftClickReleased_Count, baseline.InternalInput_LeftClickReleased_Count, compressionModel);
            if ((changeMask & 32) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_TeleportPressed_Count, baseline.InternalInput_TeleportPressed_Count, compressionModel);
            // The id is written as a signed delta and the spawn tick as an unsigned delta. They
            // always travel together so the pair stays consistent.
            if ((changeMask & 64) != 0)
            {
                writer.WritePackedIntDelta(snapshot.InternalInput_HoverTarget, baseline.InternalInput_HoverTarget, compressionModel);
                 writer.WritePackedUIntDelta(snapshot.InternalInput_HoverTargetSpawnTick, baseline.InternalInput_HoverTargetSpawnTick, compressionModel);
            }
            if ((changeMask & 128) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_HoverDistance, baseline.InternalInput_HoverDistance, compressionModel);
            // ShiftHold is sent as one raw bit, not as a delta, which relies on the stored value
            // being 0 or 1.
            if ((changeMask & 256) != 0)
                writer.WriteRawBits(snapshot.InternalInput_ShiftHold, 1);
            if ((changeMask & 512) != 0)
                writer.WritePackedUIntDelta(snapshot.Tick, baseline.Tick, compressionModel);
        }

        /// <summary>
        /// Computes each mask bit right before writing that group, so no separate mask pass is
        /// needed. For the same snapshot and baseline it writes the same bits in the same order as
        /// SerializeGenerated. The finished mask is stored only after all writes, at the same
        /// offset layout CalculateChangeMask uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask0 = (snapshot.InternalInput_MoveInput_x != baseline.InternalInput_MoveInput_x ? 1u : 0) |
                (snapshot.InternalInput_MoveInput_y != baseline.InternalInput_MoveInput_y ? 1u : 0);
            if ((changeMask0 & 1) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_MoveInput_x, baseline.InternalInput_MoveInput_x, compressionModel);
            if ((changeMask0 & 1) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_MoveInput_y, baseline.InternalInput_MoveInput_y, compressionModel);
            changeMask0 |= (snapshot.InternalInput_LookYawPitchDegrees_x != baseline.InternalInput_LookYawPitchDegrees_x ? 2u : 0) |
                (snapshot.InternalInput_LookYawPitchDegrees_y != baseline.InternalInput_LookYawPitchDegrees_y ? 2u : 0);
            if ((changeMask0 & 2) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_LookYawPitchDegrees_x, baseline.InternalInput_LookYawPitchDegrees_x, compressionModel);
            if ((changeMask0 & 2) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_LookYawPitchDegrees_y, baseline.InternalInput_LookYawPitchDegrees_y, compressionModel);
            changeMask0 |= (snapshot.InternalInput_JumpPressed_Count != baseline.InternalInput_JumpPressed_Count ? 4u : 0);
            if ((changeMask0 & 4) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_JumpPressed_Count, baseline.InternalInput_JumpPressed_Count, compressionModel);
            changeMask0 |= (snapshot.InternalInput_LeftClickPressed_Count != baseline.InternalInput_LeftClickPressed_Count ? 8u : 0);
            if ((changeMask0 & 8) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_LeftClickPressed_Count, baseline.InternalInput_LeftClickPressed_Count, compressionModel);
            changeMask0 |= (snapshot.InternalInput_LeftClickReleased_Count != baseline.InternalInput_LeftClickReleased_Count ? 16u : 0);
            if ((changeMask0 & 16) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_LeftClickReleased_Count, baseline.InternalInput_LeftClickReleased_Count, compressionModel);
            changeMask0 |= (snapshot.InternalInput_TeleportPressed_Count != baseline.InternalInput_TeleportPressed_Count ? 32u : 0);
            if ((changeMask0 & 32) != 0)
                writer.WritePackedUIntDelta(snapshot.InternalInput_TeleportPressed_Count, baseline.InternalInput_TeleportPressed_Count, compressionModel);
            changeMask0 |= ((snapshot.InternalInput_HoverTarget != baseline.InternalInput_HoverTarget || snapshot.InternalInput_HoverTargetSpawnTick != baseline.InternalInput_HoverTargetSpawnTick) ? 64u : 0);
            if ((changeMask0 & 64) != 0)
            {
                writer.WritePackedIntDelta(snapshot.InternalInput_HoverTarget, baseline.InternalInput_HoverTarget, compressionModel);
                writer.WritePackedUIntDelta(snapshot.InternalInput_HoverTargetSpawnTick, baseline.InternalInput_HoverTargetSpawnTick, compressionModel);
            }
            changeMask0 |= (snapshot.InternalInput_HoverDistance != baseline.InternalInput_HoverDistance ? 128u : 0);
            if ((changeMask0 & 128) != 0)
                writer.WritePackedFloatDelta(snapshot.InternalInput_HoverDistance, baseline.InternalInput_HoverDistance, compressionModel);
            changeMask0 |= (snapshot.InternalInput_ShiftHold != baseline.InternalInput_ShiftHold ? 256u : 0);
            if ((changeMask0 & 256) != 0)
                writer.WriteRawBits(snapshot.InternalInput_ShiftHold, 1);
            changeMask0 |= (snapshot.Tick != baseline.Tick ? 512u : 0);
            if ((changeMask0 & 512) != 0)
                writer.WritePackedUIntDelta(snapshot.Tick, baseline.Tick, compressionModel);
            // Storing the accumulated mask afterward leaves changeMaskData in the same state
            // CalculateChangeMask would have produced, so the mask can be sent alongside the data.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask0, startOffset + 0, ChangeMaskBits);
        }

        /// <summary>
        /// Expects changeMaskData to already hold this component's 10 bits at startOffset. For each
        /// set bit it reads a delta relative to the baseline; for each clear bit it copies the
        /// baseline value, so the snapshot is always fully written. With mask 516, only the
        /// JumpPressed delta and then the Tick delta are read from the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset + 0, ChangeMaskBits);
            if ((changeMask & 1) != 0)
                snapshot.InternalInput_MoveInput_x = reader.ReadPackedFloatDelta(baseline.InternalInput_MoveInput_x, compressionModel);
            else
                snapshot.InternalInput_MoveInput_x = baseline.InternalInput_MoveInput_x;
            if ((changeMask & 1) != 0)
                snapshot.InternalInput_MoveInput_y = reader.ReadPackedFloatDelta(baseline.InternalInput_MoveInput_y, compressionModel);
            else
                snapshot.InternalInput_MoveInput_y = baseline.InternalInput_MoveInput_y;
            if ((changeMask & 2) != 0)
                snapshot.InternalInput_LookYawPitchDegrees_x = reader.ReadPackedFloatDelta(baseline.InternalInput_LookYawPitchDegrees_x, compressionModel);
            else
                snapshot.InternalInput_LookYawPitchDegrees_x = baseline.InternalInput_LookYawPitchDegrees_x;
            if ((changeMask & 2) != 0)
                snapshot.InternalInput_LookYawPitchDegrees_y = reader.ReadPackedFloatDelta(baseline.InternalInput_LookYawPitchDegrees_y, compressionModel);
            else
                snapshot.InternalInput_LookYawPitchDegrees_y = baseline.InternalInput_LookYawPitchDegrees_y;
            if ((changeMask & 4) != 0)
                snapshot.InternalInput_JumpPressed_Count = reader.ReadPackedUIntDelta(baseline.InternalInput_JumpPressed_Count, compressionModel);
            else
                snapshot.InternalInput_JumpPressed_Count = baseline.InternalInput_JumpPressed_Count;
            if ((changeMask & 8) != 0)
                snapshot.InternalInput_LeftClickPressed_Count = reader.ReadPackedUIntDelta(baseline.InternalInput_LeftClickPressed_Count, compressionModel);
            else
                snapshot.InternalInput_LeftClickPressed_Count = baseline.InternalInput_LeftClickPressed_Count;
            if ((changeMask & 16) != 0)
                snapshot.InternalInput_LeftClickReleased_Count = reader.ReadPackedUIntDelta(baseline.InternalInput_LeftClickReleased_Count, compressionModel);
            else
                snapshot.InternalInput_LeftClickReleased_Count = baseline.InternalInput_LeftClickReleased_Count;
            if ((changeMask & 32) != 0)
                snapshot.InternalInput_TeleportPressed_Count = reader.ReadPackedUIntDelta(baseline.InternalInput_TeleportPressed_Count, compressionModel);
            else
                snapshot.InternalInput_TeleportPressed_Count = baseline.InternalInput_TeleportPressed_Count;
            // The id and spawn tick are read in the same order they were written, signed and then
            // unsigned. They fall back to the baseline as a pair when bit 6 is clear.
            if ((changeMask & 64) != 0)
            {
                snapshot.InternalInput_HoverTarget = reader.ReadPackedIntDelta(baseline.InternalInput_HoverTarget, compressionModel);
                snapshot.InternalInput_HoverTargetSpawnTick = reader.ReadPackedUIntDelta(baseline.InternalInput_HoverTargetSpawnTick, compressionModel);
            }
            else
            {
                snapshot.InternalInput_HoverTarget = baseline.InternalInput_HoverTarget;
                snapshot.InternalInput_HoverTargetSpawnTick = baseline.InternalInput_HoverTargetSpawnTick;
            }
            if ((changeMask & 128) != 0)
                snapshot.InternalInput_HoverDistance = reader.ReadPackedFloatDelta(baseline.InternalInput_HoverDistance, compressionModel);
            else
                snapshot.InternalInput_HoverDistance = baseline.InternalInput_HoverDistance;
            // Reads back the single raw ShiftHold bit, giving 0 or 1 in the snapshot.
            if ((changeMask & 256) != 0)
                snapshot.InternalInput_ShiftHold = reader.ReadRawBits(1);
            else
                snapshot.InternalInput_ShiftHold = baseline.InternalInput_ShiftHold;
            if ((changeMask & 512) != 0)
                snapshot.Tick = reader.ReadPackedUIntDelta(baseline.Tick, compressionModel);
            else
                snapshot.Tick = baseline.Tick;
        }

        /// <summary>
        /// The public entry points reinterpret raw pointers as Snapshot or as the buffer element
        /// type through TypeCast. Callers must pass memory that is at least SizeInSnapshot or
        /// ComponentSize bytes and laid out for that type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(component));
        }

        /// <summary>
        /// Forwards both snapshot pointers and the interpolation factors unchanged; the result
        /// depends only on snapshotBefore.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] IntPtr snapshotBefore, [NoAlias][ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        /// <summary>
        /// The mask is written into changeMaskData at startOffset, and Serialize reads it from the
        /// same place.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// The snapshot is modified in place through the ref cast, so the memory behind
        /// snapshotData holds predicted values after this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// These static methods exist so SetupFunctionPointers can wrap them in
        /// PortableFunctionPointer. MonoPInvokeCallback lets them be called back through a native
        /// function pointer under AOT, and BurstCompile with DisableDirectCall compiles them for
        /// that path.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerializeBuffer(
            IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, int count,
            IntPtr baselines,
            ref DataStreamWriter writer, ref StreamCompressionModel compressionModel,
            IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            // Delegates the per-element loop over dynamic buffer data to
            // BufferSerializationHelper. A fresh instance of this struct is passed as the
            // per-element serializer.
            BufferSerializationHelper<
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>, Snapshot,
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer>.PostSerializeBuffers(snapshotData, snapshotOffset, snapshotStride,
                maskOffsetInBits, changeMaskBits, count, baselines, ref writer,
                compressionModel, entityStartBit,
                snapshotDynamicDataPtr, dynamicSizePerEntity, dynamicSnapshotMaxOffset,
                new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer());
        }

        /// <summary>
        /// Serializes a batch of buffers, passing through the dynamic snapshot offset by ref so the
        /// helper can advance it as it appends each entity's buffer data.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_SerializeBuffer(
            IntPtr stateData,
            IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits,
            IntPtr componentData, IntPtr componentDataLen, int count, [NoAlias] IntPtr baselines,
            ref DataStreamWriter writer, ref StreamCompressionModel compressionModel,
            IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, ref int dynamicSnapshotDataOffset,
            IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset)
        {
            BufferSerializationHelper<
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>, Snapshot,
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer>.SerializeBuffers(stateData, snapshotData, snapshotOffset, snapshotStride,
                maskOffsetInBits, changeMaskBits, componentData, componentDataLen, count, baselines, ref writer,
                compressionModel, entityStartBit, snapshotDynamicDataPtr, ref dynamicSnapshotDataOffset,
                dynamicSizePerEntity, dynamicSnapshotMaxOffset,
                new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer());
        }

        /// <summary>
        /// Copies count buffers of elements into snapshot storage with the given strides. Each
        /// element goes through CopyToSnapshot on the supplied instance.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(
            IntPtr stateData,
            IntPtr snapshotData, int snapshotOffset, int snapshotStride,
            IntPtr componentData, int componentStride, int count)
        {
            BufferSerializationHelper<
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>, Snapshot,
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer>.CopyBuffersToSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride,
                componentData, componentStride, count,
                new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer());
        }

        /// <summary>
        /// The reverse of AOT_CopyToSnapshot: fills buffer elements from snapshot storage through
        /// CopyFromSnapshot.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(
            IntPtr stateData,
            IntPtr snapshotData, int snapshotOffset, int snapshotStride,
            IntPtr componentData, int componentStride, int count)
        {
            BufferSerializationHelper<
                Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>, Snapshot,
                RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer>.CopyBuffersFromSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride,
                componentData, componentStride, count,
                new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer());
        }

        /// <summary>
        /// Because the struct holds no state, constructing a new instance per call is equivalent to
        /// reusing one.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var snapshotInterpolationSerializer = new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer();
            snapshotInterpolationSerializer.RestoreFromBackup(componentData, backupData);
        }

        /// <summary>
        /// Function-pointer form of PredictDelta, so the snapshot at snapshotData is overwritten
        /// with predicted values.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var snapshotInterpolationSerializer = new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer();
            snapshotInterpolationSerializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        /// <summary>
        /// Note the argument order: the snapshot and baseline pointers arrive first here but are
        /// passed last to Deserialize.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var snapshotInterpolationSerializer = new RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataGhostComponentSerializer();
            snapshotInterpolationSerializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// TypeCast returns a ref, but assigning it to a var copies the Snapshot, so the prediction
        /// changes only the local copy and leaves the memory at baseline0 untouched. The current
        /// snapshot is then delta-written against that predicted copy. Because the deltas are
        /// relative to predicted values, decoding requires rebuilding the identical predicted
        /// baseline from the same three baselines.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline0, [ReadOnly][NoAlias] IntPtr baseline1, [ReadOnly][NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            var predictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref predictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Single-pass variant that skips a separate CalculateChangeMask call. It still leaves the
        /// mask in changeMaskData when it finishes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [ReadOnly][NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Two-pass variant: it relies on a mask already stored at startOffset by
        /// CalculateChangeMask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] IntPtr snapshot, [ReadOnly][NoAlias] IntPtr baseline, [ReadOnly][NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// The snapshot pointer is written and the baseline pointer is only read. Both must be
        /// Snapshot-sized.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Field-by-field copy from backup to component; see RestoreFromBackupGenerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias][ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(component), ref GhostComponentSerializer.TypeCast<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(backup));
        }

        /// <summary>
        /// Returns the cached State. The State is built on the first call and rebuilt on later
        /// calls until SetupFunctionPointers succeeds, because s_StateInitialized only becomes true
        /// when that returns true. Until then the returned State has no function pointers set. The
        /// statics are shared by every world in the process, so the first successful call decides
        /// the cached result.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (s_StateInitialized == false)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 4625573734461363102,
                    ComponentType = ComponentType.ReadWrite<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(),
                    ComponentSize = UnsafeUtility.SizeOf<Unity.NetCode.InputBufferData<FirstPersonPlayerCommands>>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.OnlyPredictedClients | GhostSendType.OnlyInterpolatedClients,
                    SendToOwner = SendToOwnerType.SendToNonOwner,
                    VariantHash = 15107508484469169426,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0 rather than the size UnsafeUtility
                // reports.
                if (s_State.ComponentType.IsZeroSized) s_State.ComponentSize = 0;
                // The function pointers are assigned into s_State through ref, so they persist in
                // the cached copy that later calls return.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Fills the State's seven function-pointer slots only when the world's flags match one of
        /// three masks. Each mask combines the lowest bit with one higher bit, and a test passes
        /// only when all bits of that mask are set.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            if (((int)systemState.WorldUnmanaged.Flags & 257) == 257
                || ((int)systemState.WorldUnmanaged.Flags & 513) == 513
                || ((int)systemState.WorldUnmanaged.Flags & 1025) == 1025
                )
            {
                state.PostSerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeBufferDelegate>(AOT_PostSerializeBuffer);
                state.SerializeBuffer = new PortableFunctionPointer<GhostComponentSerializer.SerializeBufferDelegate>(AOT_SerializeBuffer);
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
                state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
                return true;
            }
            // Returning false leaves the pointers unset and makes GetState try again on its next
            // call, possibly from a different world.
            return false;
        }
        /// <summary>
        /// These explicit interface members forward to the public methods, so calls through
        /// IGhostSerializer and direct calls share one implementation.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }
        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        void Unity.NetCode.IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
        /// <summary>
        /// Reports the same 10 bits that every mask method reads and writes, so callers can reserve
        /// matching space in the mask buffer.
        /// </summary>
        public int ChangeMaskSizeInBits
        {
            get
            {
                return ChangeMaskBits;
            }
        }
        /// <summary>
        /// Always true because the Snapshot carries serialized fields.
        /// </summary>
        public bool HasGhostFields
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Matches SnapshotSize in GetState, because both come from
        /// UnsafeUtility.SizeOf&lt;Snapshot&gt;().
        /// </summary>
        public int SizeInSnapshot
        {
            get
            {
                return UnsafeUtility.SizeOf<Snapshot>();
            }
        }
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds. It is never reset, so the cached
        /// State is then returned for the rest of the process.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Shared, lazily built serializer description returned by GetState.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
    }
}
