// Stand-in for Entities Graphics (Unity.Rendering): render components and material registration that keep what is set; nothing is drawn.
using System;
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Unity.Rendering
{
    public struct MaterialMeshInfo : IComponentData { public BatchMaterialID MaterialID; }
    public struct DisableRendering : IComponentData { }

    public struct RenderMeshArray : ISharedComponentData, IEquatable<RenderMeshArray>
    {
        /// <summary>
        /// Rendering settings passed to this constructor are ignored in this stub, whereas Entities
        /// Graphics keeps the shadow mode, shadow receiving and layer for rendering.
        /// </summary>
        public Material[] Materials; public Mesh[] Meshes;
        public RenderMeshArray(Material[] materials, Mesh[] meshes) { Materials = materials; Meshes = meshes; }
        public bool Equals(RenderMeshArray o) => Materials == o.Materials && Meshes == o.Meshes;
        public override bool Equals(object o) => o is RenderMeshArray r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Materials, Meshes);
    }

    public struct RenderMeshDescription
    {
        public RenderMeshDescription(ShadowCastingMode shadowCastingMode = ShadowCastingMode.Off, bool receiveShadows = false, int layer = 0) { }
    }

    public static class RenderMeshUtility
    {
        public static void AddComponents(Entity entity, EntityManager entityManager, in RenderMeshDescription renderMeshDescription, RenderMeshArray renderMeshArray, MaterialMeshInfo materialMeshInfo = default)
        {
            entityManager.AddSharedComponentManaged(entity, renderMeshArray);
            entityManager.AddComponentData(entity, materialMeshInfo);
        }
    }

    [UpdateInGroup(typeof(PresentationSystemGroup))]
    public partial class EntitiesGraphicsSystem : SystemBase
    {
        readonly Dictionary<uint, Material> m_Materials = new Dictionary<uint, Material>(); uint m_Next = 1;
        public BatchMaterialID RegisterMaterial(Material material)
        {
            foreach (var (k, m) in m_Materials) if (m == material) return new BatchMaterialID { value = k };
            m_Materials[m_Next] = material; return new BatchMaterialID { value = m_Next++ };
        }
        public void UnregisterMaterial(BatchMaterialID material) => m_Materials.Remove(material.value);
        /// <summary>
        /// Empty in this stub, so nothing is ever drawn, unlike the real system.
        /// </summary>
        protected override void OnUpdate() { }
    }
}

namespace Unity.Entities.Graphics
{
    // The namespace the project imports; Entities Graphics keeps its baking helpers here.
    internal static class EntitiesGraphicsNamespace { }
}
