using Unity.Entities;

namespace DORVILIN.Core.Components
{
    /// <summary>Marks a kinematic physics body moved by predicted graph motion.</summary>
    [DORVILINSerializableStruct(World = DORVILINComponentWorld.Both, StateOnly = true)]
    public struct MovingPlatformTag : IComponentData { }
}
