/*
 * Checks that a prefab has one enabled screen-space Canvas on its root, and builds a screen-space
 * overlay canvas under a given parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.UI {
    public static class UiCanvasUtility {
        public static bool Validate(GameObject prefab) {
            // GetComponentsInChildren counts the root and inactive children, so a length of one
            // rules out nested canvases.
            return prefab != null && prefab.TryGetComponent<Canvas>(out var canvas) && canvas.enabled && canvas.renderMode != RenderMode.WorldSpace && prefab.GetComponentsInChildren<Canvas>(true).Length == 1;
        }

        public static Canvas CreateDefault(Transform parent) {
            var go = new GameObject("Location UI Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            go.transform.SetParent(parent, false);
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            return canvas;
        }
    }
}
