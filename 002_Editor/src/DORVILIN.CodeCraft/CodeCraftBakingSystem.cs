/*
 * Bakes graph data for each entity listed in the EntityOverride singleton buffer. For each one it
 * reads override states and override keys from the CodeCraftAsset storage and checks them against
 * the component codecs. It then writes an Overrides blob and a GraphProgram blob onto the entity
 * and registers both with the BakingSystem's BlobAssetStore. GraphCommandBakingRecord entries are
 * grouped by target entity, sorted, and appended to the program, but a command may not repeat an
 * event and type pair already produced by legacy data. Instance IDs of non-initial events are
 * written to the entity's EventedObjectElement buffer, replacing whatever it held before.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Collections;
using DORVILIN.Collections;
using DORVILIN.Core.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire.Entities;
using DORVILIN.Serialization.Wire.Generated;

namespace DORVILIN.CodeCraft
{
    [UpdateInGroup(typeof(PostBakingSystemGroup), OrderFirst = false, OrderLast = false)]
    [WorldSystemFilter(WorldSystemFilterFlags.BakingSystem)]
    public partial struct CodeCraftBakingSystem : ISystem
    {
        /// <summary>
        /// OnUpdate reads all three as singletons, so the system stays idle until each of them
        /// exists.
        /// </summary>
        public void OnCreate(ref SystemState state)
        {
            state.RequireForUpdate<CodeCraftAsset>();
            state.RequireForUpdate<CodeCraftDataAsset>();
            state.RequireForUpdate<EntityOverride>();
        }

        public void OnUpdate(ref SystemState state)
        {
            CodeCraftAsset graphAsset = SystemAPI.GetSingleton<CodeCraftAsset>();
            CodeCraftDataAsset dataAsset = SystemAPI.GetSingleton<CodeCraftDataAsset>();

            // If either blob is not yet built, the update ends without touching any entity.
            if (graphAsset.Storage.IsCreated == false || dataAsset.Storage.IsCreated == false)
                return;

            // Type lookups and wire validation below depend on the codec tables, so baking fails
            // loudly rather than producing partial graphs.
            if (ComponentCodecs.IsReady == false)
                throw new InvalidOperationException("Finish wire regeneration before baking graphs.");

            var entityOverrides = SystemAPI.GetSingletonBuffer<EntityOverride>();
            // The buffer is copied because BakeEntity makes structural changes, and those
            // invalidate live DynamicBuffer handles.
            using var overridedEntities = entityOverrides.ToNativeArray(Allocator.Temp);

            var blobStore = state.World.GetExistingSystemManaged<BakingSystem>().BlobAssetStore;
            // The command buffer is read-only and is fully copied into the map before any
            // structural change happens. Adding one to the capacity keeps it at least 1 when there
            // are no records.
            var hasCommandRecords = SystemAPI.TryGetSingletonBuffer<GraphCommandBakingRecord>(out var commandBuffer, true);
            using var commands = new NativeParallelMultiHashMap<Entity, GraphCommandBakingRecord>(
                hasCommandRecords ? commandBuffer.Length + 1 : 1,
                Allocator.Temp);
            if (hasCommandRecords)
                foreach (var record in commandBuffer)
                    commands.Add(record.Target, record);

            // The loop position becomes the entity's GraphPrefabIndex, so the third entry in the
            // override buffer gets Value 2.
            for (var i = 0; i < overridedEntities.Length; i++)
            {
                BakeEntity(
                    ref state,
                    entity: overridedEntities[i].Value,
                    index: i,
                    graph: ref graphAsset.Storage.Value,
                    data: ref dataAsset.Storage.Value.AllDatas,
                    blobStore: ref blobStore,
                    commands: commands);
            }
        }

        /// <summary>
        /// Gathers all graph data for one entity and rejects unknown types, undecodable keys,
        /// components already added by bakers, and clashes between legacy and explicit commands. It
        /// then attaches the override blob, the program blob and the evented-object buffer.
        /// </summary>
        private static void BakeEntity(
            ref SystemState state,
            Entity entity, 
            int index, 
            ref CodeCraftEntityStorage graph,
            ref BlobArray<byte> data,
            ref BlobAssetStore blobStore,
            NativeParallelMultiHashMap<Entity, GraphCommandBakingRecord> commands)
        {
            var entityManager = state.EntityManager;

            using var overrideStates = new NativeList<OverrideStateElement>(Allocator.Temp);
            using var overrides = new NativeList<OverrideKeyElement>(Allocator.Temp);
            using var eventedObjectIds = new NativeHashSet<int>(16, Allocator.Temp);

            if (!entityManager.HasBuffer<ActionOverrideEvent>(entity))
                entityManager.AddBuffer<ActionOverrideEvent>(entity);

            entityManager.AddComponentData(entity, new GraphPrefabIndex { Value = index });

            // The multi-hash lookup returns every state stored under this entity, one by one,
            // until TryGetNextValue fails.
            if (graph.OverrideStatesComponents.TryGetFirstValue(
                entity,
                out var overrideState,
                out var stateIterator))
            {
                do
                {
                    var runtimeType = ComponentCodecs.GetComponentType(overrideState.OverrideState.TypeId);

                    // A type id with no registered runtime type maps to TypeIndex.Null.
                    if (runtimeType.TypeIndex == TypeIndex.Null)
                        throw new InvalidOperationException($"Unknown graph state type: {overrideState.OverrideState.TypeId}");

                    RequireRuntimeOnly(entityManager, entity, runtimeType);

                    // A network component can only be switched off through its enabled bit, so a
                    // deactivating state on a non-enableable one is refused.
                    if (ComponentCodecs.IsNetworkComponent(overrideState.OverrideState.TypeId)
                        && (overrideState.OverrideState.ActivState == false && !runtimeType.IsEnableable))
                    {
                        throw new InvalidOperationException("A non-enableable Ghost component cannot be deactivated by a graph.");
                    }

                    overrideStates.Add(overrideState);

                    // Initialization and OnStart events are not added to the evented-object set.
                    if (!IsInitial(overrideState.Event))
                        eventedObjectIds.Add(overrideState.Event.InstanceID);
                }
                while (graph.OverrideStatesComponents.TryGetNextValue(out overrideState, ref stateIterator));
            }

            if (graph.OverridesComponents.TryGetFirstValue(
                entity,
                out var overrideKey,
                out var keyIterator))
            {
                do
                {
                    // Each key must decode against the shared data blob; the decoder also supplies
                    // the runtime type that is checked next.
                    RequireSuccess(
                        GraphWireDecoder.Validate(
                            in overrideKey.OverrideKey,
                            ref data,
                            out var runtimeType,
                            out _),
                        overrideKey.OverrideKey);

                    RequireRuntimeOnly(entityManager, entity, runtimeType);

                    overrides.Add(overrideKey);

                    if (!IsInitial(overrideKey.Event))
                        eventedObjectIds.Add(overrideKey.Event.InstanceID);
                }
                while (graph.OverridesComponents.TryGetNextValue(out overrideKey, ref keyIterator));
            }

            var legacyStateBuilder = new BlobBuilder(Allocator.Temp, 65536);
            try
            {
                ref var storage = ref legacyStateBuilder.ConstructRoot<ComponentOverridesStorage>();
                // Capacity is clamped to at least 1 so an entity with no states still gets a
                // valid, empty map.
                var stateMap = legacyStateBuilder.AllocateMultiHashMap(ref storage.OverrideStates, Math.Max(1, overrideStates.Length));
                foreach (var item in overrideStates)
                    stateMap.Add(item.Event, item.OverrideState);

                var keyMap = legacyStateBuilder.AllocateMultiHashMap(ref storage.Overrides, Math.Max(1, overrides.Length));
                foreach (var item in overrides)
                    keyMap.Add(item.Event, item.OverrideKey);

                // The blob is allocated persistently and handed to the store, which tracks it
                // beyond this bake.
                var reference = legacyStateBuilder.CreateBlobAssetReference<ComponentOverridesStorage>(Allocator.Persistent);
                blobStore.TryAdd(ref reference);
                entityManager.AddComponentData(entity, new Overrides { ComponentsStorage = reference });
            }
            finally
            {
                // Runs even when one of the checks above throws, so the temp builder never leaks.
                legacyStateBuilder.Dispose();
            }

            // The program starts from the same legacy states and keys that went into the Overrides
            // blob.
            var program = GraphProgramBuilder.FromLegacy(overrideStates.AsArray(), overrides.AsArray());
            // Each pair pairs an instance action with a type id. An explicit command that targets
            // the same pair is rejected below.
            var legacyActions = new HashSet<(ActionOverrideEvent, uint)>();
            foreach (var legacyState in overrideStates)
                legacyActions.Add((
                    GraphProgramBuilder.InstanceAction(
                        legacyState.Event,
                        ComponentCodecs.IsNetworkComponent(legacyState.OverrideState.TypeId)),
                    legacyState.OverrideState.TypeId));
            foreach (var legacyKey in overrides)
                legacyActions.Add((
                    GraphProgramBuilder.InstanceAction(
                        legacyKey.Event,
                        ComponentCodecs.IsNetworkComponent(legacyKey.OverrideKey.TypeId)),
                    legacyKey.OverrideKey.TypeId));

            using var commandList = new NativeList<GraphCommandBakingRecord>(Allocator.Temp);
            foreach (var record in commands.GetValuesForKey(entity))
                commandList.Add(record);
            // Sorting makes the order in which commands are added the same on every bake, whatever
            // order the hash map returned them in.
            commandList.Sort();

            foreach (var command in commandList)
            {
                // For example, a legacy state and an explicit command that share one action and
                // type id 12 would throw here.
                if (legacyActions.Contains((command.Event, command.Instruction.Payload.TypeId)))
                {
                    throw new InvalidOperationException(
                        $"Do not mix legacy and explicit commands for target {entity}, event {command.Event}, type {command.Instruction.Payload.TypeId}.");
                }

                var runtimeType = ComponentCodecs.GetComponentType(command.Instruction.Payload.TypeId);
                if (runtimeType.TypeIndex == TypeIndex.Null)
                    throw new InvalidOperationException("Unknown command component type.");
                RequireRuntimeOnly(entityManager, entity, runtimeType);
                // The command is added only after its type passes the same registration and
                // runtime-only checks as legacy data.
                program.Add(command.Event, command.Instruction);

                if (!IsInitial(command.Event))
                    eventedObjectIds.Add(command.Event.InstanceID);
            }

            // The finished program is built against the data blob and registered in the store like
            // the override blob.
            var programReference = program.Build(ref data);
            blobStore.TryAdd(ref programReference);
            entityManager.AddComponentData(entity, new GraphProgram { Storage = programReference });

            // An existing buffer is reused instead of added twice.
            var pending = entityManager.HasBuffer<EventedObjectElement>(entity)
                ? entityManager.GetBuffer<EventedObjectElement>(entity)
                : entityManager.AddBuffer<EventedObjectElement>(entity);
            // Clearing first means the buffer holds only this bake's IDs, and duplicates were
            // already collapsed by the hash set.
            pending.Clear();
            foreach (var objectId in eventedObjectIds)
                pending.Add(new EventedObjectElement(objectId));
        }

        /// <summary>
        /// These two action types count as initial and never produce evented-object entries.
        /// </summary>
        private static bool IsInitial(in ActionOverrideEvent action) =>
            action.ActionType == ActionType.Initialization ||
            action.ActionType == ActionType.OnStart;

        /// <summary>
        /// A component already present on the entity means some baker added it, and the graph
        /// requires such components to be created only at runtime.
        /// </summary>
        private static void RequireRuntimeOnly(EntityManager manager, Entity entity, ComponentType type)
        {
            if (manager.HasComponent(entity, type))
            {
                throw new InvalidOperationException(
                    $"Graph component {type} was added by another Baker. Move its creation to runtime.");
            }
        }

        /// <summary>
        /// Any codec result other than Success aborts the bake; the message names the key's type id
        /// and version.
        /// </summary>
        private static void RequireSuccess(CodecResult result, in OverrideKey key)
        {
            if (result != CodecResult.Success)
            {
                throw new InvalidOperationException(
                    $"Graph wire decode failed: type {key.TypeId}, version {key.Version}, {result}.");
            }
        }
    }
}
