/*
 * A managed ECS component that pairs two entities, Entity and Instance, with a PrefabConfig so
 * queries can find them together.
 */
using Unity.Entities;
using UnityEngine.Scripting;

public class ImportEntityLoading : IComponentData, IQueryTypeParameter
{
    public Entity Entity;
    public Entity Instance;
    public PrefabConfig PrefabConfig;

    [Preserve]
    public ImportEntityLoading()
    {
    }
}
