/*
 * Owns the single EntityCanvasPresenter that draws UI panels anchored in the world, and hands it
 * and the pointer hint settings to PointerHintSystem. On each update, if exactly one
 * UiCanvasPrefab entity exists, it supplies the canvas prefab and the hint settings. Each panel
 * entity's position plus its world offset is then projected through the main camera and passed to
 * the presenter between BeginFrame and EndFrame. The presenter's GameObject is destroyed when no
 * canvas entity remains and no panel or hint entity exists, and also when the system is destroyed.
 */
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
 
namespace DORVILIN.Systems
{
    [DisableAutoCreation]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    [UpdateAfter(typeof(MainCameraSystem))]
    public class ScreenPanelSystem : SystemBase
    {
        EntityQuery _panels;
        EntityQuery _canvases;
        EntityQuery _allUi;
        /// <summary>
        /// Created lazily by GetPresenter and cleared by ReleasePresenter; the Presenter property
        /// returns it without creating it, so callers must check it for null.
        /// </summary>
        EntityCanvasPresenter _presenter;
        Entity _canvasOwner;
        GameObject _canvasPrefab;
        /// <summary>
        /// Remembers the previous update's state so the warning is logged once when a second canvas
        /// appears, not on every frame.
        /// </summary>
        bool _multipleCanvases;
        public EntityCanvasPresenter GetPresenter()
        {
            if (_presenter == null)
            {
                // A new presenter is set up with the canvas owner and prefab found by the most
                // recent update.
                _presenter = EntityCanvasPresenter.Create("Location UI");
                _presenter.ConfigureCanvas(_canvasOwner, _canvasPrefab);
            }
            return _presenter;
        }
        public EntityCanvasPresenter Presenter => _presenter;
        public DORVILIN.Core.Components.PointerHintSettings HintSettings { get; private set; } = DORVILIN.Core.Components.PointerHintSettings.Default;
        protected override void OnCreate()
        {
            _panels = GetEntityQuery(
                ComponentType.ReadOnly<UiPanelState>(),
                ComponentType.ReadOnly<UiPanelPrefab>(),
                ComponentType.ReadOnly<LocalToWorld>());
            _canvases = GetEntityQuery(ComponentType.ReadOnly<UiCanvasPrefab>());
            // Counts panels and hints even when they are disabled or have disabled components, so
            // the presenter is kept while any such entity exists.
            _allUi = GetEntityQuery(new EntityQueryDesc
            {
                Any = new[]
                {
                    ComponentType.ReadOnly<UiPanelState>(),
                    ComponentType.ReadOnly<PointerHintState>()
                },
                Options = EntityQueryOptions.IncludeDisabledEntities |
                          EntityQueryOptions.IgnoreComponentEnabledState
            });
        }
        protected override void OnUpdate()
        {
            Dependency.Complete();
            int canvasCount = _canvases.CalculateEntityCount();
            if (canvasCount > 1 && !_multipleCanvases)
                Debug.LogWarning("Multiple UiCanvasAuthoring entities found. Using the default Canvas until only one remains.");
            _multipleCanvases = canvasCount > 1;
            // With zero or several canvas entities, the owner is Entity.Null and the prefab is
            // null; the warning above describes this as using the default Canvas.
            _canvasOwner = canvasCount == 1 ? _canvases.GetSingletonEntity() : Entity.Null;
            var canvasData = canvasCount == 1 ? EntityManager.GetComponentObject<UiCanvasPrefab>(_canvasOwner) : null;
            _canvasPrefab = canvasData != null ? canvasData.Prefab : null;
            // Settings left at their default value on the canvas are treated as unset, so
            // PointerHintSettings.Default is used instead.
            HintSettings = canvasData != null && !canvasData.HintSettings.Equals(default(PointerHintSettings))
                ? canvasData.HintSettings
                : PointerHintSettings.Default;
            // An existing presenter is reconfigured on every update, so canvas changes take effect
            // without creating a new presenter.
            _presenter?.ConfigureCanvas(_canvasOwner, _canvasPrefab);
            if (canvasCount > 0)
                GetPresenter().EnsureCanvas();
            if (canvasCount == 0 && _allUi.IsEmptyIgnoreFilter)
            {
                ReleasePresenter();
                return;
            }
            _presenter?.BeginFrame();
            var cam = Camera.main;
            using (var entities = _panels.ToEntityArray(Allocator.Temp))
            {
                foreach (var panelEntity in entities)
                {
                    var state = EntityManager.GetComponentData<UiPanelState>(panelEntity);
                    var world = EntityManager.GetComponentData<LocalToWorld>(panelEntity).Position
                              + state.WorldOffset;
                    Vector2 screen = new Vector2();
                    bool inFront = UiPanelView.TryProjectWorld(cam, world, out screen);
                    // A panel behind the camera does not cause a presenter to be created; once a
                    // presenter exists, such a panel is still passed to it with visible set to
                    // false.
                    if (!inFront && _presenter == null) continue;
                    if (_presenter == null)
                        GetPresenter();
                    _presenter.Show(
                        entity: panelEntity,
                        prefab: EntityManager.GetComponentObject<UiPanelPrefab>(panelEntity)?.Prefab,
                        text: state.Text,
                        anchor: screen,
                        offset: state.ScreenOffset,
                        visible: inFront,
                        pointer: false);
                }
            }
            _presenter?.EndFrame(EntityManager);
        }
        protected override void OnStopRunning()
        {
            _presenter?.HideAll();
        }
 
        protected override void OnDestroy()
        {
            ReleasePresenter();
        }
        void ReleasePresenter()
        {
            if (_presenter == null)
                return;
            _presenter.HideAll();
            // Object.Destroy is used only in play mode; in edit mode the GameObject is destroyed
            // with DestroyImmediate.
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(_presenter.gameObject);
            else
                UnityEngine.Object.DestroyImmediate(_presenter.gameObject);
            _presenter = null;
        }
    }
}
