/*
 * Declares network identity data: NetworkObjectIdentity pairs a short fixed-size name with a
 * GhostType, GhostSettings holds a GhostType alone, and GhostType is a byte enum whose zero value
 * is None.
 */
using Unity.NetCode;
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using DORVILIN.Editor.Attributes;
using System;
using DORVILIN.Core.Components;
using DORVILIN.Core.Components.Network;

namespace DORVILIN.Core.Components.Network
{
    [DORVILINSerializableStruct(World = DORVILINComponentWorld.Both)]
    public partial struct NetworkObjectIdentity : IComponentData
    {
        /// <summary>
        /// FixedString32Bytes takes 32 bytes in total, which leaves room for at most 29 bytes of
        /// UTF-8 text.
        /// </summary>
        public FixedString32Bytes UniqueName;
        public GhostType GhostType;
    }
}
namespace DORVILIN.Core.Components.Network
{
    public partial struct GhostSettings : IComponentData
    {
           
        public GhostType Type;
    }
}
namespace DORVILIN.Core.Components.Network
{
    public enum GhostType : byte
    {
        None = 0,
        Local = 1,
        Interpolated = 2,
        Predicted = 3
    }

}
