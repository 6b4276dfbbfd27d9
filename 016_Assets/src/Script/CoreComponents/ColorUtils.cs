/*
 * Turns a name into a stable color. The name's bytes are hashed with 32-bit FNV-1a, and the low 16
 * bits of that hash become a hue. The hue is converted from HSV to opaque RGBA at a fixed
 * saturation of 0.70 and value of 0.92.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;

public static class ColorUtils
{
    [BurstCompile]
    public static uint HashFixedString(FixedString64Bytes s)
    {
        // FNV-1a 32-bit (stable across platforms)
        uint h = 2166136261u;
        for (int i = 0; i < s.Length; i++)
        {
            h ^= s[i];
            h *= 16777619u;
        }
        return h;
    }

    [BurstCompile]
    public static float4 ColorFromName(FixedString64Bytes name)
    {
        // Map uint -> [0,1)
        float hue = (HashFixedString(name) & 0xFFFFu) / 65536f;
        float sat = 0.70f;
        float val = 0.92f;
        float3 rgb = HsvToRgb(hue, sat, val);
        return new float4(rgb, 1f);
    }

    [BurstCompile]
    public static float3 HsvToRgb(float h, float s, float v)
    {
        float c = v * s;
        float x = h * 6.0f;
        float y = c * (1.0f - math.abs(math.fmod(x, 2.0f) - 1.0f));
        // For example, h = 0.5 gives x = 3 and y = c, so the fourth branch yields cyan (0, c, c)
        // before m is added.
        float3 rgb =
            x < 1 ? new float3(c, y, 0) :
            x < 2 ? new float3(y, c, 0) :
            x < 3 ? new float3(0, c, y) :
            x < 4 ? new float3(0, y, c) :
            x < 5 ? new float3(y, 0, c) :
                            new float3(c, 0, y);
        float m = v - c;
        return rgb + new float3(m, m, m);
    }
}
