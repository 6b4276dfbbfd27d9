using Unity.Entities;

namespace DORVILIN.Systems
{
    /// <summary>The graph prefab passed graph runtime preparation and waits for ghost conversion.</summary>
    public struct GraphPrefabPrepared : IComponentData { }

    /// <summary>The graph prefab could not be prepared; it is not tried again.</summary>
    public struct GraphPrefabFailed : IComponentData { }
}
