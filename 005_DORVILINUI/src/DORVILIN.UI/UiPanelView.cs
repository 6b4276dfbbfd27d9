/*
 * Fills and positions a screen-space panel or hint prefab that sits under a host Canvas.
 * Initialize caches the root RectTransform, the host canvas and the text bindings, and must run
 * before the other instance methods. TryProjectWorld returns a 0..1 screen fraction, the same form
 * of anchor that ApplyPlacement scales back by the screen size and converts into canvas-local
 * coordinates.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.UI {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public sealed class UiPanelView : MonoBehaviour {
        private RectTransform _placementRoot;
        private Canvas _canvas;
        private UiTextBinding[] _textBindings;
        private readonly Vector3[] _corners = new Vector3[4];

        public bool Validate(out string error) {
            // A Canvas on the root or a child would be picked up by GetComponentInParent in
            // Initialize in place of the host canvas.
            error = transform is RectTransform && GetComponentsInChildren<Canvas>(true).Length == 0 ? null : "Panel and hint prefabs require a RectTransform root without a Canvas.";
            return error == null;
        }

        public void Initialize(bool pointer) {
            _placementRoot = (RectTransform)transform;
            _canvas = GetComponentInParent<Canvas>();
            _textBindings = GetComponentsInChildren<UiTextBinding>(true);
            if (!pointer) {
                return;
            }
            // In pointer mode every Graphic, inactive ones included, stops catching raycasts, so
            // the panel does not block input under the cursor.
            foreach (var graphic in GetComponentsInChildren<Graphic>(true)) {
                graphic.raycastTarget = false;
            }
        }

        public void ApplyText(string text) {
            foreach (var binding in _textBindings) {
                if (binding != null) {
                    binding.Apply(text);
                }
            }
        }

        public void SetScale(float scale) {
            if (_placementRoot == null || !float.IsFinite(scale) || scale <= 0f) {
                return;
            }
            var value = new Vector3(scale, scale, 1f);
            if (_placementRoot.localScale != value) {
                _placementRoot.localScale = value;
            }
        }

        public static bool TryProjectWorld(Camera camera, Vector3 position, out Vector2 screenPosition) {
            screenPosition = default;
            if (camera == null || !camera.isActiveAndEnabled) {
                return false;
            }

            var viewport = camera.WorldToViewportPoint(position);
            // A z outside near..far means behind or beyond the camera, and an x or y outside 0..1
            // means off screen, so either case fails.
            if (!float.IsFinite(viewport.x) || !float.IsFinite(viewport.y) || !float.IsFinite(viewport.z) || viewport.z < camera.nearClipPlane || viewport.z > camera.farClipPlane || viewport.x < 0f || viewport.x > 1f || viewport.y < 0f || viewport.y > 1f) {
                return false;
            }

            var screen = camera.ViewportToScreenPoint(viewport);
            // For example, (960, 540) on a 1920x1080 screen gives (0.5, 0.5). Max(1, ...) keeps a
            // zero screen size from dividing by zero.
            screenPosition = new Vector2(screen.x / Mathf.Max(1, Screen.width), screen.y / Mathf.Max(1, Screen.height));
            return true;
        }

        public bool ApplyPlacement(Vector2 anchor, Vector2 offset, bool pointer) {
            if (_canvas == null || _placementRoot == null) {
                return false;
            }
            // Screen Space - Camera canvases need a camera to map points, so Camera.main is stored
            // on the canvas as a fallback.
            if (_canvas.renderMode == RenderMode.ScreenSpaceCamera) {
                if (_canvas.worldCamera == null) {
                    _canvas.worldCamera = Camera.main;
                }
                if (_canvas.worldCamera == null) {
                    return false;
                }
            }

            var parent = (RectTransform)_canvas.transform;
            var size = _placementRoot.rect.size;
            var eventCamera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            var screen = Vector2.Scale(anchor, new Vector2(Screen.width, Screen.height));
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, eventCamera, out var localPoint)) {
                return false;
            }

            // Both anchors sit on the canvas pivot, so anchoredPosition shares localPoint's
            // origin. Restoring sizeDelta from the earlier rect size keeps the panel's size.
            _placementRoot.anchorMin = _placementRoot.anchorMax = parent.pivot;
            _placementRoot.sizeDelta = size;
            if (pointer) {
                _placementRoot.pivot = new Vector2(0f, 1f);
            }
            _placementRoot.anchoredPosition = localPoint + offset;
            if (!pointer) {
                return true;
            }

            _placementRoot.GetWorldCorners(_corners);
            var min = (Vector2)parent.InverseTransformPoint(_corners[0]);
            var max = min;
            for (var i = 1; i < _corners.Length; i++) {
                var point = (Vector2)parent.InverseTransformPoint(_corners[i]);
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
            var bounds = parent.rect;
            // Each axis takes the overflow past the low edge minus the overflow past the high
            // edge. For example, with bounds xMax 500 and a panel max.x of 560, the correction is
            // -60, which shifts the panel left so it sits inside the canvas.
            var correction = new Vector2(Mathf.Max(0f, bounds.xMin - min.x) - Mathf.Max(0f, max.x - bounds.xMax), Mathf.Max(0f, bounds.yMin - min.y) - Mathf.Max(0f, max.y - bounds.yMax));
            _placementRoot.anchoredPosition += correction;
            return true;
        }
    }
}
