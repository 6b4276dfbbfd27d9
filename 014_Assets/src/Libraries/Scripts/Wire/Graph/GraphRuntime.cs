/*
 * Chooses between two override formats for an entity: a compiled graph program in a GraphProgram
 * component, handed to GraphCommandRuntime, and legacy override maps keyed by ActionOverrideEvent,
 * handled here. In the legacy path, ValidateGraph checks types and payloads, InitializeCore
 * replays stored events phase by phase, and ApplyCore turns one event's state and payload entries
 * into command buffer operations. Accept splits network types, which are added to the prefab and
 * never removed, from local types that instances add and remove. PreparePrefab handles the network
 * half directly on the prefab, and Initialize handles the local half per instance.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Serialization.Wire.Entities
{
    public static class GraphRuntime
    {
        /// <summary>
        /// A GraphProgram whose blob was never created fails with InvalidInstruction rather than
        /// falling back to the legacy maps; the legacy check ignores the manager and world.
        /// </summary>
        public static CodecResult ValidateSpawn(EntityManager manager, Entity prefab, ref ComponentOverridesStorage legacy,
            ref BlobArray<byte> data, DORVILINComponentWorld world)
        {
            if (!manager.HasComponent<GraphProgram>(prefab)) return ValidateGraph(ref legacy, ref data);
            GraphProgram program = manager.GetComponentData<GraphProgram>(prefab);
            if (!program.Storage.IsCreated) return CodecResult.InvalidInstruction;
            return GraphCommandRuntime.ValidateSpawn(manager, prefab, ref program.Storage.Value, ref data, world);
        }

        /// <summary>
        /// source selects the format and, for graph programs, answers the presence checks, while
        /// commands are aimed at target. The first failure stops the remaining events, and commands
        /// already enqueued stay in the buffer.
        /// </summary>
        public static CodecResult RunInstance(
            EntityManager manager,
            Entity source,
            Entity target,
            ref ComponentOverridesStorage legacy,
            ref BlobArray<byte> data,
            NativeArray<ActionOverrideEvent> events,
            bool initialize,
            ref EntityCommandBuffer commands,
            DORVILINComponentWorld world)
        {
            if (manager.HasComponent<GraphProgram>(source))
            {
                GraphProgram program = manager.GetComponentData<GraphProgram>(source);
                if (!program.Storage.IsCreated) return CodecResult.InvalidInstruction;
                return GraphCommandRuntime.Execute(manager, source, target, ref program.Storage.Value, ref data, events, initialize, ref commands, world);
            }
            if (initialize)
            {
                CodecResult result = Initialize(target, ref legacy, ref data, ref commands, world);
                if (result != CodecResult.Success) return result;
            }
            for (int i = 0; i < events.Length; i++)
            {
                // Legacy events are applied to target, so the Server-side presence test for
                // network types reads target, not source.
                CodecResult result = Apply(manager, target, events[i], ref legacy, ref data, ref commands, world);
                if (result != CodecResult.Success) return result;
            }
            return CodecResult.Success;
        }

        /// <summary>
        /// Returns ScanFailed until the codec registry is ready. A network type with an inactive
        /// state must be enableable, because network types are only ever disabled, never removed;
        /// every payload must also decode against data.
        /// </summary>
        public static CodecResult ValidateGraph(ref ComponentOverridesStorage graph, ref BlobArray<byte> data)
        {
            if (!ComponentCodecs.IsReady) return CodecResult.ScanFailed;
            using (var states = graph.OverrideStates.GetValueArray(Allocator.Temp))
            foreach (OverrideKeyState state in states)
            {
                ComponentType type = ComponentCodecs.GetComponentType(state.TypeId);
                if (type.TypeIndex == TypeIndex.Null) return CodecResult.UnknownType;
                if (ComponentCodecs.IsNetworkComponent(state.TypeId) && !state.ActivState && !type.IsEnableable) return CodecResult.ContractMismatch;
            }
            using (var values = graph.Overrides.GetValueArray(Allocator.Temp))
            foreach (OverrideKey value in values)
            {
                OverrideKey key = value;
                CodecResult result = GraphWireDecoder.Validate(ref key, ref data, out _, out _);
                if (result != CodecResult.Success) return result;
            }
            return CodecResult.Success;
        }

        public static CodecResult PreparePrefab(EntityManager manager, Entity entity,
            ref ComponentOverridesStorage graph, ref BlobArray<byte> data)
        {
            if (manager.HasComponent<GraphProgram>(entity))
            {
                GraphProgram program = manager.GetComponentData<GraphProgram>(entity);
                if (!program.Storage.IsCreated) return CodecResult.InvalidInstruction;
                return GraphCommandRuntime.PreparePrefab(manager, entity, ref program.Storage.Value, ref data);
            }
            CodecResult result = ValidateGraph(ref graph, ref data);
            if (result != CodecResult.Success) return result;
            using var overrideStates = graph.OverrideStates.GetValueArray(Allocator.Temp);
            using var runtimeOverrides = graph.Overrides.GetValueArray(Allocator.Temp);
            // Network types are added straight through the EntityManager before InitializeCore, so
            // its value and enabled commands find them on playback.
            foreach (OverrideKeyState state in overrideStates) EnsureNetworkComponent(manager, entity, state.TypeId);
            foreach (OverrideKey item in runtimeOverrides) EnsureNetworkComponent(manager, entity, item.TypeId);
            var commands = new EntityCommandBuffer(Allocator.Temp);
            try
            {
                // With networkOnly set, only network types in any world are initialized here.
                // Commands play back only on success, but types added above remain on the prefab
                // even on failure.
                result = InitializeCore(entity, ref graph, ref data, ref commands, DORVILINComponentWorld.Both, true);
                if (result == CodecResult.Success) commands.Playback(manager);
                return result;
            }
            finally
            {
                commands.Dispose();
            }
        }

        private static void EnsureNetworkComponent(EntityManager manager, Entity entity, uint id)
        {
            if (!ComponentCodecs.IsNetworkComponent(id)) return;
            ComponentType type = ComponentCodecs.GetComponentType(id);
            if (manager.HasComponent(entity, type)) return;
            manager.AddComponent(entity, type);
            if (type.IsEnableable) manager.SetComponentEnabled(entity, type, false);
        }

        public static CodecResult Initialize(Entity entity, ref ComponentOverridesStorage graph,
            ref BlobArray<byte> data, ref EntityCommandBuffer commands, DORVILINComponentWorld world)
        {
            if (world != DORVILINComponentWorld.Server && world != DORVILINComponentWorld.Client) return CodecResult.InvalidArgument;
            CodecResult result = ValidateGraph(ref graph, ref data);
            if (result != CodecResult.Success) return result;
            return InitializeCore(entity, ref graph, ref data, ref commands, world, false);
        }

        /// <summary>
        /// Key arrays of these multi-maps can repeat a key once per value, so keys are merged into
        /// one set and each event is applied once. Phases run by the integer value of ActionType,
        /// so every Initialization entry is enqueued before any OnStart entry, and keys outside
        /// that range are never applied. The default EntityManager is harmless because Accept
        /// returns before using it when initialize is set.
        /// </summary>
        private static CodecResult InitializeCore(Entity entity, ref ComponentOverridesStorage graph,
            ref BlobArray<byte> data, ref EntityCommandBuffer commands, DORVILINComponentWorld world, bool networkOnly)
        {
            using (var stateKeys = graph.OverrideStates.GetKeyArray(Allocator.Temp))
            using (var dataKeys = graph.Overrides.GetKeyArray(Allocator.Temp))
            using (var all = new NativeHashSet<ActionOverrideEvent>(stateKeys.Length + dataKeys.Length + 1, Allocator.Temp))
            {
                foreach (ActionOverrideEvent key in stateKeys) all.Add(key);
                foreach (ActionOverrideEvent key in dataKeys) all.Add(key);
                for (int phase = (int)ActionType.Initialization; phase <= (int)ActionType.OnStart; phase++)
                    foreach (ActionOverrideEvent key in all)
                        if ((int)key.ActionType == phase)
                        {
                            CodecResult result = ApplyCore(default(EntityManager), entity, key, ref graph, ref data, ref commands, world, true, networkOnly);
                            if (result != CodecResult.Success) return result;
                        }
            }
            return CodecResult.Success;
        }

        public static CodecResult Apply(EntityManager manager, Entity entity, in ActionOverrideEvent action,
            ref ComponentOverridesStorage graph, ref BlobArray<byte> data, ref EntityCommandBuffer commands, DORVILINComponentWorld world)
        {
            if (world != DORVILINComponentWorld.Server && world != DORVILINComponentWorld.Client) return CodecResult.InvalidArgument;
            // An entity with a graph program runs as its own source and target, with one event and
            // no initialization; the legacy maps are then unused.
            if (manager.HasComponent<GraphProgram>(entity))
            {
                using var buffer = new NativeArray<ActionOverrideEvent>(1, Allocator.Temp);
                var single = buffer;
                single[0] = action;
                return RunInstance(manager, entity, entity, ref graph, ref data, single, false, ref commands, world);
            }
            return ApplyCore(manager, entity, action, ref graph, ref data, ref commands, world, false, false);
        }

        /// <summary>
        /// During initialization a type passes when its network flag equals networkOnly and its
        /// codec world overlaps world. Otherwise the world must overlap; local types always pass,
        /// and network types pass only on the Server when the entity already has them.
        /// </summary>
        private static bool Accept(EntityManager manager, Entity entity, uint id, DORVILINComponentWorld world, bool initialize, bool networkOnly)
        {
            bool network = ComponentCodecs.IsNetworkComponent(id);
            if (initialize) return network == networkOnly && (ComponentCodecs.GetWorld(id) & world) != 0;
            if ((ComponentCodecs.GetWorld(id) & world) == DORVILINComponentWorld.None) return false;
            if (!network) return true;
            return world == DORVILINComponentWorld.Server && manager.HasComponent(entity, ComponentCodecs.GetComponentType(id));
        }

        private static unsafe CodecResult ApplyCore(
            EntityManager manager,
            Entity entity,
            in ActionOverrideEvent action,
            ref ComponentOverridesStorage graph,
            ref BlobArray<byte> data,
            ref EntityCommandBuffer commands,
            DORVILINComponentWorld world,
            bool initialize,
            bool networkOnly)
        {
            if (!ComponentCodecs.IsReady) return CodecResult.ScanFailed;
            // A continue inside these do-while loops jumps to the while condition, so the iterator
            // still advances past skipped entries.
            if (graph.OverrideStates.TryGetFirstValue(action, out OverrideKeyState state, out var stateIterator))
                do
                {
                    ComponentType type = ComponentCodecs.GetComponentType(state.TypeId);
                    // An unresolved type fails before Accept, so it stops the event even when the
                    // entry would have been filtered out.
                    if (type.TypeIndex == TypeIndex.Null) return CodecResult.UnknownType;
                    if (!Accept(manager, entity, state.TypeId, world, initialize, networkOnly)) continue;
                    bool network = ComponentCodecs.IsNetworkComponent(state.TypeId);
                    if (network && !type.IsEnableable && !state.ActivState) return CodecResult.ContractMismatch;
                    // Local types are removed when inactive and added otherwise; network types
                    // only get their enabled bit. An active enableable state under Initialization
                    // enqueues enabled false, while the same state under OnStart enqueues true.
                    if (!network && !state.ActivState) commands.RemoveComponent(entity, type);
                    else
                    {
                        if (!network) commands.AddComponent(entity, type);
                        if (type.IsEnableable) commands.SetComponentEnabled(entity, type, state.ActivState && !(action.ActionType == ActionType.Initialization));
                    }
                } while (graph.OverrideStates.TryGetNextValue(out state, ref stateIterator));
            // Payloads follow the state entries of the same event, so a component added above
            // exists when its value is written on playback.
            if (!graph.Overrides.TryGetFirstValue(action, out OverrideKey payload, out var keyIterator)) return CodecResult.Success;
            do
            {
                if (ComponentCodecs.GetComponentType(payload.TypeId).TypeIndex == TypeIndex.Null) return CodecResult.UnknownType;
                if (!Accept(manager, entity, payload.TypeId, world, initialize, networkOnly)) continue;
                WireRecord record = GraphWireDecoder.GetRecord(ref payload);
                CodecResult result = ComponentCodecs.Enqueue(ref record, (byte*)data.GetUnsafePtr(), data.Length, entity, ref commands);
                if (result != CodecResult.Success) return result;
                ComponentType type = ComponentCodecs.GetComponentType(payload.TypeId);
                // Writing a value also enables an enableable type, except under Initialization,
                // where it is left disabled.
                if (type.IsEnableable) commands.SetComponentEnabled(entity, type, !(action.ActionType == ActionType.Initialization));
            } while (graph.Overrides.TryGetNextValue(out payload, ref keyIterator));
            return CodecResult.Success;
        }
    }
}
