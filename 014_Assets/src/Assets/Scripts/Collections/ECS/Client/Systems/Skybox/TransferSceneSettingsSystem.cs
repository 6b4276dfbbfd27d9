/*
 * Copies skybox, fog and ambient lighting data from ECS singleton components into Unity's global
 * RenderSettings on the client, once. OnCreate builds one query per component type but gates
 * updates only on the skybox, fog settings and scene lighting queries. The fog-mode and
 * ambient-mode components are optional and fall back to defaults through the two helper methods.
 * OnUpdate reads each singleton, writes its fields to RenderSettings, refreshes environment
 * lighting when the ambient mode is skybox, and then disables itself so the copy does not repeat.
 */
using DORVILIN.Core.Components;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
[UpdateInGroup(typeof(PresentationSystemGroup))]
public partial class TransferSceneSettingsSystem : SystemBase
{
    private EntityQuery _skyboxQuery;
    private EntityQuery _fogSettingsQuery;
    private EntityQuery _sceneLightingSettingsQuery;
    private EntityQuery _fogModeQuery;
    private EntityQuery _ambientModeQuery;

    protected override void OnCreate()
    {
        _skyboxQuery = GetEntityQuery(typeof(SkyboxMaterialComponent));
        _fogSettingsQuery = GetEntityQuery(typeof(FogSettingsComponent));
        _sceneLightingSettingsQuery = GetEntityQuery(typeof(SceneLightingSettingsComponent));
        _fogModeQuery = GetEntityQuery(typeof(FogModeComponent));
        _ambientModeQuery = GetEntityQuery(typeof(AmbientModeComponent));

        // System runs only once after required singletons are available.
        RequireForUpdate(_skyboxQuery);
        RequireForUpdate(_fogSettingsQuery);
        RequireForUpdate(_sceneLightingSettingsQuery);
    }

    protected override void OnUpdate()
    {
        // RequireForUpdate only guarantees that at least one entity matches, while
        // GetSingletonEntity throws unless exactly one does.
        Entity skyboxEntity = _skyboxQuery.GetSingletonEntity();
        SkyboxMaterialComponent skyboxComp = EntityManager.GetComponentData<SkyboxMaterialComponent>(skyboxEntity);
        RenderSettings.skybox = skyboxComp.Material;
        Debug.Log("Skybox material applied.");

        Entity fogEntity = _fogSettingsQuery.GetSingletonEntity();
        FogSettingsComponent fogComp = EntityManager.GetComponentData<FogSettingsComponent>(fogEntity);
        RenderSettings.fog = fogComp.EnableFog;
        // The fog mode comes from the optional FogModeComponent, not from the fog settings
        // component read above.
        RenderSettings.fogMode = FogModeOf(_fogModeQuery);
        RenderSettings.fogColor = fogComp.FogColor;
        RenderSettings.fogDensity = fogComp.FogDensity;
        RenderSettings.fogStartDistance = fogComp.FogStartDistance;
        RenderSettings.fogEndDistance = fogComp.FogEndDistance;
        Debug.Log("Fog settings applied.");

        Entity sceneLightingEntity = _sceneLightingSettingsQuery.GetSingletonEntity();
        SceneLightingSettingsComponent sceneLightingComp = EntityManager.GetComponentData<SceneLightingSettingsComponent>(sceneLightingEntity);
        AmbientMode ambientMode = AmbientModeOf(_ambientModeQuery);
        RenderSettings.ambientMode = ambientMode;
        RenderSettings.ambientSkyColor = sceneLightingComp.AmbientSkyColor;
        RenderSettings.ambientEquatorColor = sceneLightingComp.AmbientEquatorColor;
        RenderSettings.ambientGroundColor = sceneLightingComp.AmbientGroundColor;
        RenderSettings.ambientIntensity = sceneLightingComp.AmbientIntensity;
        // Only skybox ambient mode derives its light from the skybox material, so the environment
        // is recomputed just in that case, after the new skybox has been assigned.
        if (ambientMode == AmbientMode.Skybox)
            DynamicGI.UpdateEnvironment();
        Debug.Log("Scene lighting settings applied.");

        // No need to run again; settings are static per client.
        Enabled = false;
    }

    private static UnityEngine.FogMode FogModeOf(EntityQuery query)
    {
        // A missing FogModeComponent yields Exponential. A stored int outside
        // Linear..ExponentialSquared (1 to 3) also falls back, so 0 or 4 both give Exponential.
        if (query.IsEmpty)
            return UnityEngine.FogMode.Exponential;
        int mode = query.GetSingleton<FogModeComponent>().Mode;
        return mode >= (int)UnityEngine.FogMode.Linear && mode <= (int)UnityEngine.FogMode.ExponentialSquared
            ? (UnityEngine.FogMode)mode
            : UnityEngine.FogMode.Exponential;
    }

    private static AmbientMode AmbientModeOf(EntityQuery query)
    {
        if (query.IsEmpty)
            return AmbientMode.Trilight;
        // The int is cast before it is checked, so any value other than Skybox, Flat or Trilight,
        // including Custom, maps to Trilight.
        AmbientMode mode = (AmbientMode)query.GetSingleton<AmbientModeComponent>().Mode;
        return mode == AmbientMode.Skybox || mode == AmbientMode.Flat || mode == AmbientMode.Trilight
            ? mode
            : AmbientMode.Trilight;
    }
}
