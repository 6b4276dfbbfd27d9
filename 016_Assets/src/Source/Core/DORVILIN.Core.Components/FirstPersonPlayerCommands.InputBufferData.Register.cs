/*
 * Converts one FirstPersonPlayerCommands input sample, wrapped in InputBufferData, to and from the
 * network stream. It has a plain form and a form packed as deltas against a baseline sample. Both
 * forms write the same fields in the same order: move and look vectors, four event counters, the
 * hover target, hover distance and the shift flag. Each Deserialize must read them back in exactly
 * that order. The hover target entity travels as a ghost id plus spawn tick and is mapped back to
 * a local entity through the receiver's ghost map. CalculateChangeMask reports whether a sample
 * differs from a baseline at all.
 */
using Unity.NetCode;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Networking.Transport;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;

namespace RalroLio
{
    /// <summary>
    /// Serves as the serializer type argument of the command send and receive systems; the explicit
    /// interface members at the end forward to the public methods.
    /// </summary>
    internal struct RalroLio_FirstPersonPlayerCommandsFirstPersonPlayerCommandsInputBufferDataSerializer : Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>
    {
        /// <summary>
        /// Writes every field at full width with no baseline, so the bytes depend only on this
        /// sample and the sender's ghost lookup.
        /// </summary>
        public void Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data)
        {
            writer.WriteFloat(data.InternalInput.MoveInput.x);
            writer.WriteFloat(data.InternalInput.MoveInput.y);
            writer.WriteFloat(data.InternalInput.LookYawPitchDegrees.x);
            writer.WriteFloat(data.InternalInput.LookYawPitchDegrees.y);
            // Only the Count of each event field is sent, as a full 32-bit value.
            writer.WriteUInt(data.InternalInput.JumpPressed.Count);
            writer.WriteUInt(data.InternalInput.LeftClickPressed.Count);
            writer.WriteUInt(data.InternalInput.LeftClickReleased.Count);
            writer.WriteUInt(data.InternalInput.TeleportPressed.Count);
            {
                var hoverTargetGhostInstance = default(Unity.NetCode.GhostInstance);
                var hoverTargetGhostInstanceCmpLookup = state.GhostFromEntity;
                // An entity can be referenced across the network only if it carries a
                // GhostInstance; its ghost id and spawn tick together identify it on the other
                // side.
                if (hoverTargetGhostInstanceCmpLookup.TryGetComponent(data.InternalInput.HoverTarget, out hoverTargetGhostInstance))
                {
                    writer.WriteInt(hoverTargetGhostInstance.ghostId);
                    writer.WriteUInt(hoverTargetGhostInstance.spawnTick.SerializedData);
                }
                else
                {
                    // Entity.Null or any entity without a GhostInstance goes out as id 0 with an
                    // invalid tick, which Deserialize turns into no target.
                    writer.WriteInt(0);
                    writer.WriteUInt(Unity.NetCode.NetworkTick.Invalid.SerializedData);
                }
            }
            writer.WriteFloat(data.InternalInput.HoverDistance);
            // The bool takes a whole byte here, 1 for true and 0 for false.
            writer.WriteByte((byte)((data.InternalInput.ShiftHold) ? 1 : 0));
        }

        /// <summary>
        /// Reads fields in the order Serialize wrote them; adding or reordering a field on one side
        /// only would shift every later read.
        /// </summary>
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data)
        {
            data.InternalInput.MoveInput.x = reader.ReadFloat();
            data.InternalInput.MoveInput.y = reader.ReadFloat();
            data.InternalInput.LookYawPitchDegrees.x = reader.ReadFloat();
            data.InternalInput.LookYawPitchDegrees.y = reader.ReadFloat();
            data.InternalInput.JumpPressed.Count = reader.ReadUInt();
            data.InternalInput.LeftClickPressed.Count = reader.ReadUInt();
            data.InternalInput.LeftClickReleased.Count = reader.ReadUInt();
            data.InternalInput.TeleportPressed.Count = reader.ReadUInt();
            {
                var hoverTargetId = reader.ReadInt();
                var hoverTargetSpawnTick = new Unity.NetCode.NetworkTick{SerializedData =  reader.ReadUInt()};
                // Cleared first, so the target stays Entity.Null when the id is 0 or no matching
                // ghost is found.
                data.InternalInput.HoverTarget = Entity.Null;
                if (hoverTargetId != 0)
                {
                    var hoverTargetEnt = Entity.Null;
                    // The map key needs both id and spawn tick, so a ghost not present locally, or
                    // one with a different spawn tick, leaves the target null.
                    if (state.ghostMap.TryGetValue(new Unity.NetCode.SpawnedGhost(){ghostId = hoverTargetId, spawnTick = hoverTargetSpawnTick}, out hoverTargetEnt))
                    {
                        data.InternalInput.HoverTarget = hoverTargetEnt;
                    }
                }
            }
            data.InternalInput.HoverDistance = reader.ReadFloat();
            // Any nonzero byte reads as true.
            data.InternalInput.ShiftHold = reader.ReadByte() != 0;
        }

        /// <summary>
        /// Packs each numeric field as a difference from the matching baseline field using the
        /// shared compression model, so values equal to the baseline cost few bits. The receiver
        /// must use the same baseline and model.
        /// </summary>
        public void Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline,
            Unity.Collections.StreamCompressionModel compressionModel)
        {
            writer.WritePackedFloatDelta(data.InternalInput.MoveInput.x, baseline.InternalInput.MoveInput.x, compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.MoveInput.y, baseline.InternalInput.MoveInput.y, compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.LookYawPitchDegrees.x, baseline.InternalInput.LookYawPitchDegrees.x, compressionModel);
            writer.WritePackedFloatDelta(data.InternalInput.LookYawPitchDegrees.y, baseline.InternalInput.LookYawPitchDegrees.y, compressionModel);
            // Event counters are packed as uint deltas, so a count of 7 against a baseline of 6
            // encodes only the difference of 1.
            writer.WritePackedUIntDelta(data.InternalInput.JumpPressed.Count, baseline.InternalInput.JumpPressed.Count, compressionModel);
            writer.WritePackedUIntDelta(data.InternalInput.LeftClickPressed.Count, baseline.InternalInput.LeftClickPressed.Count, compressionModel);
            writer.WritePackedUIntDelta(data.InternalInput.LeftClickReleased.Count, baseline.InternalInput.LeftClickReleased.Count, compressionModel);
            writer.WritePackedUIntDelta(data.InternalInput.TeleportPressed.Count, baseline.InternalInput.TeleportPressed.Count, compressionModel);
            {
                // The hover target is not delta-packed: it is written as a raw int and uint
                // exactly as in the plain form, whatever the baseline holds.
                var hoverTargetGhostInstance = default(Unity.NetCode.GhostInstance);
                var hoverTargetGhostInstanceCmpLookup = state.GhostFromEntity;
                if (hoverTargetGhostInstanceCmpLookup.TryGetComponent(data.InternalInput.HoverTarget, out hoverTargetGhostInstance))
                {
                    writer.WriteInt(hoverTargetGhostInstance.ghostId);
                    writer.WriteUInt(hoverTargetGhostInstance.spawnTick.SerializedData);
                }
                else
                {
                    writer.WriteInt(0);
                    writer.WriteUInt(Unity.NetCode.NetworkTick.Invalid.SerializedData);
                }
            }
            writer.WritePackedFloatDelta(data.InternalInput.HoverDistance, baseline.InternalInput.HoverDistance, compressionModel);
            // In this form the shift flag takes a single raw bit rather than a byte.
            writer.WriteRawBits((uint) ((data.InternalInput.ShiftHold) ? 1 : 0), 1);
        }

        /// <summary>
        /// Mirror of the packed Serialize: each delta is applied to the same baseline field, so a
        /// baseline that differs from the sender's changes every packed value read.
        /// </summary>
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline,
            Unity.Collections.StreamCompressionModel compressionModel)
        {
            data.InternalInput.MoveInput.x = reader.ReadPackedFloatDelta(baseline.InternalInput.MoveInput.x, compressionModel);
            data.InternalInput.MoveInput.y = reader.ReadPackedFloatDelta(baseline.InternalInput.MoveInput.y, compressionModel);
            data.InternalInput.LookYawPitchDegrees.x = reader.ReadPackedFloatDelta(baseline.InternalInput.LookYawPitchDegrees.x, compressionModel);
            data.InternalInput.LookYawPitchDegrees.y = reader.ReadPackedFloatDelta(baseline.InternalInput.LookYawPitchDegrees.y, compressionModel);
            data.InternalInput.JumpPressed.Count = reader.ReadPackedUIntDelta(baseline.InternalInput.JumpPressed.Count, compressionModel);
            data.InternalInput.LeftClickPressed.Count = reader.ReadPackedUIntDelta(baseline.InternalInput.LeftClickPressed.Count, compressionModel);
            data.InternalInput.LeftClickReleased.Count = reader.ReadPackedUIntDelta(baseline.InternalInput.LeftClickReleased.Count, compressionModel);
            data.InternalInput.TeleportPressed.Count = reader.ReadPackedUIntDelta(baseline.InternalInput.TeleportPressed.Count, compressionModel);
            {
                // Read raw, matching the raw hover-target write in the packed Serialize.
                var hoverTargetId = reader.ReadInt();
                var hoverTargetSpawnTick = new Unity.NetCode.NetworkTick{SerializedData =  reader.ReadUInt()};
                data.InternalInput.HoverTarget = Entity.Null;
                if (hoverTargetId != 0)
                {
                    var hoverTargetEnt = Entity.Null;
                    if (state.ghostMap.TryGetValue(new Unity.NetCode.SpawnedGhost(){ghostId = hoverTargetId, spawnTick = hoverTargetSpawnTick}, out hoverTargetEnt))
                    {
                        data.InternalInput.HoverTarget = hoverTargetEnt;
                    }
                }
            }
            data.InternalInput.HoverDistance = reader.ReadPackedFloatDelta(baseline.InternalInput.HoverDistance, compressionModel);
            // Reads back the single raw bit written for the shift flag.
            data.InternalInput.ShiftHold = reader.ReadRawBits(1) != 0u;
        }

        /// <summary>
        /// Compares every field of the snapshot with the baseline. Every comparison sets the same
        /// bit, so the result is 1 if any field differs and 0 if all match. For example, a change
        /// in HoverDistance alone from 2.5 to 3 still yields 1.
        /// </summary>
        public uint CalculateChangeMask(in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> snapshot, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline)
        {
            var changeMask = (uint) 0;
            changeMask |= (snapshot.InternalInput.MoveInput.x != baseline.InternalInput.MoveInput.x) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.MoveInput.y != baseline.InternalInput.MoveInput.y) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.LookYawPitchDegrees.x != baseline.InternalInput.LookYawPitchDegrees.x) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.LookYawPitchDegrees.y != baseline.InternalInput.LookYawPitchDegrees.y) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.JumpPressed.Count != baseline.InternalInput.JumpPressed.Count) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.LeftClickPressed.Count != baseline.InternalInput.LeftClickPressed.Count) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.LeftClickReleased.Count != baseline.InternalInput.LeftClickReleased.Count) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.TeleportPressed.Count != baseline.InternalInput.TeleportPressed.Count) ? (1u<<0) : 0;
            // Compared as entities, not as ghost ids, so two different non-ghost entities count as
            // a change even though both serialize as id 0.
            changeMask |= (snapshot.InternalInput.HoverTarget != baseline.InternalInput.HoverTarget) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.HoverDistance != baseline.InternalInput.HoverDistance) ? (1u<<0) : 0;
            changeMask |= (snapshot.InternalInput.ShiftHold != baseline.InternalInput.ShiftHold) ? (1u<<0) : 0;
            return changeMask;
        }
        /// <summary>
        /// Returns the command's type name as a 64-byte fixed string.
        /// </summary>
        public Unity.Collections.FixedString64Bytes ToFixedString()
        {
            return "DORVILIN.Components.FirstPersonPlayerCommands";
        }
        /// <summary>
        /// The explicit interface members forward to the public methods above, so callers that hold
        /// only the ICommandDataSerializer interface reach the same code.
        /// </summary>
        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>.Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data) { Serialize(ref writer, in state, in data); }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data) { Deserialize(ref reader, in state, ref data); }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>.Serialize(ref Unity.Collections.DataStreamWriter writer, in Unity.NetCode.RpcSerializerState state, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline,
            Unity.Collections.StreamCompressionModel compressionModel) { Serialize(ref writer, in state, in data, in baseline, compressionModel); }

        void Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.NetCode.RpcDeserializerState state, ref Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> data, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline,
            Unity.Collections.StreamCompressionModel compressionModel) { Deserialize(ref reader, in state, ref data, in baseline, compressionModel); }

        uint Unity.NetCode.ICommandDataSerializer<Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands>>.CalculateChangeMask(in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> snapshot, in Unity.NetCode.InputBufferData<DORVILIN.Components.FirstPersonPlayerCommands> baseline) { return CalculateChangeMask(in snapshot, in baseline); }
    }
}
