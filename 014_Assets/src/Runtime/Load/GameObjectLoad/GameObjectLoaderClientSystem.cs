/*
 * Creates and fills the loading state for entities that ask for their imported content, once per
 * presentation frame. Entities with an import reference and a load request, and no loading state
 * or unload request, first get a GameObjectLoading component. Every entity then being loaded has
 * its weak references polled. Each asset starts loading asynchronously while its status is None,
 * and once it has completed it is turned into a scene object and stored in the shared loading
 * component. That filled component is what GameobjectLoaderEventSystem reads later to decide when
 * loading is done.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Content;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
 
[UpdateInGroup(typeof(PresentationSystemGroup))]
public partial struct GameobjectLoaderClientSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        // The system needs both import references and at least one entity that also asks to be
        // loaded; with none of these, OnUpdate does not run.
        state.RequireForUpdate<GameObjectImportReference>();
        state.RequireForUpdate(SystemAPI.QueryBuilder()
            .WithAll<GameObjectImportReference, RequestImportLoad>()
            .Build());
    }

    public void OnUpdate(ref SystemState state)
    {
        var entitiesToAddLoading = SystemAPI.QueryBuilder()
            .WithAll<GameObjectImportReference, RequestImportLoad>()
            .WithNone<GameObjectLoading, RequestImportUnload>()
            .Build()
            .ToEntityArray(Allocator.Temp);
        
        // The component is added before the loading query is read, so new entities are polled in
        // the same frame they are found.
        foreach (var entity in entitiesToAddLoading)
        {
            state.EntityManager.AddComponentData(entity, new GameObjectLoading());
        }
        
        var loadingQuery = SystemAPI.QueryBuilder()
            .WithAll<GameObjectImportReference, RequestImportLoad, GameObjectLoading>()
            .WithNone<RequestImportUnload>()
            .Build();
        
        // All three arrays come from the same query with no structural change between them, so
        // index i refers to the same entity in each.
        var sceneReferences = loadingQuery.ToComponentDataArray<GameObjectImportReference>(Allocator.Temp);
        var entities = loadingQuery.ToEntityArray(Allocator.Temp);
        var gameObjectLoadings = loadingQuery.ToComponentArray<GameObjectLoading>();

        for (int i = 0; i < sceneReferences.Length; i++)
        {
            var sceneReference = sceneReferences[i];
            // GameObjectLoading is read as a managed component, so this is a reference and the
            // fields set below stay on the entity.
            var gameObjectLoading = gameObjectLoadings[i];
            
            // The null check keeps each object from being created more than once; for a
            // UnityEngine.Object, a destroyed instance also counts as null.
            if (gameObjectLoading.GameObjectPrefabInstance == null && sceneReference.GameObjectReference.IsReferenceValid)
            {
                if (sceneReference.GameObjectReference.LoadingStatus == ObjectLoadingStatus.None)
                {
                    sceneReference.GameObjectReference.LoadAsync();
                }

                // This is a separate if and not an else, so a load that has already completed
                // right after LoadAsync is instantiated in the same frame.
                if (sceneReference.GameObjectReference.LoadingStatus == ObjectLoadingStatus.Completed)
                {
                    gameObjectLoading.GameObjectPrefabInstance = Object.Instantiate(sceneReference.GameObjectReference.Result);
                }
            }
            
            // The shader is polled before the mesh and the texture, so a shader that becomes ready
            // here can be used by them in the same pass.
            if (gameObjectLoading.ShaderInstance == null && sceneReference.ShaderReference.IsReferenceValid)
            {
                if (sceneReference.ShaderReference.LoadingStatus == ObjectLoadingStatus.None)
                {
                    sceneReference.ShaderReference.LoadAsync();
                }
                else if (sceneReference.ShaderReference.LoadingStatus == ObjectLoadingStatus.Completed)
                {
                    gameObjectLoading.ShaderInstance = sceneReference.ShaderReference.Result;
                }
            }
            
            // The value is used as the x coordinate of all three preview objects. They stand in a
            // column at x 2.5, with heights 0, 2 and 4.
            float zOffset = 2.5f;
            if (gameObjectLoading.MeshGameObjectInstance == null && sceneReference.MeshReference.IsReferenceValid)
            {
                if (sceneReference.MeshReference.LoadingStatus == ObjectLoadingStatus.None)
                {
                    sceneReference.MeshReference.LoadAsync();
                }
                else if (sceneReference.MeshReference.LoadingStatus == ObjectLoadingStatus.Completed)
                {
                    // If the mesh is ready but the shader is not, nothing is created and the check
                    // repeats on later frames until a shader instance exists.
                    if (gameObjectLoading.ShaderInstance)
                    {
                        gameObjectLoading.MeshGameObjectInstance = GameObjectCreatorUtils.CreateObjectWithMesh(
                            sceneReference.MeshReference.Result, 
                            gameObjectLoading.ShaderInstance, 
                            nameof(gameObjectLoading.MeshGameObjectInstance), 
                            position: new float3(zOffset, 0, 0),
                            rotation: quaternion.RotateY(math.radians(90)));
                    }
                }
            }
            if (gameObjectLoading.MaterialGameObjectInstance == null && sceneReference.MaterialReference.IsReferenceValid)
            {
                if (sceneReference.MaterialReference.LoadingStatus == ObjectLoadingStatus.None)
                {
                    sceneReference.MaterialReference.LoadAsync();
                }
                else if (sceneReference.MaterialReference.LoadingStatus == ObjectLoadingStatus.Completed)
                {
                    gameObjectLoading.MaterialGameObjectInstance = GameObjectCreatorUtils.CreateObjectWithMaterial(
                        sceneReference.MaterialReference.Result, nameof(gameObjectLoading.MaterialGameObjectInstance),
                        position: new float3(zOffset, 2, 0));
                }
            }
            if (gameObjectLoading.TextureGameObjectInstance == null && sceneReference.TextureReference.IsReferenceValid)
            {
                if (sceneReference.TextureReference.LoadingStatus == ObjectLoadingStatus.None)
                {
                    sceneReference.TextureReference.LoadAsync();
                }
                else if (sceneReference.TextureReference.LoadingStatus == ObjectLoadingStatus.Completed)
                {
                    // Like the mesh, the texture object waits for a loaded shader.
                    if (gameObjectLoading.ShaderInstance)
                    {
                        gameObjectLoading.TextureGameObjectInstance = GameObjectCreatorUtils.CreateObjectWithTexture(
                            sceneReference.TextureReference.Result, 
                            gameObjectLoading.ShaderInstance, 
                            nameof(gameObjectLoading.TextureGameObjectInstance),
                            position: new float3(zOffset, 4, 0));
                    }
                }
            }
        }
    }
}
