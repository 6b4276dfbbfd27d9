/*
 * Declares ECS components for imported content: an entity prefab reference with a position, weak
 * references to a GameObject and its shader, mesh, material and texture, and field-less marker
 * components whose presence alone signals load, unload or room configuration.
 */
using Unity.Entities;
using Unity.Entities.Content;
using Unity.Entities.Serialization;
using Unity.Mathematics;
using UnityEngine;

public struct PrefabConfig
{
    public float3 Position;
}

public struct EntityPrefabImportReference : IComponentData
{
    public EntityPrefabReference Reference;
    public PrefabConfig PrefabConfig;
}

public struct GameObjectImportReference : IComponentData
{
    public WeakObjectReference<GameObject> GameObjectReference;
    public WeakObjectReference<Shader> ShaderReference;
    public WeakObjectReference<Mesh> MeshReference;
    public WeakObjectReference<Material> MaterialReference;
    public WeakObjectReference<Texture> TextureReference;
}

public struct RequestImportLoad : IComponentData { }

public struct RequestImportUnload : IComponentData { }

public struct RoomConfigTag : IComponentData { }
