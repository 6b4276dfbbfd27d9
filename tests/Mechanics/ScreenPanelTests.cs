/*
 * Tests that ScreenPanelSystem turns a client entity with LocalToWorld, UiPanelState and a
 * UiPanelPrefab into a UiPanelView under its Presenter. The view shows the panel's text and is
 * placed at the projected screen point plus the screen offset. When the point falls behind the
 * camera, the view is deactivated. The constructor disables the other enabled cameras so that the
 * new MainCamera-tagged camera is Camera.main, and Dispose destroys this test's objects and
 * re-enables those cameras.
 */
using System;
using DORVILIN.Core.Components;
using DORVILIN.Mechanics.Components;
using DORVILIN.Systems;
using DORVILIN.UI;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using DORVILIN.Tests.Net;
using Unity.Transforms;
using UnityEngine;
using Xunit;

namespace DORVILIN.Tests.Mechanics
{
    [Collection("ECS worlds")]
    public class ScreenPanelTests : IDisposable
    {
        // Cameras left by other tests' scenes stand aside (found before this test's own), so this one is Camera.main.
        readonly Camera[] others = Array.FindAll(UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.enabled);
        readonly ProgramWorlds worlds = new ProgramWorlds();
        /// <summary>
        /// The camera keeps its default transform, at the origin facing +Z, so a panel at z 5 is in
        /// front of it and one at z -5 is behind it.
        /// </summary>
        readonly GameObject camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }, prefab = new GameObject("Panel", typeof(RectTransform), typeof(UiPanelView));
        EntityManager Em => worlds.C;
        public ScreenPanelTests() { foreach (var c in others) c.enabled = false; }
        /// <summary>
        /// The Unity object bool check skips any camera destroyed in the meantime.
        /// </summary>
        public void Dispose() { worlds.Dispose(); UnityEngine.Object.DestroyImmediate(camera); UnityEngine.Object.DestroyImmediate(prefab); foreach (var c in others) if (c) c.enabled = true; }

        [Fact]
        public void PanelShowsItsTextAtTheProjectedScreenPoint()
        {
            // The label, with UiTextBinding, is a child of the prefab and receives the panel's
            // text.
            var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(UiTextBinding));
            label.transform.SetParent(prefab.transform, false);
            var system = worlds.Client.GetExistingSystemManaged<ScreenPanelSystem>();
            var panel = Em.CreateEntity();
            Em.AddComponentData(panel, new LocalToWorld { Value = float4x4.TRS(new float3(1, 0.5f, 5), quaternion.identity, 1) });
            // The anchor is the position (1,0.5,5) plus the world offset (0,0.5,0), which gives
            // (1,1,5). The screen offset of (4,2) is added afterward in canvas space.
            Em.AddComponentData(panel, new UiPanelState { Text = "Exit", WorldOffset = new float3(0, 0.5f, 0), ScreenOffset = new float2(4, 2) });
            Em.AddComponentObject(panel, new UiPanelPrefab { Prefab = prefab });
            worlds.Tick(1);

            var view = Assert.Single(system.Presenter.GetComponentsInChildren<UiPanelView>());
            Assert.Equal("Exit", view.GetComponentInChildren<TextMeshProUGUI>().text);
            var canvas = (RectTransform)view.transform.parent;
            // The screen point is brought into the canvas's local space before the screen offset
            // is added.
            var expected = (Vector2)canvas.InverseTransformPoint(camera.GetComponent<Camera>().WorldToScreenPoint(new Vector3(1, 1, 5))) + new Vector2(4, 2);
            var at = ((RectTransform)view.transform).anchoredPosition;
            Assert.Equal(expected.x, at.x, 2);
            Assert.Equal(expected.y, at.y, 2);
            // This check shows that the projection contributed to the position and that it is not
            // just the offset.
            Assert.NotEqual(new Vector2(4, 2), at);

            // At z -5 the panel is behind the camera, and the view is hidden.
            Em.SetComponentData(panel, new LocalToWorld { Value = float4x4.TRS(new float3(0, 0, -5), quaternion.identity, 1) });
            worlds.Tick(1);
            Assert.False(view.gameObject.activeSelf);
        }
    }
}
