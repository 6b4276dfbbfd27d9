/*
 * Component storing an integer instance ID, which is zero unless set through the one-argument
 * constructor.
 */
using Unity.Entities;
using DORVILIN.Core.Components;

namespace DORVILIN.Core.Components
{
    [DORVILINSerializableStruct]
    public struct ObjectIdentity : IComponentData
    {
        public int InstanceID;

        public ObjectIdentity(int instanceID)
        {
            InstanceID = instanceID;
        }
    }
}
