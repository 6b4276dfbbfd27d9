/*
 * A managed ECS component that lets entity queries carry Unity object references during loading: a
 * prefab instance, mesh, material and texture GameObjects, and a shader, plus a PrefabConfig.
 */
using Unity.Entities;
using UnityEngine.Scripting;

public class GameObjectLoading : IComponentData, IQueryTypeParameter
{
    public UnityEngine.GameObject GameObjectPrefabInstance;
    public UnityEngine.GameObject MeshGameObjectInstance;
    public UnityEngine.GameObject MaterialGameObjectInstance;
    public UnityEngine.GameObject TextureGameObjectInstance;
    public UnityEngine.Shader ShaderInstance;
    public PrefabConfig PrefabConfig;

    [Preserve]
    public GameObjectLoading()
    {
    }
}
