/*
 * Applies one shadow casting mode to every renderer in a serialized list, for example to turn
 * shadows off for a whole model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class RendererModeController : MonoBehaviour
{
    [SerializeField]
    private List<Renderer> renderers;

    public void SetRenderShadowMode(ShadowCastingMode castingMode)
    {
        foreach (var renderer in renderers)
            renderer.shadowCastingMode = castingMode;
    }
}
