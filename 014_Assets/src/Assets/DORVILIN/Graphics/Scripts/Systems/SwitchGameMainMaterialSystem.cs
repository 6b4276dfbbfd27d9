/*
 * When the system starts running, it registers the materials of every GameMaterials component with
 * the EntitiesGraphicsSystem and keeps the returned BatchMaterialID for each GameMaterialsType. On
 * each update, an entity with a SwitchGameMaterialRequest gets its MaterialMeshInfo.MaterialID set
 * to the ID registered for the requested type, and the request is then removed. When the system
 * stops, the registered IDs are unregistered and the mapping is dropped.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Entities;
using Unity.NetCode;
using Unity.Rendering;
using Unity.Mathematics;
 
namespace DORVILIN.Systems
{
    [RequireMatchingQueriesForUpdate]
    [DisableAutoCreation]
    public partial class SwitchGameMainMaterialSystem : SystemBase
    {
      /// <summary>
      /// Filled in OnStartRunning and set to null in UnregisterMaterials, so it is null before the
      /// first start and after a stop.
      /// </summary>
      public  Dictionary<GameMaterialsType, UnityEngine.Rendering.BatchMaterialID> m_GameMaterialsMapping { get; private set; }
        protected override void OnStartRunning()
        {
            var hybridRenderer = World.GetOrCreateSystemManaged<EntitiesGraphicsSystem>();
            m_GameMaterialsMapping = new Dictionary<GameMaterialsType, UnityEngine.Rendering.BatchMaterialID>();
            Entities.WithoutBurst().ForEach((GameMaterials changer) =>
            {
                foreach (var keyPair in changer.Materials)
                {
                    RegisterGameMaterials(hybridRenderer, keyPair);
                }

            }).Run();
        }

        protected override void OnUpdate()
        {
            Entities.WithStructuralChanges().WithoutBurst().ForEach((Entity ent, SwitchGameMaterialRequest changer, ref MaterialMeshInfo mmi) =>
            {
                // A request for a type with no registered material stays on the entity, so it is
                // tried again on every update.
                if(m_GameMaterialsMapping.ContainsKey(changer.Type))
                {
                    mmi.MaterialID = m_GameMaterialsMapping[changer.Type];
                    // Removing the request is a structural change, which is why the ForEach uses
                    // WithStructuralChanges and runs on the main thread.
                    EntityManager.RemoveComponent<SwitchGameMaterialRequest>(ent);
                }
            }).Run();
            Dependency.Complete();
        }

        protected override void OnStopRunning()
        {
            UnregisterMaterials();
        }

        void RegisterGameMaterials(EntitiesGraphicsSystem hybridRendererSystem, KeyValuePair<GameMaterialsType, UnityEngine.Material> keyPair)
        {
            // The first material seen for a type is kept, and later entries with the same key are
            // ignored, so each type is registered with the graphics system only once.
            if (!m_GameMaterialsMapping.ContainsKey(keyPair.Key))
            {
                m_GameMaterialsMapping[keyPair.Key] = hybridRendererSystem.RegisterMaterial(keyPair.Value);
            }
        }

        void UnregisterMaterials()
        {
            var presentationSystem = World.GetExistingSystemManaged<EntitiesGraphicsSystem>();
            // If the graphics system has already been destroyed, nothing is unregistered and the
            // mapping is left as it was.
            if (presentationSystem == null)
                return;
            foreach (var keyPair in m_GameMaterialsMapping)
            {
                presentationSystem.UnregisterMaterial(keyPair.Value);
            }
            m_GameMaterialsMapping = null;
        }
    }
}
