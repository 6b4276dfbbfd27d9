/*
 * Finishes the import request for room entities once their prefab instance exists. It runs after
 * the client loader in the same group and removes RequestImportLoad from each entity whose prefab
 * was instantiated. That takes the entity out of both systems' queries, so any mesh, material or
 * texture not yet created for it is no longer polled. When every matching entity has its prefab in
 * one update, the system disables itself.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Graphics;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;

[UpdateInGroup(typeof(PresentationSystemGroup))]
[UpdateAfter(typeof(GameobjectLoaderClientSystem))]
public partial struct GameobjectLoaderEventSystem : ISystem
{
    private EntityQuery _loadingQuere;

    public void OnCreate(ref SystemState state)
    {
        _loadingQuere = SystemAPI.QueryBuilder()
            .WithAll<GameObjectLoading, RequestImportLoad, RoomConfigTag>()
            .WithNone<RequestImportUnload>()
            .Build();
        
        // OnUpdate is skipped while no room entity is loading.
        state.RequireForUpdate(_loadingQuere);
    }

    public void OnUpdate(ref SystemState state)
    {
        bool allLoaded = true;
        var entities = _loadingQuere.ToEntityArray(Allocator.Temp);
        var gameObjectLoadings = _loadingQuere.ToComponentArray<GameObjectLoading>();

        for (int i = 0; i < gameObjectLoadings.Length; i++)
        {
            if (gameObjectLoadings[i].GameObjectPrefabInstance != null)
            {
                // The arrays are copies made before this loop, so removing components here does
                // not shift the indices.
                state.EntityManager.RemoveComponent<RequestImportLoad>(entities[i]);
            }
            else
            {
                allLoaded = false;
            }
        }

        if (allLoaded)
        {
            // The system stays off until something enables it again, so later load requests are
            // not handled by it.
            state.Enabled = false;
        }
    }
}
