/*
 * Provides a managed component that pairs a canvas GameObject prefab with pointer hint tuning
 * values; a new UiCanvasPrefab starts with PointerHintSettings.Default.
 */
using System;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;

namespace DORVILIN.Core.Components
{
    [Serializable]
    public struct PointerHintSettings
    {
        [Tooltip("Hints farther than this from the camera (metres) are hidden.")]
        public float MaxDistance;

        [Tooltip("Hints farther than this from the screen centre are hidden, " +
                 "as a fraction of the screen height (0.5 = top edge).")]
        public float ScreenCenterRadius;

        [Tooltip("Up to this distance (metres) a hint keeps Near Scale.")]
        public float NearDistance;

        [Tooltip("Scale of a hint that is close and at the screen centre.")]
        public float NearScale;

        [Tooltip("Scale at Max Distance or at the edge of Screen Center Radius.")]
        public float FarScale;

        [Tooltip("Extra multiplier for the hint closest to the screen centre.")]
        public float FocusScale;

        /// <summary>
        /// By the tooltips, ScreenCenterRadius 0.35 on a 1080-pixel-high screen hides hints more
        /// than 378 pixels from the centre, and a focused hint at NearScale draws at 1 × 1.2 = 1.2.
        /// </summary>
        public static PointerHintSettings Default => new PointerHintSettings
        {
            MaxDistance = 15f,
            ScreenCenterRadius = 0.35f,
            NearDistance = 2f,
            NearScale = 1f,
            FarScale = 0.5f,
            FocusScale = 1.2f
        };
    }

    /// <summary>
    /// A class rather than a struct, so it can hold the GameObject reference; the field initializer
    /// runs inside the preserved constructor.
    /// </summary>
    public sealed class UiCanvasPrefab : IComponentData
    {
        public GameObject Prefab;

        public PointerHintSettings HintSettings = PointerHintSettings.Default;

        [Preserve]
        public UiCanvasPrefab()
        {
        }
    }
}
