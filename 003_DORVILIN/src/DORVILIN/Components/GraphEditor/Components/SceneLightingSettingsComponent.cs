/*
 * Holds scene lighting values as separate components: ambient intensity with sky, equator and
 * ground colours; fog settings with colour, density and start and end distances; and integer modes
 * for ambient light and fog.
 */
using Unity.Entities;
using UnityEngine;
using DORVILIN.Core.Components;

namespace DORVILIN.Core.Components
{
    public struct SceneLightingSettingsComponent : IComponentData
    {
        public float AmbientIntensity;
        public Color AmbientSkyColor;
        public Color AmbientEquatorColor;
        public Color AmbientGroundColor;
    }

    public struct FogSettingsComponent : IComponentData
    {
        public bool EnableFog;
        public Color FogColor;
        public float FogDensity;
        public float FogStartDistance;
        public float FogEndDistance;
    }

    public struct AmbientModeComponent : IComponentData
    {
        public int Mode;
    }

    public struct FogModeComponent : IComponentData
    {
        public int Mode;
    }
}
