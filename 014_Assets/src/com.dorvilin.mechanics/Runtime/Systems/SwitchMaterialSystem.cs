/*
 * Swaps the material an entity renders with, picking either one of its listed materials or a Lit
 * material built around one of its listed textures, chosen by a one-based counter. When the system
 * starts running, it registers every material and texture on each MaterialChanger with the
 * Entities Graphics system and caches the returned IDs in two dictionaries. Each update writes the
 * cached ID into MaterialMeshInfo when the counter has changed. Stopping unregisters every cached
 * ID and drops both dictionaries.
 */
namespace DORVILIN.Systems
{
  using System.Collections.Generic;
  using DORVILIN.Mechanics.Components;
  using DORVILIN.Mechanics.Components.Network;
  using Unity.Burst;
  using Unity.Collections;
  using Unity.Entities;
  using Unity.Rendering;
  using Unity.Transforms;
  using UnityEngine;
  using UnityEngine.Rendering;
  using UnityEngine.Scripting;

  [RequireMatchingQueriesForUpdate]
  [DisableAutoCreation]
  public partial class SwitchMaterialSystem : SystemBase
  {
    /// <summary>
    /// Caches the ID for each of the changer's own materials, so a material is registered once
    /// however many entities list it.
    /// </summary>
    private Dictionary<Material, BatchMaterialID> m_MaterialMapping;
    /// <summary>
    /// Keyed by texture, but each ID belongs to a new Material made in RegisterMaterialByTexture,
    /// not to an asset.
    /// </summary>
    private Dictionary<Texture2D, BatchMaterialID> m_MaterialByTextureMapping;

    [Preserve]
    protected override void OnStartRunning()
    {
      var hybridRenderer = World.GetOrCreateSystemManaged<EntitiesGraphicsSystem>();

      m_MaterialMapping = new Dictionary<Material, BatchMaterialID>();
      m_MaterialByTextureMapping = new Dictionary<Texture2D, BatchMaterialID>();

      Entities
          .WithoutBurst()
          .ForEach((in MaterialChanger changer) => {
            foreach (var mat in changer.materials)
              RegisterMaterial(hybridRenderer, mat);

            foreach (var tex in changer.texSwitches)
              RegisterMaterialByTexture(hybridRenderer, tex);
          }).Run();
    }

    [Preserve]
    protected override void OnUpdate()
    {
      var hybridRenderer = World.GetOrCreateSystemManaged<EntitiesGraphicsSystem>();
      Entities
      .WithoutBurst()
      .ForEach((Entity ent,
                MaterialChanger changer,
                ref MaterialSwitcherCounter counter,
                ref MaterialMeshInfo mmi) =>
      {
        // Length of whichever list counter.count indexes into, chosen by switchByTex.
        var lenght = changer.switchByTex ? changer.texSwitches.Length : changer.materials.Length;
        // count is one-based and 0 means no switch: count 3 with a list of length 3 picks element
        // 2. A count above the length is skipped and currentCount stays unchanged, so it is
        // checked again on every update.
        if (counter.currentCount != counter.count && counter.count != 0 && counter.count <= lenght)
        {
          // Registers the entry if it was not cached at start, so the dictionary lookup below
          // finds it.
          if (changer.switchByTex)
            RegisterMaterialByTexture(hybridRenderer, changer.texSwitches[counter.count - 1]);
          else
            RegisterMaterial(hybridRenderer, changer.materials[counter.count - 1]);
          mmi.MaterialID = changer.switchByTex ?
                m_MaterialByTextureMapping[changer.texSwitches[counter.count - 1]] :
                m_MaterialMapping[changer.materials[counter.count - 1]];
          // Recording the applied count stops the same switch from being repeated on later
          // updates.
          counter.currentCount = counter.count;
        }
      }).Run();
      Dependency.Complete();
    }

    [Preserve]
    protected override void OnStopRunning()
    {
      UnregisterMaterials();
    }

    private void RegisterMaterial(EntitiesGraphicsSystem hybridRendererSystem, Material material)
    {
      //only register unregistered materials
      if (!m_MaterialMapping.ContainsKey(material))
      {
        // The returned ID is the value MaterialMeshInfo.MaterialID takes.
        m_MaterialMapping[material] = hybridRendererSystem.RegisterMaterial(material);
      }
    }

    /// <summary>
    /// register new materials from the texture with newly made materials
    /// using only the maintexture from the texture argument
    /// </summary>
    private void RegisterMaterialByTexture(EntitiesGraphicsSystem hybridRendererSystem, Texture2D texture)
    {
      if (!m_MaterialByTextureMapping.ContainsKey(texture))
      {
        // One Material per texture, differing only in its main texture.
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        mat.mainTexture = texture;
        m_MaterialByTextureMapping[texture] = hybridRendererSystem.RegisterMaterial(mat);
      }
    }
    private void UnregisterMaterials()
    {
      var hybridRendererSystem = World.GetExistingSystemManaged<EntitiesGraphicsSystem>();
      // Without the graphics system, nothing is unregistered and both dictionaries are kept.
      if (hybridRendererSystem == null)
        return;

      foreach (var pair in m_MaterialMapping)
      {
        hybridRendererSystem.UnregisterMaterial(pair.Value);
      }
      foreach(var pair in m_MaterialByTextureMapping)
      {
        hybridRendererSystem.UnregisterMaterial(pair.Value);
      }

      // OnStartRunning creates both dictionaries again before the next update.
      m_MaterialMapping = null;
      m_MaterialByTextureMapping = null;
    }
  }
}
