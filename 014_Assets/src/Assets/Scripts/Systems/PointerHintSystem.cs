/*
 * Shows pointer hints for hint entities that are close to the camera and near the screen centre,
 * drawing them through the presenter that ScreenPanelSystem owns and updates first. Each frame,
 * Collect filters hint entities by world distance and by distance from the screen centre, and
 * gives each one a scale. The candidate nearest the centre is then enlarged by the focus scale.
 * Hints are shown only when exactly one local player exists, the application has focus, a main
 * camera exists and some hint entity exists. The presenter's frame is still ended whenever
 * ScreenPanelSystem exists.
 */
using System.Collections.Generic;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.UI;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
 
namespace DORVILIN.Systems
{
    [DisableAutoCreation]
    [WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation, WorldSystemFilterFlags.Default)]
    [UpdateAfter(typeof(ScreenPanelSystem))]
    public class PointerHintSystem : SystemBase
    {
        /// <summary>
        /// Reused across frames; Collect clears it before refilling it, so it only ever holds the
        /// current frame's hints.
        /// </summary>
        private readonly List<Candidate> _candidates = new List<Candidate>();
 
        private EntityQuery _localPlayers;
        private EntityQuery _hints;
 
        protected override void OnCreate()
        {
            _localPlayers = GetEntityQuery(ComponentType.ReadOnly<LocalPlayerInputs>());
            _hints = GetEntityQuery(
                ComponentType.ReadOnly<PointerHintState>(),
                ComponentType.ReadOnly<PointerHintPrefab>(),
                ComponentType.ReadOnly<LocalToWorld>());
        }
 
        protected override void OnUpdate()
        {
            // Finishes pending jobs before components are read through EntityManager on the main
            // thread.
            Dependency.Complete();
            var screenSystem = World.GetExistingSystemManaged<ScreenPanelSystem>();
            if (screenSystem == null)
                return;
            var cam = Camera.main;
            if (_localPlayers.CalculateEntityCount() == 1 && Application.isFocused && cam != null && !_hints.IsEmpty)
            {
                var settings = screenSystem.HintSettings;
                Collect(cam, settings);
                // A value of -1 means no candidate; with an empty list nothing is focused and the
                // loop below shows nothing.
                int closest = -1;
                for (int i = 0; i < _candidates.Count; i++)
                {
                    // The strict less-than keeps the first of several candidates that are equally
                    // close to the centre.
                    if (closest < 0 || _candidates[i].CenterDistance < _candidates[closest].CenterDistance)
                        closest = i;
                }
 
                var presenter = screenSystem.GetPresenter();
                for (int i = 0; i < _candidates.Count; i++)
                {
                    var candidate = _candidates[i];
                    var state = EntityManager.GetComponentData<PointerHintState>(candidate.Entity);
                    // For example, a Scale of 0.8 with a FocusScale of 1.5 gives 1.2 for the
                    // focused hint, while the others keep 0.8.
                    float scale = candidate.Scale * (i == closest ? settings.FocusScale : 1f);
                    presenter.Show(
                        entity: candidate.Entity,
                        prefab: EntityManager.GetComponentObject<PointerHintPrefab>(candidate.Entity)?.Prefab,
                        text: state.Text,
                        anchor: candidate.Anchor,
                        offset: state.Offset,
                        visible: true,
                        pointer: true,
                        scale: scale);
                }
            }
 
            // Called outside the condition above, so the presenter closes its frame even on frames
            // where no hint was shown; Presenter is null if ScreenPanelSystem never created one.
            screenSystem.Presenter?.EndFrame(EntityManager, true);
        }
        private void Collect(Camera camera, PointerHintSettings settings)
        {
            _candidates.Clear();
            Vector3 cameraPosition = camera.transform.position;
            // Mathf.Max stops a zero screen height from causing a division by zero; the aspect
            // ratio is later used to widen x offsets.
            float aspect = (float)Screen.width / Mathf.Max(1, Screen.height);
            // Keeps the near-to-far span positive so the division below never divides by zero or
            // flips sign when MaxDistance is not greater than NearDistance.
            float depth = Mathf.Max(0.001f, settings.MaxDistance - settings.NearDistance);
            Vector2 screen = default;
 
            using (NativeArray<Entity> entities = _hints.ToEntityArray(Allocator.Temp))
            using (NativeArray<LocalToWorld> localToWorldArray = _hints.ToComponentDataArray<LocalToWorld>(Allocator.Temp))
            {
                for (int i = 0; i < entities.Length; i++)
                {
                    var worldPosition = (Vector3)localToWorldArray[i].Position;
                    float distance = Vector3.Distance(cameraPosition, worldPosition);
                    if (distance <= settings.MaxDistance &&
                        UiPanelView.TryProjectWorld(camera, worldPosition, out screen))
                    {
                        // Offset from the point (0.5, 0.5), with x multiplied by the aspect ratio
                        // so that ScreenCenterRadius covers a round area on screen rather than an
                        // ellipse.
                        Vector2 fromCenter = new Vector2((screen.x - 0.5f) * aspect, screen.y - 0.5f);
                        float centerDistance = fromCenter.magnitude;
                        if (centerDistance <= settings.ScreenCenterRadius)
                        {
                            float distanceT = Mathf.Clamp01((distance - settings.NearDistance) / depth);
                            float centerT = Mathf.Clamp01(centerDistance / settings.ScreenCenterRadius);
                            // The hint gets NearScale only when it is both near and centred; for
                            // example, distanceT 0.5 and centerT 0.5 give 1 - 0.5 * 0.5 = 0.75,
                            // and either factor at 1 gives 1, which is FarScale.
                            float normalizedA = 1f - (1f - distanceT) * (1f - centerT);
                            _candidates.Add(new Candidate
                            {
                                Entity = entities[i],
                                Anchor = screen,
                                Scale = Mathf.Lerp(settings.NearScale, settings.FarScale, normalizedA),
                                CenterDistance = centerDistance
                            });
                        }
                    }
                }
            }
        }
 
        protected override void OnStopRunning()
        {
            // Does not create a presenter; if ScreenPanelSystem never made one, there is nothing
            // to hide.
            World.GetExistingSystemManaged<ScreenPanelSystem>()?.Presenter?.HideAll(true);
        }
 
        private struct Candidate
        {
            public Entity Entity;
            public Vector2 Anchor;
            public float Scale;
            public float CenterDistance;
        }
    }
}
