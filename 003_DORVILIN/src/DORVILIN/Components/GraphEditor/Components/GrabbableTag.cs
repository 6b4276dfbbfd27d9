/*
 * Component that stores a holder entity together with an original position, rotation and a single
 * float scale.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Burst;
using DORVILIN.Core.Components;


[DORVILINSerializableStruct(StateOnly = true)]
public struct GrabbableTag: IComponentData
{
    public Entity Holder;    // Кто сейчас держит

    public float3 OriginalPosition;
    public quaternion OriginalRotation;
    public float OriginalScale;


}
