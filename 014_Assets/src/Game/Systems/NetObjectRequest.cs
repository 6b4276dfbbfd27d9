using Unity.Collections;
using Unity.Entities;

namespace DORVILIN.Systems
{
    /// <summary>Server request to spawn one instance of a converted graph ghost prefab.</summary>
    public struct NetObjectRequest : IComponentData
    {
        public Entity NetPrefab;
        public FixedString32Bytes UniqName;
    }
}
