/*
 * Builds a readable error message when a graph prefab fails to initialize, listing each rule its
 * stored graph data breaks. Describe picks one of two checks: if the entity carries a
 * GraphProgram, CheckProgram walks every instruction of every entry; otherwise CheckOverrides
 * walks the override states and stored values of the passed ComponentOverridesStorage. Both append
 * to one shared list of problem strings and validate stored values against the same byte blob.
 * Whether the entity has PhysicsVelocity stands for having a physics body, and this changes the
 * moving-platform rules. TypeName turns a component type into a short label for the messages.
 */
using System.Collections.Generic;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Entities;
using Unity.Physics;

namespace DORVILIN.Systems
{
    public static class GraphPrefabDiagnostics
    {
        public static string Describe(EntityManager manager, Entity entity, CodecResult result,
            ref ComponentOverridesStorage graph, ref BlobArray<byte> data)
        {
            var name = manager.GetName(entity);
            var problems = new List<string>();
            // PhysicsVelocity alone counts as a physics body here; the flag feeds both the message
            // tag and the moving-platform checks in CheckProgram.
            var physics = manager.HasComponent<PhysicsVelocity>(entity);

            if (manager.HasComponent<GraphProgram>(entity))
            {
                var program = manager.GetComponentData<GraphProgram>(entity);
                // A GraphProgram whose blob is not created is reported as one problem and its
                // entries are not walked.
                if (!program.Storage.IsCreated)
                {
                    problems.Add("the graph program is empty");
                }
                else
                {
                    CheckProgram(ref program.Storage.Value, ref data, physics, problems);
                }
            }
            else
            {
                // Without a GraphProgram the override storage is checked instead, and the physics
                // flag plays no part on this path.
                CheckOverrides(ref graph, ref data, problems);
            }

            // Each problem goes on its own line after " - ", e.g. two problems give two such
            // lines; with none, a fixed line says no command matched a known rule.
            return $"Cannot initialize graph prefab {entity} \"{(string.IsNullOrEmpty(name) ? "(no name)" : name)}\": {result}" +
                   (physics ? " [physics body]" : "") +
                   (problems.Count > 0 ? "\n - " + string.Join("\n - ", problems) : "\n - no single command matched a known rule");
        }

        /// <summary>
        /// Each entry gives a start and count into one flat instruction list, e.g. start 4 and
        /// count 2 check instructions 4 and 5 for that entry's action. The checks are independent,
        /// so one instruction can add several problems.
        /// </summary>
        static void CheckProgram(ref GraphProgramStorage program, ref BlobArray<byte> data, bool physics, List<string> problems)
        {
            var platformId = ComponentCodecs.GetTypeId<MovingPlatformTag>();
            var start = 0;
            var count = 0;
            // These outputs of Validate are required by its signature but not read here.
            var decodedType = default(ComponentType);
            var decodedSize = 0;
            for (var i = 0; i < GraphProgramReader.EntryCount(ref program); i++)
            {
                var action = GraphProgramReader.Entry(ref program, i, out start, out count);
                for (var index = start; index < start + count; index++)
                {
                    var instruction = GraphProgramReader.Instruction(ref program, index);
                    var typeId = instruction.Payload.TypeId;
                    var type = ComponentCodecs.GetComponentType(typeId);
                    var label = $"{action.ActionType}: {instruction.Opcode} {TypeName(type)}";

                    // An unknown type id is reported once and every later check for that
                    // instruction is skipped.
                    if (type.TypeIndex == TypeIndex.Null)
                    {
                        problems.Add($"{label} - unknown component type {typeId}");
                        continue;
                    }

                    if (instruction.Opcode == GraphOpcode.SetEnabled && !type.IsEnableable)
                    {
                        problems.Add($"{label} - this component cannot be enabled / disabled");
                    }

                    if (instruction.Opcode == GraphOpcode.AddComponent || instruction.Opcode == GraphOpcode.SetComponent)
                    {
                        if (!type.IsComponent)
                        {
                            problems.Add($"{label} - it is a buffer, not a component");
                        }
                    }

                    if (instruction.Opcode == GraphOpcode.AddBuffer || instruction.Opcode == GraphOpcode.ReplaceBuffer || instruction.Opcode == GraphOpcode.ClearBuffer)
                    {
                        if (!type.IsBuffer)
                        {
                            problems.Add($"{label} - it is a component, not a buffer");
                        }
                    }

                    // A moving-platform tag may be removed from an object without a physics body,
                    // but any other opcode on it needs one.
                    if (typeId == platformId && instruction.Opcode != GraphOpcode.RemoveComponent && !physics)
                    {
                        problems.Add($"{label} - a moving platform needs a physics body (Rigidbody / PhysicsBody)");
                    }

                    // Allows refuses transform motion on a physics body and physics motion without
                    // one, while remove and clear opcodes always pass.
                    if (!MovingPlatformRuntime.Allows(typeId, instruction.Opcode, physics))
                    {
                        problems.Add($"{label}" + (physics
                            ? " - moves the object through its transform, but the object has a physics body; move it with physics instead"
                            : " - physics motion on an object without a physics body"));
                    }

                    // Only the opcodes that carry a value have that value decoded against the data
                    // blob.
                    if (instruction.Opcode == GraphOpcode.SetComponent || instruction.Opcode == GraphOpcode.ReplaceBuffer)
                    {
                        var outcome = GraphWireDecoder.Validate(ref instruction.Payload, ref data, out decodedType, out decodedSize);
                        if (outcome != CodecResult.Success)
                        {
                            problems.Add($"{label} - stored value: {outcome}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two passes: override states flag unknown types and network components switched off
        /// that are not enableable, then every stored override value is validated.
        /// </summary>
        static void CheckOverrides(ref ComponentOverridesStorage graph, ref BlobArray<byte> data, List<string> problems)
        {
            var decodedType = default(ComponentType);
            var decodedSize = 0;
            using (var states = graph.OverrideStates.GetValueArray(Unity.Collections.Allocator.Temp))
            {
                foreach (var state in states)
                {
                    var type = ComponentCodecs.GetComponentType(state.TypeId);
                    if (type.TypeIndex == TypeIndex.Null)
                    {
                        problems.Add($"unknown component type {state.TypeId}");
                    }
                    else if (ComponentCodecs.IsNetworkComponent(state.TypeId) && !state.ActivState && !type.IsEnableable)
                    {
                        problems.Add($"{TypeName(type)} - a network component switched off by the graph, but it cannot be disabled");
                    }
                }
            }

            using (var keys = graph.Overrides.GetValueArray(Unity.Collections.Allocator.Temp))
            {
                foreach (var entry in keys)
                {
                    // Copied to a local because Validate takes it by ref and a foreach iteration
                    // variable cannot be passed by ref.
                    var key = entry;
                    var outcome = GraphWireDecoder.Validate(ref key, ref data, out decodedType, out decodedSize);
                    if (outcome != CodecResult.Success)
                    {
                        problems.Add($"{TypeName(ComponentCodecs.GetComponentType(key.TypeId))} - stored value: {outcome}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns "?" for a null type index, otherwise the managed type name, falling back to the
        /// ComponentType string when no managed type is found.
        /// </summary>
        static string TypeName(ComponentType type)
        {
            if (type.TypeIndex == TypeIndex.Null)
            {
                return "?";
            }
            var managed = TypeManager.GetType(type.TypeIndex);
            return managed != null ? managed.Name : type.ToString();
        }
    }
}
