using UnityEngine;

/// <summary>Environment undo block: the skybox/ambient values a one-shot environment edit can change.</summary>
public struct EnvState
{
    public float Exposure, Rotation, Ambient;
    public Color Tint;
    public int PresetIndex;
    public Texture2D SkyboxSource;
}
