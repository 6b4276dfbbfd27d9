/*
 * Prepares graph prefabs once each in server and client worlds: a pending prefab runs
 * GraphRuntime.PreparePrefab with its override storage and the shared asset data, then gets a
 * default interpolated network identity if it lacks one and goes through
 * MovingPlatformRuntime.Prepare. Success adds GraphPrefabPrepared, which hands the prefab to
 * NetObjCreatorSystem. Hard failures add GraphPrefabFailed, and either marker drops the prefab
 * from the pending query.
 */
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Entities;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Systems
{
    /// <summary>
    /// Runs <see cref="GraphRuntime.PreparePrefab"/> on every prefab carrying
    /// <see cref="GraphPrefabIndex"/> and <see cref="Overrides"/>, before net-object creation.
    /// </summary>
    [UpdateInGroup(typeof(InitializationSystemGroup))]
    [WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation | WorldSystemFilterFlags.ClientSimulation)]
    [UpdateBefore(typeof(NetObjCreatorSystem))]
    public partial struct GraphPrefabPreparationSystem : ISystem
    {
        /// <summary>
        /// Prefabs with an index and overrides that carry neither outcome marker; a prefab leaves
        /// this set only when a marker is added.
        /// </summary>
        private EntityQuery _pending;

        public void OnCreate(ref SystemState state)
        {
            _pending = SystemAPI.QueryBuilder()
                .WithAll<GraphPrefabIndex, Overrides>()
                .WithNone<GraphPrefabPrepared, GraphPrefabFailed>()
                .Build();
            state.RequireForUpdate(_pending);
            // Guarantees the asset singleton exists before GetSingleton in OnUpdate runs.
            state.RequireForUpdate<CodeCraftDataAsset>();
        }

        public void OnUpdate(ref SystemState state)
        {
            var asset = SystemAPI.GetSingleton<CodeCraftDataAsset>();
            // Unloaded storage returns without marking anything, so every pending prefab is
            // retried on a later update.
            if (!asset.Storage.IsCreated)
                return;

            var em = state.EntityManager;
            // Entities are copied out first because the AddComponent calls below are structural
            // changes that would break iteration over the live query.
            using var prefabs = _pending.ToEntityArray(Allocator.Temp);
            foreach (var prefab in prefabs)
            {
                var overrides = em.GetComponentData<Overrides>(prefab);
                // No marker is added, so a prefab without override storage stays pending and is
                // checked again each update.
                if (!overrides.ComponentsStorage.IsCreated)
                    continue; // nothing to prepare

                var result = GraphRuntime.PreparePrefab(
                    em, prefab, ref overrides.ComponentsStorage.Value, ref asset.Storage.Value.AllDatas);
                if (result != CodecResult.Ok)
                {
                    Debug.LogError(GraphPrefabDiagnostics.Describe(
                        em, prefab, result,
                        ref overrides.ComponentsStorage.Value, ref asset.Storage.Value.AllDatas));
                    // Consumed is logged but left unmarked, so that prefab is attempted again next
                    // update; any other error marks it failed and it is never retried.
                    if (result != CodecResult.Consumed)
                        em.AddComponent<GraphPrefabFailed>(prefab);
                    continue;
                }

                // NetObjCreatorSystem's query requires NetworkObjectIdentity, so prefabs without
                // one get an Interpolated default here; an existing identity is kept as is.
                if (!em.HasComponent<DORVILIN.Core.Components.Network.NetworkObjectIdentity>(prefab))
                    em.AddComponentData(prefab, new DORVILIN.Core.Components.Network.NetworkObjectIdentity
                    {
                        GhostType = DORVILIN.Core.Components.Network.GhostType.Interpolated
                    });

                if (!MovingPlatformRuntime.Prepare(em, prefab, out var platformError))
                {
                    Debug.LogError($"Cannot prepare physics object {prefab}: {platformError}");
                    em.AddComponent<GraphPrefabFailed>(prefab);
                    continue;
                }

                // This marker both removes the prefab from the pending query and makes it match
                // NetObjCreatorSystem's query.
                em.AddComponent<GraphPrefabPrepared>(prefab);
            }
        }
    }
}
