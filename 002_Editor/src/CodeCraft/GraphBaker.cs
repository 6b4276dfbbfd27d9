/*
 * Records graph commands and serialized component data at bake time, then writes them as blob
 * assets and buffers on one extra entity. A second class encodes instructions, grouped by event,
 * into a validated binary program. GraphBaker's public add, set, remove and buffer methods all end
 * in Append; the ones that carry data first pass through AppendPayload, which serializes into one
 * shared byte list and stores the byte offset in an OverrideKey. Targets must be registered
 * through AddOverrideEntity before Complete, which checks every command target and builds the
 * output. GraphProgramBuilder can also be filled from legacy state and payload arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVILIN.Collections;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.Hybrid.Baking;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public class GraphBaker
    {
        public readonly IBaker Baker;
        /// <summary>
        /// Commands in the order they were appended; each record's Order field is its index in this
        /// list.
        /// </summary>
        private readonly List<GraphCommandBakingRecord> _commands = new();

        public void AddCommand(Entity target, in ActionOverrideEvent action,
            in GraphInstruction instruction)
        {
            Append(target, in action, in instruction);
        }

        public void AddComponent<T>(Entity target, in ActionOverrideEvent action,
            DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IComponentData
        {
            Append(target, in action, GraphInstruction.ForType(GraphOpcode.AddComponent,
                RequireTypeId<T>(), world: world));
        }

        /// <summary>
        /// A state-only type may only be passed with its default value. That case becomes a plain
        /// AddComponent with no payload, and any other value throws. Other types emit AddComponent
        /// followed by SetComponent with the serialized value.
        /// </summary>
        public unsafe void AddComponent<T>(Entity target, in ActionOverrideEvent action,
            T value, DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IComponentData
        {
            if (ComponentCodecs.IsStateOnly(RequireTypeId<T>()))
            {
                if (!EqualityComparer<T>.Default.Equals(value, default))
                {
                    throw new InvalidOperationException("State-only graph components cannot carry data: " + typeof(T));
                }

                AddComponent<T>(target, in action, world);
                return;
            }

            // The value is a by-value copy on the stack, so its address stays valid for the
            // synchronous serialize call; count 1 means a single element.
            AppendPayload(target, in action, GraphOpcode.SetComponent, &value, 1, world, true);
        }

        public void RemoveComponent<T>(Entity target, in ActionOverrideEvent action,
            DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged
        {
            Append(target, in action, GraphInstruction.ForType(GraphOpcode.RemoveComponent,
                RequireTypeId<T>(), world: world));
        }

        public unsafe void SetComponent<T>(Entity target, in ActionOverrideEvent action,
            T value, DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IComponentData
        {
            AppendPayload(target, in action, GraphOpcode.SetComponent, &value, 1, world);
        }

        public void SetEnabled<T>(Entity target, in ActionOverrideEvent action,
            bool enabled, DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged
        {
            Append(target, in action, GraphInstruction.ForType(GraphOpcode.SetEnabled,
                RequireTypeId<T>(), enabled, world));
        }

        public void AddBuffer<T>(Entity target, in ActionOverrideEvent action,
            DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IBufferElementData
        {
            Append(target, in action, GraphInstruction.ForType(GraphOpcode.AddBuffer,
                RequireTypeId<T>(), world: world));
        }

        /// <summary>
        /// An empty array logs a warning and emits only AddBuffer. Otherwise AddBuffer is followed
        /// by ReplaceBuffer, so the buffer exists before its contents are written.
        /// </summary>
        public void AddBuffer<T>(Entity target, in ActionOverrideEvent action, T[] values,
            DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IBufferElementData
        {
            if (values.Length == 0)
            {
                Debug.LogWarning($"DynamicBuffer values by type {typeof(T)} is empty");
                AddBuffer<T>(target, in action, world);
                return;
            }

            AddBuffer<T>(target, in action, world);
            ReplaceBuffer(target, in action, values, world);
        }

        public void ClearBuffer<T>(Entity target, in ActionOverrideEvent action,
            DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IBufferElementData
        {
            Append(target, in action, GraphInstruction.ForType(GraphOpcode.ClearBuffer,
                RequireTypeId<T>(), world: world));
        }

        public unsafe void ReplaceBuffer<T>(Entity target, in ActionOverrideEvent action,
            T[] values, DORVILINComponentWorld world = DORVILINComponentWorld.None)
            where T : unmanaged, IBufferElementData
        {
            if (values == null) throw new ArgumentNullException(nameof(values));

            // Pinning stops the array from moving while the serializer reads it through the raw
            // pointer.
            fixed (T* payload = values)
            {
                AppendPayload(target, in action, GraphOpcode.ReplaceBuffer, payload, values.Length, world);
            }
        }

        /// <summary>
        /// Serializes count elements of T into a new byte array sized by the codec layout, then
        /// appends the instruction(s) and the bytes to the shared data list. When addComponent is
        /// true, an AddComponent instruction for the same type goes in just before the payload
        /// instruction.
        /// </summary>
        private unsafe void AppendPayload<T>(
            Entity target,
            in ActionOverrideEvent action,
            GraphOpcode opcode,
            T* source,
            int count,
            DORVILINComponentWorld world,
            bool addComponent = false)
            where T : unmanaged
        {
            // The key must be created before the bytes are appended, because CreateKey takes
            // DataOffset from the current length of _allDatas. For example, with 12 bytes already
            // stored, a layout size of 8 and count 3, the offset is 12, the size is 24 and the
            // list then grows to 36.
            var key = CreateKey<T>(count);
            var bytes = new byte[key.DataSize];
            fixed (byte* destination = bytes)
            {
                RequireSuccess(ComponentCodecs.Serialize(source, count, destination, bytes.Length),
                    typeof(T));
            }

            if (addComponent)
            {
                Append(target, in action, GraphInstruction.ForType(GraphOpcode.AddComponent,
                    key.TypeId, world: world));
            }

            Append(target, in action, GraphInstruction.WithPayload(opcode, ref key, world));
            // The bytes are appended only after Serialize has succeeded, so a failed encode leaves
            // both the command list and the data list unchanged.
            _allDatas.AddRange(bytes);
        }

        private void Append(Entity target, in ActionOverrideEvent action,
            in GraphInstruction instruction)
        {
            // Both a real entity and a real event are required. A command for Entity.Null or
            // ActionType.None is refused here rather than at Complete.
            if (target == Entity.Null || action.ActionType == ActionType.None)
            {
                throw new ArgumentException("A graph command requires a target entity and event.");
            }

            _commands.Add(new GraphCommandBakingRecord
            {
                Target = target,
                Event = action,
                Instruction = instruction,
                Order = _commands.Count
            });
        }

        /// <summary>
        /// Null until AddAnimationClipsToBake is first called.
        /// </summary>
        public List<AnimationClip> AnimationClips { get; private set; }
        /// <summary>
        /// One shared byte pool for every payload; each OverrideKey's DataOffset and DataSize
        /// address a slice of it, and Complete copies it as a whole into the data blob.
        /// </summary>
        private readonly List<byte> _allDatas;
        /// <summary>
        /// Maps an instance ID to its baked entity. TryAdd in the registration methods means the
        /// first entity registered for an ID wins, and later ones for the same ID are ignored.
        /// </summary>
        public readonly Dictionary<int, Entity> Entities;

        public GraphBaker(CodeCraftScenario scenario, IBaker baker)
        {
            Baker = baker;
            Entities = new Dictionary<int, Entity>();
            _allDatas = new List<byte>();
        }

        public void AddOverrideEntity(GameObject source,int instanceID,TransformUsageFlags flags = TransformUsageFlags.Dynamic)
        {
            var entity = Baker.GetEntity(source,flags);
            Entities.TryAdd(instanceID, entity);
        }

        public void AddOverrideEntity(GameObject source, TransformUsageFlags flags = TransformUsageFlags.Dynamic)
        {
            var entity = Baker.GetEntity(source,flags);
            // Uses the GameObject's own instance ID as the key, so a later lookup has to use that
            // same ID.
            Entities.TryAdd(source.GetInstanceID(),entity);
        }

        public void AddOverrideEntity(Entity entity, int instanceID)
        {
            Entities.TryAdd(instanceID, entity);
        }

        public Entity GetEntity(int instanceID)
        {
            // An ID that was never registered gives Entity.Null instead of throwing.
            return Entities.GetValueOrDefault(instanceID, Entity.Null);
        }

        public Entity CreateAdditionalEntity(TransformUsageFlags usageFlags)
        {
            return Baker.CreateAdditionalEntity(usageFlags);
        }

        /// <summary>
        /// Builds the payload key from the type's current codec version and its per-element memory
        /// size. The checked multiplication throws OverflowException if size times count does not
        /// fit in an int.
        /// </summary>
        private OverrideKey CreateKey<T>(int count) where T : unmanaged
        {
            var typeId = RequireTypeId<T>();
            var version = ComponentCodecs.CurrentVersion(typeId);
            RequireSuccess(ComponentCodecs.GetLayout(typeId, version,
                    out var memorySize, out _, out _),
                typeof(T));
            return new OverrideKey
            {
                TypeId = typeId,
                Version = version,
                DataOffset = _allDatas.Count,
                DataSize = checked(memorySize * count),
                ElementCount = count
            };
        }

        private static uint RequireTypeId<T>() where T : unmanaged
        {
            // The codec tables must be ready before any type ID can be resolved, so every typed
            // command fails early until they are.
            if (!ComponentCodecs.IsReady)
            {
                throw new InvalidOperationException(
                    "Finish wire codec regeneration before baking graphs.");
            }

            var typeId = ComponentCodecs.GetTypeId<T>();
            // A type ID of 0 means the type has no registered wire ID.
            if (typeId == 0)
            {
                throw new InvalidOperationException(
                    "Register a permanent wire ID and regenerate codecs: " + typeof(T));
            }

            return typeId;
        }

        private static void RequireSuccess(CodecResult result, Type type)
        {
            // CodecResult.None is the success value here; any other result becomes an exception
            // that names the type and the result.
            if (result != CodecResult.None)
            {
                throw new InvalidOperationException(
                    "Graph wire encoding failed for " + type + ": " + result);
            }
        }

        public void AddAnimationClipsToBake(AnimationClip[] clips)
        {
            AnimationClips ??= new List<AnimationClip>();
            AnimationClips.AddRange(clips);
        }


        /// <summary>
        /// Checks that commands have targets, then builds an entity blob and a data blob and
        /// attaches everything to one extra entity. Nothing is emitted when there are no registered
        /// entities or no commands. Commands with no registered entities, or commands whose target
        /// is not a registered entity value, throw.
        /// </summary>
        public void Complete()
        {
            if (Entities.Count == 0 && _commands.Count != 0)
            {
                throw new InvalidOperationException(
                    "Register the command target through AddOverrideEntity first.");
            }

            if (Entities.Count == 0) return;
            if (_commands.Count == 0) return;

            // Matching is done on entity values, not on IDs, so a target is accepted if any
            // registered ID maps to it.
            var knownEntities = new HashSet<Entity>(Entities.Values);
            foreach (var command in _commands)
            {
                if (!knownEntities.Contains(command.Target))
                {
                    throw new InvalidOperationException(
                        "Register the command target through AddOverrideEntity first.");
                }
            }

            var entityBuilder = new BlobBuilder(Allocator.Temp);
            var dataBuilder = new BlobBuilder(Allocator.Temp);
            try
            {
                ref var root = ref entityBuilder.ConstructRoot<CodeCraftEntityStorage>();
                ref var dataRoot = ref dataBuilder.ConstructRoot<CodeCraftDataStorage>();
                entityBuilder.AllocateMultiHashMap(ref root.OverrideStatesComponents, 1);
                entityBuilder.AllocateMultiHashMap(ref root.OverridesComponents, 1);
                // The data blob receives an exact copy of the shared payload bytes, so the offsets
                // stored in the commands' keys stay valid inside it.
                var bytes = dataBuilder.Allocate(ref dataRoot.AllDatas, _allDatas.Count);
                for (var i = 0; i < _allDatas.Count; i++)
                {
                    bytes[i] = _allDatas[i];
                }

                // The blobs are created with persistent allocation, so they outlive the temporary
                // builders that are disposed in finally. AddBlobAsset hands them to the baker.
                var entityBlob = entityBuilder.CreateBlobAssetReference<CodeCraftEntityStorage>(Allocator.Persistent);
                var dataBlob = dataBuilder.CreateBlobAssetReference<CodeCraftDataStorage>(Allocator.Persistent);
                Baker.AddBlobAsset(ref entityBlob, out _);
                Baker.AddBlobAsset(ref dataBlob, out _);

                var contextEntity = Baker.CreateAdditionalEntity(TransformUsageFlags.None);
                // Lists every registered entity on the context entity.
                var targetBuffer = Baker.AddBuffer<EntityOverride>(contextEntity);
                foreach (var entity in Entities.Values)
                {
                    targetBuffer.Add(new EntityOverride { Value = entity });
                }

                Baker.AddComponent(contextEntity, new CodeCraftAsset { Storage = entityBlob });
                Baker.AddComponent(contextEntity, new CodeCraftDataAsset { Storage = dataBlob });
                // The records buffer type is marked BakingType, so this buffer exists only during
                // baking. It is appended in command order, so Order matches the buffer index.
                var commandBuffer = Baker.AddBuffer<GraphCommandBakingRecord>(contextEntity);
                foreach (var command in _commands)
                {
                    commandBuffer.Add(command);
                }

                // These two buffers are added empty.
                Baker.AddBuffer<ActionOverrideEventForInput>(contextEntity);
                Baker.AddBuffer<ActionOverrideEventCopy>(contextEntity);
            }
            finally
            {
                entityBuilder.Dispose();
                dataBuilder.Dispose();
            }
        }
    }

    /// <summary>
    /// One recorded command: which entity, which event, which instruction and its position in the
    /// append sequence.
    /// </summary>
    [BakingType]
    public struct GraphCommandBakingRecord : IBufferElementData, IComparable<GraphCommandBakingRecord>
    {
        public Entity Target;
        public ActionOverrideEvent Event;
        public GraphInstruction Instruction;
        public int Order;

        /// <summary>
        /// Sorting by Order restores the sequence in which the commands were appended, whatever the
        /// buffer's later order.
        /// </summary>
        public int CompareTo(GraphCommandBakingRecord other)
        {
            return Order.CompareTo(other.Order);
        }
    }

    public sealed class GraphProgramBuilder
    {
        /// <summary>
        /// Instructions grouped per event; within one event they keep the order in which Add was
        /// called.
        /// </summary>
        private readonly Dictionary<ActionOverrideEvent, List<GraphInstruction>> _entries =
            new();

        public void Add(in ActionOverrideEvent action, in GraphInstruction command)
        {
            // An event whose type resolves to None cannot be addressed by the program, so it is
            // refused.
            if (GraphProgramReader.ResolveEvent(action.ActionType) == ActionType.None)
            {
                throw new ArgumentException("A command requires a supported event.");
            }

            var instruction = command;
            // An instruction with no world gets a default chosen by GraphProgramReader from its
            // payload type and event type. The copy is changed; the caller's value is not.
            if (instruction.World == DORVILINComponentWorld.None)
            {
                instruction.World = GraphProgramReader.DefaultWorld(
                    command.Payload.TypeId, action.ActionType);
            }

            if (!_entries.TryGetValue(action, out var instructions))
            {
                _entries.Add(action, instructions = new List<GraphInstruction>());
            }

            instructions.Add(instruction);
        }

        /// <summary>
        /// Lays out a byte program: a header, one entry per event in sorted order, then every
        /// instruction in a contiguous run. Each entry stores the index of its first instruction
        /// and its count. For example, event A with 3 instructions and event B with 1 get start 0
        /// count 3 and start 3 count 1. The result is then validated against the data bytes.
        /// </summary>
        public BlobAssetReference<GraphProgramStorage> Build(ref BlobArray<byte> data)
        {
            var actions = new List<ActionOverrideEvent>(_entries.Keys);
            // Sorting the events makes the layout independent of dictionary enumeration order.
            actions.Sort((a, b) => GraphProgramReader.Compare(ref a, ref b));
            var commandCount = 0;
            foreach (var action in actions)
            {
                commandCount = checked(commandCount + _entries[action].Count);
            }

            var builder = new BlobBuilder(Allocator.Temp);
            try
            {
                ref var root = ref builder.ConstructRoot<GraphProgramStorage>();
                var bytes = builder.Allocate(ref root.Bytes,
                    checked(GraphProgramReader.HeaderSize + actions.Count * GraphProgramReader.EntrySize + commandCount * GraphProgramReader.InstructionSize));
                // Header fields at bytes 0, 4, 8 and 12 are the magic value, the format version,
                // the event count and the total instruction count.
                Write(bytes, 0, GraphProgramReader.Magic);
                Write(bytes, 4, GraphProgramReader.FormatVersion);
                Write(bytes, 8, (uint)actions.Count);
                Write(bytes, 12, (uint)commandCount);

                var writtenCommands = 0;
                for (var actionIndex = 0; actionIndex < actions.Count; actionIndex++)
                {
                    var action = actions[actionIndex];
                    var instructions = _entries[action];
                    var actionOffset = GraphProgramReader.HeaderSize + actionIndex * GraphProgramReader.EntrySize;
                    Write(bytes, actionOffset, (uint)action.ActionType);
                    Write(bytes, actionOffset + 4, action.ActionIndex);
                    Write(bytes, actionOffset + 8, (uint)action.InstanceID);
                    // writtenCommands has not yet been advanced for this event's instructions, so
                    // it is the index of this event's first instruction.
                    Write(bytes, actionOffset + 12, (uint)writtenCommands);
                    Write(bytes, actionOffset + 16, (uint)instructions.Count);
                    foreach (var instruction in instructions)
                    {
                        var offset = GraphProgramReader.HeaderSize + actions.Count * GraphProgramReader.EntrySize + writtenCommands++ * GraphProgramReader.InstructionSize;
                        // The opcode takes the low bits and the instruction's Version is shifted
                        // up 16 bits, so both share one 32-bit word.
                        Write(bytes, offset, (uint)instruction.Opcode |
                            ((uint)instruction.Version << 16));
                        Write(bytes, offset + 4, instruction.Payload.TypeId);
                        Write(bytes, offset + 8, instruction.Payload.Version);
                        Write(bytes, offset + 12, (uint)instruction.Payload.DataOffset);
                        Write(bytes, offset + 16, (uint)instruction.Payload.DataSize);
                        Write(bytes, offset + 20, (uint)instruction.Payload.ElementCount);
                        Write(bytes, offset + 24, instruction.Enabled ? 1u : 0u);
                        Write(bytes, offset + 28, (uint)instruction.World);
                    }
                }

                var reference = builder
                    .CreateBlobAssetReference<GraphProgramStorage>(Allocator.Persistent);
                var location = 0;
                // The built program is checked against the supplied data bytes. On failure the
                // blob is disposed before throwing, and the message reports the failing
                // instruction location.
                var result = GraphProgramReader.Validate(ref reference.Value, ref data,
                    out location);
                if (result != CodecResult.None)
                {
                    reference.Dispose();
                    throw new InvalidOperationException(
                        $"Graph program instruction {location}: {result}.");
                }

                return reference;
            }
            finally
            {
                builder.Dispose();
            }
        }

        /// <summary>
        /// Turns legacy state and payload arrays into instructions. Duplicate entries for the same
        /// event and type collapse when they are equal and throw when they differ. All state
        /// instructions are added before any payload instructions, so within one event the adds and
        /// removes come before the data writes.
        /// </summary>
        public static GraphProgramBuilder FromLegacy(
            NativeArray<OverrideStateElement> states,
            NativeArray<OverrideKeyElement> records)
        {
            var builder = new GraphProgramBuilder();
            var exactAdds = new Dictionary<(ActionOverrideEvent action, uint type), OverrideKeyState>();
            foreach (var state in states)
            {
                var key = (state.Event, state.OverrideState.TypeId);
                if (exactAdds.TryGetValue(key, out var existing) &&
                    !existing.Equals(state.OverrideState))
                {
                    throw new InvalidOperationException(
                        "Conflicting graph states for " + state.Event);
                }

                exactAdds[key] = state.OverrideState;
            }

            var commands = new List<(ActionOverrideEvent action, uint type)>(exactAdds.Keys);
            // Sorting by event and then by type ID gives a fixed instruction order regardless of
            // dictionary order.
            commands.Sort(Compare);
            foreach (var command in commands)
            {
                var state = exactAdds[command];
                var network = ComponentCodecs.IsNetworkComponent(state.TypeId);
                // A non-network exit event is moved onto the enter event. The enabled flags below
                // still test the original event, so a non-network exit state is recorded under
                // enter with enabled false.
                var action = InstanceAction(command.action, network);
                var componentType = ComponentCodecs.GetComponentType(state.TypeId);
                // Non-network components are added or removed according to their state. Network
                // components only get a RequireComponent instruction.
                if (!network)
                {
                    builder.Add(action, GraphInstruction.ForType(
                        state.ActivState ? GraphOpcode.AddComponent : GraphOpcode.RemoveComponent,
                        state.TypeId));
                }
                else
                {
                    builder.Add(action, GraphInstruction.ForType(
                        GraphOpcode.RequireComponent, state.TypeId));
                }

                if (!componentType.IsEnableable) continue;
                // Enableable network components always get an enable flag. Non-network ones get it
                // only when active, since an inactive one has just been removed. The flag is true
                // only for an active state whose original event is not OnTriggerExit.
                if (network || state.ActivState)
                {
                    builder.Add(action, GraphInstruction.ForType(GraphOpcode.SetEnabled,
                        state.TypeId, state.ActivState && (command.action.ActionType != ActionType.OnTriggerExit)));
                }
            }

            var preparedKeys = new Dictionary<(ActionOverrideEvent action, uint type), OverrideKey>();
            foreach (var record in records)
            {
                var key = (record.Event, record.OverrideKey.TypeId);
                if (preparedKeys.TryGetValue(key, out var existing) &&
                    !existing.Equals(record.OverrideKey))
                {
                    throw new InvalidOperationException(
                        "Conflicting graph payloads for " + record.Event +
                        ". Use an explicit command sequence.");
                }

                preparedKeys[key] = record.OverrideKey;
            }

            var preparedCommands = new List<(ActionOverrideEvent action, uint type)>(
                preparedKeys.Keys);
            preparedCommands.Sort(Compare);
            foreach (var command in preparedCommands)
            {
                var key = preparedKeys[command];
                var action = InstanceAction(command.action,
                    ComponentCodecs.IsNetworkComponent(key.TypeId));
                var component = ComponentCodecs.GetComponentType(key.TypeId);
                // Only non-network types get an AddBuffer or AddComponent first; network types
                // receive just the payload write.
                if (!ComponentCodecs.IsNetworkComponent(key.TypeId))
                {
                    builder.Add(action, GraphInstruction.ForType(
                        component.IsBuffer ? GraphOpcode.AddBuffer : GraphOpcode.AddComponent,
                        key.TypeId));
                }

                builder.Add(action, GraphInstruction.WithPayload(
                    component.IsBuffer ? GraphOpcode.ReplaceBuffer : GraphOpcode.SetComponent,
                    ref key));
                if (component.IsEnableable)
                {
                    // Enableable payload types are enabled unless the original event is
                    // OnTriggerExit, in which case they are disabled.
                    builder.Add(action, GraphInstruction.ForType(GraphOpcode.SetEnabled,
                        key.TypeId, command.action.ActionType != ActionType.OnTriggerExit));
                }
            }

            return builder;
        }

        /// <summary>
        /// Only non-network exits are rewritten to enter; network events pass through unchanged.
        /// The struct is a copy, so the caller's event is untouched.
        /// </summary>
        internal static ActionOverrideEvent InstanceAction(ActionOverrideEvent action,
            bool network)
        {
            if (!network && action.ActionType == ActionType.OnTriggerExit)
            {
                action.ActionType = ActionType.OnTriggerEnter;
            }

            return action;
        }

        /// <summary>
        /// Orders by event first, using the program's own event ordering, and then by type ID.
        /// </summary>
        private static int Compare((ActionOverrideEvent action, uint type) a,
            (ActionOverrideEvent action, uint type) b)
        {
            var result = GraphProgramReader.Compare(ref a.action, ref b.action);
            return result == 0 ? a.type.CompareTo(b.type) : result;
        }

        private static void Write(BlobBuilderArray<byte> bytes, int offset, uint value)
        {
            // Writes little-endian on any platform: 0x01020304 becomes the bytes 04, 03, 02, 01.
            for (var i = 0; i < 4; i++) bytes[offset + i] = (byte)(value >> (i * 8));
        }
    }
}
