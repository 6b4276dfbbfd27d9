using Unity.Entities;

namespace DORVILIN.Mechanics.CodeCraft.Networking
{
    /// <summary>The client ran the graph's initial events on this ghost instance.</summary>
    public struct ClientGraphInitialized : IComponentData { }
}
