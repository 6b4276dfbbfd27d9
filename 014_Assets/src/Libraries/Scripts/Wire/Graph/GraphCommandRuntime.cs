/*
 * Turns a compiled graph program into entity command buffer operations. Plan checks the program,
 * then walks its entries: first the initial entries when asked, then the given events in order. It
 * tests each instruction against the source entity's components and a running presence map, and
 * keeps only the instructions that still have an effect. Enqueue turns that list into commands on
 * a target. ValidateSpawn plans only for the result, Execute enqueues onto the caller's buffer,
 * and PreparePrefab first adds the program's network types to the prefab and then plays everything
 * back on it at once.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Generated;
using DORVILIN.Systems;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;
using UnityEngine;

namespace DORVILIN.Serialization.Wire.Entities
{
    public static class GraphCommandRuntime
    {
        /// <summary>
        /// Plans an instance initialization with no events and returns only its result, discarding
        /// the plan. Only exactly Server or Client is accepted; Both or None gives InvalidArgument.
        /// </summary>
        public static CodecResult ValidateSpawn(EntityManager manager, Entity source, ref GraphProgramStorage program, ref BlobArray<byte> data, DORVILINComponentWorld world)
        {
            if (world != DORVILINComponentWorld.Server && world != DORVILINComponentWorld.Client) return CodecResult.InvalidArgument;
            using var buffer = new NativeList<GraphInstruction>(Allocator.Temp);
            // A using variable is read-only and cannot be passed by ref, so Plan gets a copy of
            // the list struct; both share the same memory, which the using declaration frees on
            // return.
            var plan = buffer;
            return Plan(manager, source, ref program, ref data, default, true, world, false, ref plan);
        }

        public static CodecResult PreparePrefab(
            EntityManager manager,
            Entity entity,
            ref GraphProgramStorage program,
            ref BlobArray<byte> data)
        {
            using var buffer = new NativeList<GraphInstruction>(Allocator.Temp);
            var plan = buffer;
            // With world Both and preparePrefab set, the initial pass keeps only Initialization
            // instructions with an explicit world or a network type, and network types count as
            // present because the loop below adds them.
            CodecResult result = Plan(manager, entity, ref program, ref data, default, true, DORVILINComponentWorld.Both, true, ref plan);
            if (result != CodecResult.Success) return result;
            var commands = new EntityCommandBuffer(Allocator.Temp);
            // Tracks type ids already handled so a network type named in several instructions or
            // entries is added once; the extra slot keeps the capacity above zero.
            var added = new NativeHashSet<uint>(GraphProgramReader.InstructionCount(ref program) + 1, Allocator.Temp);
            try
            {
                for (int i = 0; i < GraphProgramReader.EntryCount(ref program); i++)
                {
                    ActionOverrideEvent action = GraphProgramReader.Entry(ref program, i, out int first, out int count);
                    // This loop covers every supported entry, not only initial ones, so a network
                    // type used only by a later event is still put on the prefab.
                    if (GraphProgramReader.ResolveEvent(action.ActionType) == ActionType.None)
                    {
                        Debug.LogWarning($"Graph on {entity}: unsupported event ID {(byte)action.ActionType}; entry skipped.");
                        continue;
                    }
                    for (int j = first; j < first + count; j++)
                    {
                        uint typeId = GraphProgramReader.Instruction(ref program, j).Payload.TypeId;
                        if (!ComponentCodecs.IsNetworkComponent(typeId) || !added.Add(typeId)) continue;
                        ComponentType type = ComponentCodecs.GetComponentType(typeId);
                        if (manager.HasComponent(entity, type)) continue;
                        // These structural commands are recorded before the planned ones in the
                        // same buffer, so on playback the types exist before any value or enabled
                        // command aimed at them; enableable ones start disabled.
                        commands.AddComponent(entity, type);
                        if (type.IsEnableable) commands.SetComponentEnabled(entity, type, false);
                    }
                }
                Enqueue(entity, ref data, plan.AsArray(), ref commands);
                commands.Playback(manager);
                return CodecResult.Success;
            }
            finally
            {
                added.Dispose();
                commands.Dispose();
            }
        }

        /// <summary>
        /// Presence and the network-type rule are read from source, but commands go to target
        /// through the caller's buffer, which is neither played back nor disposed here. A failed
        /// plan enqueues nothing.
        /// </summary>
        public static CodecResult Execute(
            EntityManager manager,
            Entity source,
            Entity target,
            ref GraphProgramStorage program,
            ref BlobArray<byte> data,
            NativeArray<ActionOverrideEvent> events,
            bool initialize,
            ref EntityCommandBuffer commands,
            DORVILINComponentWorld world)
        {
            if (world != DORVILINComponentWorld.Server && world != DORVILINComponentWorld.Client) return CodecResult.InvalidArgument;
            using var buffer = new NativeList<GraphInstruction>(Allocator.Temp);
            var plan = buffer;
            CodecResult result = Plan(manager, source, ref program, ref data, events, initialize, world, false, ref plan);
            if (result != CodecResult.Success) return result;
            Enqueue(target, ref data, plan.AsArray(), ref commands);
            return CodecResult.Success;
        }

        /// <summary>
        /// Builds the ordered instruction list used by every public entry point. The presence map
        /// carries each type's simulated state across all ranges: Add, Remove, Add of one type
        /// plans all three, while a repeated Add plans once.
        /// </summary>
        private static CodecResult Plan(
            EntityManager manager,
            Entity source,
            ref GraphProgramStorage program,
            ref BlobArray<byte> data,
            NativeArray<ActionOverrideEvent> events,
            bool initialize,
            DORVILINComponentWorld world,
            bool preparePrefab,
            ref NativeList<GraphInstruction> plan)
        {
            CodecResult result = GraphProgramReader.Validate(ref program, ref data, out _);
            if (result != CodecResult.Success) return result;
            result = ValidateMotion(manager, source, ref program);
            if (result != CodecResult.Success) return result;
            var presence = new NativeHashMap<uint, bool>(GraphProgramReader.InstructionCount(ref program) + 1, Allocator.Temp);
            try
            {
                if (initialize)
                    for (int i = 0; i < GraphProgramReader.EntryCount(ref program); i++)
                    {
                        ActionOverrideEvent action = GraphProgramReader.Entry(ref program, i, out int first, out int count);
                        if (!GraphProgramReader.IsInitial(ref action)) continue;
                        result = PlanRange(manager, source, ref program, action, first, count, world, true, preparePrefab, ref presence, ref plan);
                        if (result != CodecResult.Success) return result;
                    }
                for (int i = 0; i < events.Length; i++)
                {
                    ActionOverrideEvent action = events[i];
                    // An initial event passed by the caller fails the whole plan, while an event
                    // with no matching entry is just ignored.
                    if (GraphProgramReader.IsInitial(ref action)) return CodecResult.InvalidOpcode;
                    if (!GraphProgramReader.Find(ref program, ref action, out int first, out int count)) continue;
                    result = PlanRange(manager, source, ref program, action, first, count, world, false, false, ref presence, ref plan);
                    if (result != CodecResult.Success) return result;
                }
                return CodecResult.Success;
            }
            finally { presence.Dispose(); }
        }

        /// <summary>
        /// Apart from RequireComponent, MovingPlatformTag may only be added in the Initialization
        /// entry with world Both (else InvalidOpcode), and the source must then have
        /// PhysicsVelocity (else ContractMismatch). The second loop lets
        /// MovingPlatformRuntime.Allows veto any instruction.
        /// </summary>
        private static CodecResult ValidateMotion(EntityManager manager, Entity source, ref GraphProgramStorage program)
        {
            uint platformId = ComponentCodecs.GetTypeId<MovingPlatformTag>();
            bool hasPhysicsVelocity = manager.HasComponent<PhysicsVelocity>(source);
            for (int e = 0; e < GraphProgramReader.EntryCount(ref program); e++)
            {
                ActionOverrideEvent action = GraphProgramReader.Entry(ref program, e, out int first, out int count);
                for (int i = first; i < first + count; i++)
                {
                    GraphInstruction instruction = GraphProgramReader.Instruction(ref program, i);
                    if (instruction.Payload.TypeId == platformId && instruction.Opcode != GraphOpcode.RequireComponent)
                    {
                        if (instruction.Opcode != GraphOpcode.AddComponent || action.ActionType != ActionType.Initialization || instruction.World != DORVILINComponentWorld.Both)
                            return CodecResult.InvalidOpcode;
                        if (!hasPhysicsVelocity) return CodecResult.ContractMismatch;
                    }
                }
            }
            for (int i = 0; i < GraphProgramReader.InstructionCount(ref program); i++)
            {
                GraphInstruction instruction = GraphProgramReader.Instruction(ref program, i);
                if (!MovingPlatformRuntime.Allows(instruction.Payload.TypeId, instruction.Opcode, hasPhysicsVelocity))
                    return CodecResult.ContractMismatch;
            }
            return CodecResult.Success;
        }

        /// <summary>
        /// Each instruction is a local copy, so filling in a default world changes only what is
        /// planned, never the program.
        /// </summary>
        private static CodecResult PlanRange(
            EntityManager manager,
            Entity source,
            ref GraphProgramStorage program,
            in ActionOverrideEvent action,
            int first,
            int count,
            DORVILINComponentWorld world,
            bool initial,
            bool preparePrefab,
            ref NativeHashMap<uint, bool> presence,
            ref NativeList<GraphInstruction> plan)
        {
            for (int i = first; i < first + count; i++)
            {
                GraphInstruction instruction = GraphProgramReader.Instruction(ref program, i);
                uint typeId = instruction.Payload.TypeId;
                bool networkLocal = ComponentCodecs.IsNetworkComponent(typeId);
                bool defaultedWorld = instruction.World == DORVILINComponentWorld.None;
                if (defaultedWorld) instruction.World = GraphProgramReader.DefaultWorld(typeId, action.ActionType);
                // Because | binds tighter than &&, this reads Initialization and (explicit world
                // or network type). For example, an Initialization AddComponent with world None on
                // a local type gives false, so PreparePrefab skips it and ValidateSpawn or Execute
                // plans it.
                bool lifecycleWorld1 = action.ActionType == ActionType.Initialization && !defaultedWorld | networkLocal;
                if (initial && lifecycleWorld1 != preparePrefab) continue;
                if ((instruction.World & world) == DORVILINComponentWorld.None) continue;
                ComponentType type = ComponentCodecs.GetComponentType(typeId);
                // Outside prefab preparation, network types are planned only on the Server and
                // only if the source already has them; otherwise they are skipped silently.
                if (!preparePrefab && networkLocal && !(world == DORVILINComponentWorld.Server && manager.HasComponent(source, type))) continue;
                // Earlier instructions in this plan win; otherwise network types count as present
                // while preparing a prefab, and anything else is read from the source.
                if (!presence.TryGetValue(typeId, out bool current))
                    current = preparePrefab && networkLocal || manager.HasComponent(source, type);
                switch (instruction.Opcode)
                {
                    case GraphOpcode.AddComponent:
                    case GraphOpcode.AddBuffer:
                        if (current) continue;
                        presence[typeId] = true;
                        break;
                    case GraphOpcode.RemoveComponent:
                        if (!current) continue;
                        presence[typeId] = false;
                        break;
                    // Every other opcode needs the type present or the whole plan fails;
                    // RequireComponent only asserts this and is never planned.
                    default:
                        if (!current) return CodecResult.MissingComponentType;
                        if (instruction.Opcode == GraphOpcode.RequireComponent) continue;
                        break;
                }
                plan.Add(in instruction);
            }
            return CodecResult.Success;
        }

        /// <summary>
        /// Emits commands in plan order. AddBuffer becomes a plain AddComponent of the buffer type.
        /// SetComponent and ReplaceBuffer decode a wire record that reads from the data blob, and
        /// ClearBuffer enqueues a record carrying only the type id and the current codec version.
        /// </summary>
        private static unsafe void Enqueue(Entity entity, ref BlobArray<byte> data, NativeArray<GraphInstruction> plan, ref EntityCommandBuffer commands)
        {
            foreach (GraphInstruction instruction in plan)
            {
                ComponentType type = ComponentCodecs.GetComponentType(instruction.Payload.TypeId);
                switch (instruction.Opcode)
                {
                    case GraphOpcode.AddComponent:
                    case GraphOpcode.AddBuffer:
                        commands.AddComponent(entity, type);
                        break;
                    case GraphOpcode.RemoveComponent:
                        commands.RemoveComponent(entity, type);
                        break;
                    case GraphOpcode.SetEnabled:
                        commands.SetComponentEnabled(entity, type, instruction.Enabled);
                        break;
                    case GraphOpcode.SetComponent:
                    case GraphOpcode.ReplaceBuffer:
                        var payload = instruction.Payload;
                        WireRecord record = GraphWireDecoder.GetRecord(ref payload);
                        ComponentCodecs.Enqueue(ref record, (byte*)data.GetUnsafePtr(), data.Length, entity, ref commands);
                        break;
                    case GraphOpcode.ClearBuffer:
                        var empty = new WireRecord { TypeId = instruction.Payload.TypeId, Version = ComponentCodecs.CurrentVersion(instruction.Payload.TypeId) };
                        ComponentCodecs.Enqueue(ref empty, (byte*)data.GetUnsafePtr(), data.Length, entity, ref commands);
                        break;
                }
            }
        }
    }
}
