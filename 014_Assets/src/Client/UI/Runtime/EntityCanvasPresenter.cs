/*
 * Turns per-entity UI state into pooled panel instances on one shared Canvas, with at most one
 * normal panel and one pointer panel per entity. Each frame runs BeginFrame, then Show for every
 * entity that publishes, then EndFrame once per panel kind. Show stamps a panel with the current
 * frame counter, and EndFrame hides panels left unstamped, releasing those whose entity or prefab
 * components no longer match. ConfigureCanvas resets everything when the canvas owner or prefab
 * changes. Prefabs that fail validation are remembered so Show does not instantiate them again.
 */
using System.Collections.Generic;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.UI
{
    /// <summary>
    /// Application-owned presentation boundary for entity UI.
    /// Gameplay entities publish declarative UI state; this class realizes that state with shared Unity UI assets.
    /// </summary>
    public sealed class EntityCanvasPresenter : MonoBehaviour
    {
        /// <summary>
        /// Holds one live view per key. Text and HasText cache the last applied string so unchanged
        /// text is not applied again, and Frame holds the counter value from the last Show.
        /// </summary>
        private sealed class Panel
        {
            public GameObject Prefab;
            public UiPanelView View;
            public FixedString128Bytes Text;
            public bool HasText;
            public int Frame;
        }

        /// <summary>
        /// Keyed by entity plus the pointer flag, so an entity's pointer hint and its normal panel
        /// are tracked separately.
        /// </summary>
        private readonly Dictionary<(Entity entity, bool pointer), Panel> _panels = new Dictionary<(Entity, bool), Panel>();
        /// <summary>
        /// Scratch list reused by EndFrame, because entries cannot be removed from the dictionary
        /// while it is being enumerated.
        /// </summary>
        private readonly List<(Entity entity, bool pointer)> _expired = new List<(Entity, bool)>();
        /// <summary>
        /// Instance IDs of prefabs passed to Reject; only ConfigureCanvas clears this set.
        /// </summary>
        private readonly HashSet<int> _invalidPrefabs = new HashSet<int>();
        private Transform _staging;
        private int _frame;
        private Canvas _canvas;
        private GameObject _canvasPrefab;
        private Entity _canvasOwner;

        /// <summary>
        /// Survives scene loads only in play mode, and gets an inactive staging child that serves
        /// as the parent for new instances.
        /// </summary>
        public static EntityCanvasPresenter Create(string name)
        {
            var go = new GameObject(name);
            if (Application.isPlaying)
                Object.DontDestroyOnLoad(go);

            var presenter = go.AddComponent<EntityCanvasPresenter>();
            var staging = new GameObject("Inactive UI Staging");
            staging.SetActive(false);
            staging.transform.SetParent(go.transform, false);
            presenter._staging = staging.transform;
            return presenter;
        }

        public void BeginFrame() => _frame++;

        public void ConfigureCanvas(Entity owner, GameObject prefab)
        {
            // Does nothing for the same owner and prefab. Any change releases every panel view and
            // the canvas, which EnsureCanvas then rebuilds lazily.
            if (_canvasOwner == owner && _canvasPrefab == prefab) return;

            foreach (var panel in _panels.Values)
            {
                if (panel.View != null)
                    Release(panel.View.gameObject);
            }
            _panels.Clear();
            if (_canvas != null)
                Release(_canvas.gameObject);
            _canvas = null;
            _canvasOwner = owner;
            _canvasPrefab = prefab;
            _invalidPrefabs.Clear();
        }

        public void EnsureCanvas()
        {
            if (_canvas == null)
                CreateCanvas();
            // Checked on every call, so a canvas created before any main camera existed can pick
            // one up later.
            if (_canvas.worldCamera == null) _canvas.worldCamera = Camera.main;
        }

        private void CreateCanvas()
        {
            // The Canvas itself is the shared UI document. Entities provide labels, anchors, and pools,
            // but do not instantiate their own Canvas/EventSystem graph.
            if (_canvasPrefab == null || !UiCanvasUtility.Validate(_canvasPrefab))
            {
                if (_canvasPrefab != null) Reject(_canvasPrefab, "Invalid shared Canvas prefab. Using the default Canvas.");
                _canvas = UiCanvasUtility.CreateDefault(transform);
                return;
            }

            // Instantiating under the inactive staging object keeps the copy inactive in the
            // hierarchy. It is then deactivated itself, reparented and switched on, so its first
            // activation happens under its final parent.
            var go = Object.Instantiate(_canvasPrefab, _staging, false);
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            _canvas = go.GetComponent<Canvas>();
            go.SetActive(true);
        }

        public void Show(Entity entity, GameObject prefab, FixedString128Bytes text,
            Vector2 anchor, Vector2 offset, bool visible = true, bool pointer = false, float scale = 1)
        {
            var key = (entity, pointer);
            _panels.TryGetValue(key, out var panel);
            // A changed prefab or a destroyed view discards the old panel so the block below can
            // build a new one.
            if (panel != null && (panel.Prefab != prefab || panel.View == null))
            {
                Remove(key);
                panel = null;
            }

            if (prefab == null) return;

            // Avoid repeatedly instantiating a prefab that failed validation.
            if (panel == null)
            {
                // Hidden requests never create a panel, and known-invalid prefabs are skipped
                // before any validation or instantiation.
                if (!visible || _invalidPrefabs.Contains(prefab.GetInstanceID())) return;

                if (!prefab.TryGetComponent<UiPanelView>(out _))
                {
                    Reject(prefab, "UI prefab requires UiPanelView on its root.");
                    return;
                }

                if (!prefab.GetComponent<UiPanelView>().Validate(out string error))
                {
                    Reject(prefab, error);
                    return;
                }

                EnsureCanvas();
                var go = Object.Instantiate(prefab, _staging, false);
                go.SetActive(false);
                // The new view stays inactive under the canvas; the activation step below switches
                // it on and forces its text to be applied.
                go.transform.SetParent(_canvas.transform, false);
                var view = go.GetComponent<UiPanelView>();
                view.Initialize(pointer);
                panel = new Panel { Prefab = prefab, View = view };
                _panels.Add(key, panel);
            }

            panel.Frame = _frame;
            // A non-finite anchor or offset hides the panel but keeps it, so it can reappear once
            // valid data returns.
            if (!visible || !float.IsFinite(anchor.x) || !float.IsFinite(anchor.y) || !float.IsFinite(offset.x) || !float.IsFinite(offset.y))
            {
                Hide(panel);
                return;
            }

            var shown = !panel.View.gameObject.activeSelf;
            if (shown) panel.View.gameObject.SetActive(true);
            // Example: on the first Show, HasText is false, so the text is applied. A later Show
            // with equal text on a view that is already active skips ApplyText.
            bool textChanged = !panel.HasText || shown || !panel.Text.Equals(text);
            if (textChanged)
            {
                // Avoid managed string/text mesh work for panels whose ECS payload did not change.
                panel.View.ApplyText(text.ToString());
                panel.Text = text;
                panel.HasText = true;
            }
            panel.View.SetScale(scale);
            // If placement fails, the view is deactivated, so the next Show treats it as newly
            // shown and applies its text again.
            if (!panel.View.ApplyPlacement(anchor, offset, pointer))
                panel.View.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hide records that did not publish this frame. Systems must project completely before ending a frame.
        /// </summary>
        public void EndFrame(EntityManager manager, bool pointer = false)
        {
            _expired.Clear();
            foreach (var kvp in _panels)
            {
                // Only panels of the requested kind that Show did not stamp this frame are handled
                // here.
                if (kvp.Key.pointer != pointer || kvp.Value.Frame == _frame)
                    continue;

                Hide(kvp.Value);
                var entity = kvp.Key.entity;
                // A panel stays pooled only while its entity exists, still carries both the state
                // and prefab components of this kind, and that prefab equals the one the panel was
                // built from.
                bool relevant = manager.Exists(entity) && (pointer
                    ? manager.HasComponent<PointerHintState>(entity) && manager.HasComponent<PointerHintPrefab>(entity)
                        && manager.GetComponentObject<PointerHintPrefab>(entity)?.Prefab == kvp.Value.Prefab
                    : manager.HasComponent<UiPanelState>(entity) && manager.HasComponent<UiPanelPrefab>(entity)
                        && manager.GetComponentObject<UiPanelPrefab>(entity)?.Prefab == kvp.Value.Prefab);

                // Deactivated entities stop publishing but keep their last state. An absent component or changed
                // prefab means that state cannot be restored, so release the pooled view then.
                if (!relevant)
                    _expired.Add(kvp.Key);
            }
            foreach (var key in _expired) Remove(key);
        }

        /// <summary>
        /// Passing null hides both kinds. Views stay pooled and come back on the next Show.
        /// </summary>
        public void HideAll(bool? pointer = null)
        {
            foreach (var kvp in _panels)
            {
                if (pointer == null || kvp.Key.pointer == pointer.Value)
                    Hide(kvp.Value);
            }
        }

        private static void Hide(Panel panel)
        {
            if (panel.View != null && panel.View.gameObject.activeSelf)
                panel.View.gameObject.SetActive(false);
        }

        private static void Release(GameObject instance)
        {
            // Deactivating first hides the object at once, because Destroy only takes effect later
            // in the frame. Outside play mode, DestroyImmediate is used instead.
            instance.SetActive(false);
            if (Application.isPlaying)
                Object.Destroy(instance);
            else
                Object.DestroyImmediate(instance);
        }

        private void Remove((Entity entity, bool pointer) key)
        {
            // The key must be present, since the indexer throws otherwise; callers pass only keys
            // taken from the dictionary.
            var view = _panels[key].View;
            if (view != null) Release(view.gameObject);
            _panels.Remove(key);
        }

        private void Reject(GameObject prefab, string error)
        {
            // Logs with the prefab as the context object, so it can be selected from the console
            // entry.
            _invalidPrefabs.Add(prefab.GetInstanceID());
            Debug.LogWarning(error, prefab);
        }
    }
}
