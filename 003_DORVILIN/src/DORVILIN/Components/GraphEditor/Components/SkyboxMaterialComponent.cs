/*
 * Unmanaged component that refers to a Material through UnityObjectRef.
 */
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.Core.Components
{
    public struct SkyboxMaterialComponent : IComponentData
    {
        public Unity.Entities.UnityObjectRef<Material> Material;
    }
}
