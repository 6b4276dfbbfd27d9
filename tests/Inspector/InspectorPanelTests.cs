/*
 * Drives the editor scene through Program.Run text commands (clicks, key chords, typed and set
 * values) and checks two things: which inspector sections are active, and what reaches the scene
 * objects, including undo and redo. Every test starts from OpenEditor, whose returned io exposes
 * the document's models and lights. Shown reads whether a named child of ModelScene/Inspector is
 * active. Run issues a command and advances one frame so the next assertion sees its effect.
 * Selected adds a model, selects it and can add a component through the popover. Each undo reverts
 * the most recent edit, so the tests undo in reverse order of their changes.
 */
using DORVILIN.Host;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;
using static DORVILIN.Tests.Editor.ModelScenes;

namespace DORVILIN.Tests.Inspector
{
    // The editor's inspector column in the host's editor scene: the sections shown for the selection, their controls used as a user does.
    [Collection("Model")]
    public class InspectorPanelTests
    {
        /// <summary>
        /// Transform.Find only searches the inspector's direct children and returns null for a name
        /// that is not there, so a misspelled section throws a NullReferenceException instead of
        /// reading as hidden.
        /// </summary>
        static bool Shown(string section) => Find("ModelScene/Inspector").transform.Find(section).gameObject.activeSelf;
        /// <summary>
        /// The single frame after each command lets the UI and the document react before the caller
        /// reads them.
        /// </summary>
        static void Run(string command) { Program.Run(command); Program.Frames(1); }

        // An added model, selected; the add-component popover adds the given kind when asked.
        static GameObject Selected(RuntimeModelIo io, string name, string add = null)
        {
            AddModels(1, TwoMeshGlb(name));
            // The select-all chord selects the added model; the method then reads it back as the
            // document's first model.
            Run("key LeftControl+A");
            if (add == null) return io.Document.Models[0].Root;
            Run("click ModelScene/Inspector/AddComponent/addButtonRow/_addButton");
            Run("click ModelScene/AddComponentPopover/_root/_panel/Add_" + add);
            // A second frame, on top of the one Run already gave, lets the added component's
            // section appear before the caller checks it.
            Program.Frames(1);
            return io.Document.Models[0].Root;
        }

        [Fact]
        public void SelectingAModelShowsItsMaterialsAndATypedColourReachesTheMaterialAndUndoes()
        {
            var io = OpenEditor();
            // With nothing selected, the inspector shows the scene context.
            Assert.True(Shown("PostProcess"));      // the scene context shows the scene sections
            var materialRows = Find("ModelScene/MaterialPanel").transform.Find("_panelRoot").gameObject;
            Assert.False(materialRows.activeSelf);  // and hides the material panel's rows
            var model = Selected(io, "Cube");
            Assert.True(Shown("Materials"));
            Assert.True(materialRows.activeSelf);
            Assert.False(Shown("PostProcess"));
            var r = model.GetComponentInChildren<Renderer>();
            // The colour is recorded first so that undo can be checked for an exact return to it.
            Color before = r.sharedMaterial.GetColor("_BaseColor");
            Run("type ModelScene/MaterialPanel/_panelRoot/baseColorPickerRow/_baseColorPicker/_hexField #FF0000");
            Color c = r.sharedMaterial.GetColor("_BaseColor");
            // The channels are floats, so the red that was typed is checked within a tolerance
            // rather than for exact equality.
            Assert.True(c.r > 0.99f && c.g < 0.01f && c.b < 0.01f);
            Run("key LeftControl+Z");
            Assert.Equal(before, r.sharedMaterial.GetColor("_BaseColor"));
            // Escape clears the selection, which hides the model's sections again.
            Run("key Escape");
            Assert.False(Shown("Materials"));
        }

        [Fact]
        public void AddingABoxColliderThenASphereChangesTheCollidersAndUndoes()
        {
            var io = OpenEditor();
            var crate = Selected(io, "Crate", "collider");
            Assert.True(Shown("Colliders"));
            // With the type dropdown untouched, the add button creates a box collider.
            Run("click ModelScene/Inspector/Colliders/addButtonRow/_addButton");
            var set = crate.GetComponent<EditorColliderSet>();
            Assert.IsType<BoxCollider>(Assert.Single(set.Items()).Col);
            // The dropdown takes ColliderKind's integer value, so the next add creates a sphere as
            // the second item.
            Run("set ModelScene/Inspector/Colliders/typeDropdownRow/_typeDropdown " + (int)ColliderKind.Sphere);
            Run("click ModelScene/Inspector/Colliders/addButtonRow/_addButton");
            Assert.Equal(ColliderKind.Sphere, set.Items()[1].Kind);
            Assert.IsType<SphereCollider>(set.Items()[1].Col);
            // The first undo removes the sphere and the second removes the box; the redo brings
            // back a single collider.
            Run("key LeftControl+Z");
            Assert.IsType<BoxCollider>(Assert.Single(set.Items()).Col);
            Run("key LeftControl+Z");
            Assert.Empty(set.Items());
            Run("key LeftControl+Y");
            Assert.Single(set.Items());
        }

        [Fact]
        public void ALightAddedFromTheRightClickMenuTakesItsIntensityTypeAndDirectionAndUndoes()
        {
            var io = OpenEditor();
            // A right click at 960,540 opens the context menu whose scene panel the following
            // click uses.
            Run("mouse 960 540 Mouse1");
            Run("mouse 960 540");
            Run("click ModelScene/ContextMenu/_root/_scenePanel/_addPointLightButton");
            var light = Assert.Single(io.Document.Lights).Root.GetComponent<Light>();
            Assert.True(Shown("Light"));
            Assert.False(Shown("Materials"));
            Run("set ModelScene/Inspector/Light/intensityRow/_intensity 0.4");
            Assert.Equal(0.4f, light.intensity);
            // Dropdown index 0 selects a directional light, and the direction gizmo component then
            // appears on the light.
            Run("set ModelScene/Inspector/Light/typeDropdownRow/_typeDropdown 0");
            Assert.Equal(LightType.Directional, light.type);
            Assert.NotNull(light.GetComponent<LightDirectionGizmo>());
            Run("type ModelScene/TransformPanel/_panelRoot/rotXRow/_rotX 90");
            // A rotation of 90 degrees about X turns the light's forward axis (0,0,1) into
            // (0,-1,0), which is Vector3.down.
            Assert.True(Vector3.Distance(Vector3.down, light.transform.forward) < 1e-3f);
            // The four undos revert, in order, the rotation, the type, the intensity (back to 1)
            // and the added light itself.
            Run("key LeftControl+Z"); Run("key LeftControl+Z");
            Assert.Equal(LightType.Point, light.type);
            Run("key LeftControl+Z");
            Assert.Equal(1f, light.intensity);
            Run("key LeftControl+Z");
            Assert.Empty(io.Document.Lights);
        }

        [Fact]
        public void APostEffectToggleReachesTheVolumeAndUndoes()
        {
            OpenEditor();
            var volume = Object.FindFirstObjectByType<Volume>();
            // The master toggle is clicked before the bloom toggle.
            Run("click ModelScene/Inspector/PostProcess/masterToggleRow/_masterToggle");
            Run("click ModelScene/Inspector/PostProcess/bloomToggleRow/_bloomToggle");
            Assert.True(volume.sharedProfile.TryGet<Bloom>(out var bloom));
            Assert.True(bloom.active);
            // A single undo reverts only the bloom click, leaving the effect in the profile but
            // inactive.
            Run("key LeftControl+Z");
            Assert.False(bloom.active);
        }

        [Fact]
        public void AUseLabelShowsItsSectionTakesItsTextAndHidesWhenRemoved()
        {
            var io = OpenEditor();
            var sign = Selected(io, "Sign");
            Assert.False(Shown("UseLabel"));
            // The component is added here instead of through Selected's add argument, so the test
            // can first check that the section is hidden.
            Run("click ModelScene/Inspector/AddComponent/addButtonRow/_addButton");
            Run("click ModelScene/AddComponentPopover/_root/_panel/Add_uselabel");
            Program.Frames(1);
            Assert.True(Shown("UseLabel"));
            Run("type ModelScene/Inspector/UseLabel/textInputRow/_textInput Open me");
            Assert.Equal("Open me", sign.GetComponent<UseLabel>().Text);
            // The extra frame lets removal of the component hide its section.
            Run("click ModelScene/Inspector/UseLabel/removeButtonRow/_removeButton");
            Program.Frames(1);
            Assert.Null(sign.GetComponent<UseLabel>());
            Assert.False(Shown("UseLabel"));
        }
    }
}
