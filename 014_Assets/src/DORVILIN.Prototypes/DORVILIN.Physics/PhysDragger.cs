/*
 * ECS data holding a dragger's spring force and damping values.
 */
using Unity.Entities;

namespace DORVILIN.Components
{
    public struct PhysDragger : IComponentData
    {
        public float SpringForce;
        public float Damping;
    }
}
