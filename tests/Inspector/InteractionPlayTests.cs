/*
 * Builds a two-state interaction on a model in the editor and then plays it. The test adds the
 * states component, captures two poses, changes the live one and enables it. It then enters play
 * mode and clicks the model twice, checking that the cycler's Index moves from 0 to 1. Click aims
 * at the model's current renderer bounds, so it follows wherever the model stands at that moment.
 */
using DORVILIN.Host;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.Editor.ModelScenes;

namespace DORVILIN.Tests.Inspector
{
    // The editor's add-component popover, the states section, play mode and its click controller, in the host's editor scene.
    [Collection("Model")]
    public class InteractionPlayTests
    {
        static void Run(string command) { Program.Run(command); Program.Frames(1); }

        // A left click on the model where it now stands.
        static void Click(GameObject model)
        {
            // The bounds centre is projected through the main camera, and the input system's mouse
            // is placed on that screen point before Mouse0 is pressed.
            Input.StandInMouse(Camera.main.WorldToScreenPoint(model.GetComponentInChildren<Renderer>().bounds.center));
            Run("key Mouse0");
        }

        [Fact]
        public void AnInteractionAddedOnClickPlaysInPlayMode()
        {
            var io = OpenEditor();
            AddModels(1, TwoMeshGlb("Door"));
            var door = io.Document.Models[0].Root;
            Run("key LeftControl+A");
            Run("click ModelScene/Inspector/AddComponent/addButtonRow/_addButton");
            Run("click ModelScene/AddComponentPopover/_root/_panel/Add_states");
            Program.Frames(1);
            var cycler = door.GetComponent<StateCycler>();
            // The states component starts disabled, and its enabled toggle turns it on.
            Assert.False(cycler.enabled);
            Assert.True(DORVILIN.Tests.App.AppFixture.Find("ModelScene/Inspector").transform.Find("StateCycler").gameObject.activeSelf);
            Quaternion closed = door.transform.localRotation;
            Run("click ModelScene/Inspector/StateCycler/captureButtonRow/_captureButton");     // state 1: closed
            Run("click ModelScene/Inspector/StateCycler/captureButtonRow/_captureButton");     // state 2, the live one: opened below
            Run("type ModelScene/TransformPanel/_panelRoot/rotYRow/_rotY 90");
            // A duration of 0 is typed for the transition between states.
            Run("type ModelScene/Inspector/StateCycler/durationInputRow/_durationInput 0");
            Run("click ModelScene/Inspector/StateCycler/enabledToggleRow/_enabledToggle");
            Assert.True(cycler.enabled);
            Assert.Equal(2, cycler.States.Count);

            Run("click Editor/PlayModeController/_enterButton");
            Assert.True(PlayModeController.Active);
            Click(door);
            // From the live second pose, the first click moves to index 0, and the door's rotation
            // returns to the captured closed pose within 3000 of RunUntil's limit.
            Assert.Equal(0, cycler.Index);
            Assert.True(DORVILIN.Tests.App.AppFixture.RunUntil(() => Quaternion.Angle(closed, door.transform.localRotation) < 0.1f, 3000));
            Click(door);
            Assert.Equal(1, cycler.Index);
            Run("click Editor/PlayModeController/_exitButton");
            Assert.False(PlayModeController.Active);
        }
    }
}
