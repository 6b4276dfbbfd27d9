/*
 * Baking component that tags its entity with EnableRelayServer, marking that entity as a request
 * to enable the relay server.
 */
namespace DORVILIN.Relay.Bootstrap
{
    using Unity.NetCode;
    using Unity.Entities;
    using UnityEngine;
    
    public class EnableRelayServerAuthoring : MonoBehaviour
    {
        class Baker : Baker<EnableRelayServerAuthoring>
        {
            public override void Bake(EnableRelayServerAuthoring authoring)
            {
                var entity = GetEntity(TransformUsageFlags.Dynamic);
                AddComponent<EnableRelayServer>(entity);
            }
        }
    }
}
