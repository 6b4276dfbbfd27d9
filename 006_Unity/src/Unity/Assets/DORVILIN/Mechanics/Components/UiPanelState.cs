/*
 * Enableable component data for the client world only: a fixed-capacity text, a 3D world offset
 * and a 2D screen offset.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.Serialization;

namespace DORVILIN.Mechanics.Components
{
    [DORVILINSerializableStruct(World = DORVILINComponentWorld.Client)]
    public struct UiPanelState : IComponentData, IEnableableComponent
    {
        public FixedString128Bytes Text;
        public float3              WorldOffset;

        /// <summary>
        /// Values saved under the old field name Offset still load into ScreenOffset; removing this
        /// attribute would lose them.
        /// </summary>
        [FormerlySerializedAs("Offset")]
        public float2              ScreenOffset;
    }
}
