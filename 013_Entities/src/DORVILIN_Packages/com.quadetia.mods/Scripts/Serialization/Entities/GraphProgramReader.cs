/*
 * Checks and reads a packed binary graph program in which a 16-byte header is followed by a table
 * of 20-byte event entries and then a flat array of 32-byte instructions, all read as 4-byte
 * fields. Validate must succeed before the other readers are trusted, because it proves the byte
 * length matches the declared counts, the entries are strictly sorted and each entry's instruction
 * range is contiguous. Find then binary-searches that sorted table. Instruction decodes one
 * command. GraphWireDecoder checks a command's payload against a separate data blob and, through
 * Apply, writes the decoded bytes into an entity's chunk memory or dynamic buffer.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;

namespace DORVILIN.Serialization.Wire.Entities
{
    /// <summary>Validates and reads graph programs.</summary>
    public static class GraphProgramReader
    {
        /// <summary>
        /// FormatVersion is the newest layout; version 1 programs are still accepted and have their
        /// world filled in by DefaultWorld.
        /// </summary>
        public const uint Magic = 0x5047_4348, FormatVersion = 2;
        /// <summary>
        /// Header fields are magic at 0, version at 4, entry count at 8 and instruction count at
        /// 12; instructions start right after the entry table.
        /// </summary>
        public const int HeaderSize = 16, EntrySize = 20, InstructionSize = 32;

        /// <summary>Validates the complete program.</summary>
        public static CodecResult Validate(
            ref GraphProgramStorage program, ref BlobArray<byte> data, out int errorIndex)
        {
            // Stays -1 unless an instruction check fails, in which case it holds that
            // instruction's index.
            errorIndex = -1;
            if (!ComponentCodecs.IsReady) return CodecResult.NotInitialized;
            ref var bytes = ref program.Bytes;
            // The header length is checked first so the reads at offsets 4, 8 and 12 stay inside
            // the blob.
            if (bytes.Length < HeaderSize || Read(ref bytes, 0) != Magic) return CodecResult.InvalidRecord;
            uint version = Read(ref bytes, 4);
            if (version is not 1 and not 2) return CodecResult.EntityVersionMismatch;
            int entryCount = EntryCount(ref program),
                instructions = InstructionCount(ref program);
            // Counts above int.MaxValue come back negative from the uint cast. The sum uses long
            // so large counts cannot wrap, and the length must match exactly: 2 entries and 3
            // instructions need 16 + 40 + 96 = 152 bytes.
            if (entryCount < 0 || instructions < 0
                || (long)HeaderSize + (long)entryCount * EntrySize + (long)instructions * InstructionSize != bytes.Length)
                return CodecResult.InvalidRecord;
            int expectedFirst = 0;
            var previous = new ActionOverrideEvent();
            for (int entry = 0; entry < entryCount; entry++)
            {
                // Only the low byte of the stored action type reaches the event, so the raw field
                // is reread to reject values that the byte cast would truncate.
                var action = Entry(ref program, entry, out int first, out int count);
                uint action_type = Read(
                    ref bytes, HeaderSize + entry * EntrySize);
                // Entries must rise strictly under Compare, which rules out duplicates and is what
                // Find's binary search relies on. They must also tile the instruction array in
                // order with non-empty ranges: first must equal the running total of earlier
                // counts.
                if (action_type > byte.MaxValue
                    || action.ActionType == ActionType.None
                    || entry != 0 && Compare(in previous, in action) >= 0
                    || first != expectedFirst || count <= 0 || (long)first + count > instructions)
                    return CodecResult.InvalidRecord;
                for (int index = first; index < first + count; index++)
                {
                    errorIndex = index;
                    int base_ = HeaderSize + entryCount * EntrySize + index * InstructionSize;
                    // The enabled flag at offset 24 must be 0 or 1. The world byte must be zero in
                    // version 1 and between 1 and 3 in version 2.
                    uint world = Read(ref bytes, base_ + 28);
                    if (Read(ref bytes, base_ + 24) > 1
                        || (version == 1 ? world != 0 : world is < 1 or > 3))
                        return CodecResult.InvalidRecord;
                    var command = Instruction(ref program, index);
                    // Version 1 stores no world, so one is derived from the component type and the
                    // event before the checks.
                    if (version == 1)
                        command.World = DefaultWorld(command.Payload.TypeId, action.ActionType);
                    var result = ValidateInstruction(in command, in action, version, ref data);
                    if (result != CodecResult.Success) return result;
                }
                previous = action;
                expectedFirst += count;
            }
            errorIndex = -1;
            // Reaching the last entry with a total below the instruction count means trailing
            // instructions belong to no entry.
            return expectedFirst == instructions ? CodecResult.Success : CodecResult.InvalidRecord;
        }

        static CodecResult ValidateInstruction(
            in GraphInstruction command, in ActionOverrideEvent action,
            uint format, ref BlobArray<byte> data)
        {
            // Opcodes run from 1 to 8, and the per-instruction version must be 1 whatever the
            // program format is.
            if ((uint)command.Opcode is < 1 or > 8)
                return CodecResult.UnsupportedOpcode;
            if (command.Version != 1)
                return CodecResult.UnsupportedVersion;
            var type = ComponentCodecs.GetComponentType(command.Payload.TypeId);
            if (type.TypeIndex == TypeIndex.Null) return CodecResult.UnsupportedType;
            bool network = ComponentCodecs.IsNetworkComponent(command.Payload.TypeId);
            if (!IsUiWorldAllowed(command.Payload.TypeId, command.Opcode, command.World))
                return CodecResult.InvalidCommand;
            // Only format 2 programs get these world rules. Initialization commands must target
            // both worlds, and commands on network components in other events must target the
            // server.
            if (format >= FormatVersion && ResolveEvent(action.ActionType) != ActionType.None)
            {
                if (action.ActionType == ActionType.Initialization)
                {
                    if (command.World != DORVILINComponentWorld.Both)
                        return CodecResult.InvalidCommand;
                }
                else if (network && command.World != DORVILINComponentWorld.Server)
                    return CodecResult.InvalidCommand;
            }
            // Network components can never be removed, and they can be added only during
            // Initialization.
            if (network && (command.Opcode == GraphOpcode.RemoveComponent
                || action.ActionType != ActionType.Initialization
                && (command.Opcode is GraphOpcode.AddComponent or GraphOpcode.AddBuffer)))
                return CodecResult.InvalidCommand;
            // Only SetComponent and ReplaceBuffer carry payload bytes. Every other opcode must
            // leave the payload fields and, except SetEnabled, the enabled flag at zero.
            bool wire = command.Opcode is GraphOpcode.SetComponent or GraphOpcode.ReplaceBuffer;
            if (command.Opcode != GraphOpcode.SetEnabled && command.Enabled)
                return CodecResult.InvalidCommand;
            if (!wire && (command.Payload.Version != 0
                || command.Payload.DataOffset != 0
                || command.Payload.DataSize != 0 || command.Payload.ElementCount != 0))
                return CodecResult.InvalidCommand;
            if (command.Opcode == GraphOpcode.SetEnabled && !type.IsEnableable)
                return CodecResult.ComponentKindMismatch;
            if (command.Opcode is GraphOpcode.AddComponent or GraphOpcode.SetComponent
                && !type.IsComponent)
                return CodecResult.ComponentKindMismatch;
            if (command.Opcode is GraphOpcode.ReplaceBuffer or GraphOpcode.ClearBuffer or GraphOpcode.AddBuffer)
            {
                if (!type.IsBuffer) return CodecResult.ComponentKindMismatch;
            }
            // Payload-carrying commands are also checked against the data blob, including type
            // layout and native size.
            if (!wire) return CodecResult.Success;
            return GraphWireDecoder.Validate(in command.Payload, ref data, out _, out _);
        }

        public static int EntryCount(ref GraphProgramStorage program)
            => (int)Read(ref program.Bytes, 8);
        public static int InstructionCount(ref GraphProgramStorage program)
            => (int)Read(ref program.Bytes, 12);

        /// <summary>
        /// Reads the action type from the low byte at offset 0, two further event fields from
        /// offsets 4 and 8, and the instruction range from 12 and 16.
        /// </summary>
        public static ActionOverrideEvent Entry(
            ref GraphProgramStorage program, int index,
            out int first, out int count)
        {
            int base_ = HeaderSize + index * EntrySize;
            first = (int)Read(ref program.Bytes, base_ + 12);
            count = (int)Read(ref program.Bytes, base_ + 16);
            return new((ActionType)(byte)Read(ref program.Bytes, base_),
                Read(ref program.Bytes, base_ + 4), (int)Read(ref program.Bytes, base_ + 8));
        }

        /// <summary>Searches the deterministically sorted event table.</summary>
        public static bool Find(
            ref GraphProgramStorage program, in ActionOverrideEvent action,
            out int first, out int count)
        {
            // Unsupported event types fail at once, without searching.
            first = count = 0;
            if (ResolveEvent(action.ActionType) == ActionType.None) return false;
            int left = 0, right = EntryCount(ref program) - 1;
            while (left <= right)
            {
                // Standard binary search over the entry table. It is correct only because Validate
                // enforced strictly ascending order under Compare.
                int middle = left + (right - left) / 2;
                var entry = Entry(ref program, middle, out first, out count);
                int order = Compare(in entry, in action);
                if (order == 0) return true;
                if (order < 0) left = middle + 1; else right = middle - 1;
            }
            // On a miss, first and count are reset, because the last probe would otherwise leave a
            // stale range in them.
            first = count = 0;
            return false;
        }

        public static GraphInstruction Instruction(
            ref GraphProgramStorage program, int index)
        {
            // Instructions sit after the whole entry table, so their offset depends on the entry
            // count from the header.
            int base_ = HeaderSize + EntryCount(ref program) * EntrySize
                + index * InstructionSize;
            // The first word packs the opcode into its low 16 bits and the instruction version
            // into its high 16 bits.
            uint command = Read(ref program.Bytes, base_);
            return new GraphInstruction
            {
                Opcode = (GraphOpcode)(ushort)command, Version = (ushort)(command >> 16),
                Payload = new OverrideKey
                {
                    TypeId = Read(ref program.Bytes, base_ + 4),
                    Version = Read(ref program.Bytes, base_ + 8),
                    DataOffset = (int)Read(ref program.Bytes, base_ + 12),
                    DataSize = (int)Read(ref program.Bytes, base_ + 16),
                    ElementCount = (int)Read(ref program.Bytes, base_ + 20)
                },
                Enabled = Read(ref program.Bytes, base_ + 24) != 0,
                World = (DORVILINComponentWorld)(byte)Read(ref program.Bytes, base_ + 28)
            };
        }

        /// <summary>
        /// Orders events by action type as a byte, then ActionIndex, then InstanceID. This is the
        /// sort key Validate checks and Find searches on.
        /// </summary>
        public static int Compare(in ActionOverrideEvent a, in ActionOverrideEvent b)
        {
            int order = ((byte)a.ActionType).CompareTo((byte)b.ActionType);
            if (order == 0) order = a.ActionIndex.CompareTo(b.ActionIndex);
            if (order == 0) order = a.InstanceID.CompareTo(b.InstanceID);
            return order;
        }
        public static bool IsInitial(in ActionOverrideEvent action)
            => action.ActionType is ActionType.OnStart or ActionType.Initialization;

        /// <summary>
        /// Returns the type unchanged for the nine supported event kinds and None for everything
        /// else. Find and the format 2 world rules use None to skip an event.
        /// </summary>
        public static ActionType ResolveEvent(ActionType type) => type switch
        {
            ActionType.Initialization or ActionType.OnStart or ActionType.Raycast
            or ActionType.OnTriggerEnter or ActionType.OnTriggerStay or ActionType.OnTriggerExit
            or ActionType.OnCursorEnter or ActionType.OnCursorStay or ActionType.OnCursorExit => type,
            _ => ActionType.None
        };

        /// <summary>
        /// Adding or setting UiPanelState or PointerHintState is allowed only in the client world.
        /// Every other opcode, type id zero and every other type pass this check.
        /// </summary>
        public static bool IsUiWorldAllowed(
            uint typeId, GraphOpcode opcode, DORVILINComponentWorld world)
            => opcode is not (GraphOpcode.AddComponent or GraphOpcode.SetComponent)
            || typeId == 0 || (typeId != ComponentCodecs.GetTypeId<UiPanelState>()
                && typeId != ComponentCodecs.GetTypeId<PointerHintState>())
            || world == DORVILINComponentWorld.Client;

        /// <summary>
        /// Non-network components take their registered world. Network components run in both
        /// worlds during Initialization and only on the server otherwise, which matches what format
        /// 2 requires.
        /// </summary>
        public static DORVILINComponentWorld DefaultWorld(uint typeId, ActionType action)
            => !ComponentCodecs.IsNetworkComponent(typeId)
                ? ComponentCodecs.GetWorld(typeId)
            : action == ActionType.Initialization ? DORVILINComponentWorld.Both : DORVILINComponentWorld.Server;

        /// <summary>
        /// Reads four bytes at the given offset with no bounds check of its own. Callers depend on
        /// Validate's length check, or on the header size check for the header fields.
        /// </summary>
        static unsafe uint Read(ref BlobArray<byte> bytes, int offset)
            => WirePrimitives.Read((byte*)bytes.GetUnsafePtr() + offset, sizeof(uint));
    }

    /// <summary>Bridges the compiled command payload to the generic wire format.</summary>
    public static class GraphWireDecoder
    {
        /// <summary>
        /// Copies the payload fields into the generic wire record shape that ComponentCodecs
        /// validates and deserializes.
        /// </summary>
        public static WireRecord GetRecord(in OverrideKey key)
            => new() { TypeId = key.TypeId, Version = key.Version, Offset = key.DataOffset,
                ByteLength = key.DataSize, ElementCount = key.ElementCount };

        public static unsafe CodecResult Validate(
            in OverrideKey key, ref BlobArray<byte> data, out ComponentType type, out int nativeSize)
        {
            type = default; nativeSize = 0;
            var record = GetRecord(in key);
            // Checks the record's offset, length and count against the data blob before any layout
            // lookup.
            var result = ComponentCodecs.ValidateRecord(
                ref record, (byte*)data.GetUnsafePtr(), data.Length);
            if (result != CodecResult.Success) return result;
            bool buffer = false; int elementSize = 0;
            ComponentCodecs.GetLayout(key.TypeId, key.Version,
                out elementSize, out nativeSize, out buffer);
            type = ComponentCodecs.GetComponentType(key.TypeId);
            if (type.TypeIndex == TypeIndex.Null) return CodecResult.UnsupportedType;
            // Zero-sized components carry no bytes, so no layout comparison applies to them.
            if (type.IsZeroSized) return CodecResult.Success;
            var info = TypeManager.GetTypeInfo(type.TypeIndex);
            // The layout must agree with the runtime type on whether it is a buffer, the type must
            // be a component or a buffer, and the native size must equal the buffer element size
            // or the component's chunk size.
            return type.IsBuffer != buffer
                    || (!type.IsComponent && !type.IsBuffer
                        || nativeSize != (buffer ? info.ElementSize : info.SizeInChunk))
                ? CodecResult.ComponentKindMismatch : CodecResult.Success;
        }

        public static unsafe CodecResult Apply(
            ref SystemState state, Entity entity, in OverrideKey key,
            ref BlobArray<byte> data)
        {
            var result = Validate(in key, ref data, out var type, out int nativeSize);
            if (result != CodecResult.Success) return result;
            // Apply only overwrites existing data and never adds a missing component.
            if (!state.EntityManager.HasComponent(entity, type))
                return CodecResult.MissingComponent;
            if (type.IsZeroSized) return CodecResult.Success;
            // Pending jobs writing this type are completed first, so the direct chunk writes below
            // do not race them.
            ComponentCodecs.CompleteWriteDependency(key.TypeId, state.EntityManager);
            var location = state.GetEntityStorageInfoLookup()[entity];
            var handle = state.EntityManager.GetDynamicComponentTypeHandle(type);
            var record = GetRecord(in key);
            byte* source = (byte*)data.GetUnsafePtr();
            if (type.IsBuffer)
            {
                var access = location.Chunk.GetUntypedBufferAccessor(ref handle);
                // The buffer is resized to the element count without clearing it, then fully
                // overwritten with nativeSize * ElementCount bytes.
                access.ResizeUninitialized(location.IndexInChunk, key.ElementCount);
                return ComponentCodecs.DeserializeRecord(
                    ref record, source, data.Length,
                    access.GetUnsafePtr(location.IndexInChunk), nativeSize * key.ElementCount);
            }
            // Reinterprets the chunk's component column as bytes and steps to this entity's slot
            // by IndexInChunk * nativeSize.
            byte* destination = (byte*)NativeArrayUnsafeUtility.GetUnsafePtr(
                    location.Chunk.GetDynamicComponentDataArrayReinterpret<byte>(ref handle, nativeSize))
                + location.IndexInChunk * nativeSize;
            return ComponentCodecs.DeserializeRecord(
                ref record, source, data.Length, destination, nativeSize);
        }
    }
}
