using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DORVILIN.Tests.Inspector
{
    // The editor with its add-component popover, the states section, play mode and its click controller.
    public class InteractionPlayTests
    {
        RuntimeModelIo io; ModelSceneController scene; StateCyclerSection states; AddComponentSection addSection; PlayModeController play;

        static void Wire(object o, string field, object v) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);
        static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        static T Add<T>(string name, Transform parent = null, bool ui = false) where T : UnityEngine.Component
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
        static void Frames(int n = 2) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

        public InteractionPlayTests()
        {
            EditorServices.Clear();
            SceneManager.RegisterScene("InteractionTest", () =>
            {
                var cam = Add<Camera>("Main Camera"); cam.tag = "MainCamera"; cam.transform.position = new Vector3(0, 0, -5);
                io = Add<RuntimeModelIo>("Editor");
                var host = new GameObject("ModelScene"); host.SetActive(false);   // the viewer's scene controller keeps the model list
                scene = host.AddComponent<ModelSceneController>(); Wire(scene, "_modelRoot", new GameObject("Models").transform);
                EditorServices.Register(scene);
                var panel = Add<InspectorPanel>("Inspector", null, true); Wire(panel, "_editor", io);
                addSection = Add<AddComponentSection>("AddComponent", panel.transform, true); Wire(addSection, "_editor", io);
                Wire(addSection, "_addButton", Add<Button>("AddButton", addSection.transform, true));
                states = Add<StateCyclerSection>("States", panel.transform, true); Wire(states, "_editor", io);
                foreach (var f in new[] { "_enabledToggle", "_captureButton", "_durationInput" })
                    Wire(states, f, Add(typeof(StateCyclerSection).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).FieldType, f, states.transform));
                var pop = Add<AddComponentPopover>("Popover", null, true);
                var root = new GameObject("Root", typeof(RectTransform)); root.transform.SetParent(pop.transform, false);
                var list = new GameObject("Panel", typeof(RectTransform)); list.transform.SetParent(root.transform, false);
                Add<Button>("Add_states", list.transform, true);
                Wire(pop, "_root", root); Wire(pop, "_panel", list.transform);
                play = Add<PlayModeController>("PlayMode"); Wire(play, "_editor", io);
                Wire(play, "_enterButton", Add<Button>("Enter", null, true));
                var interact = Add<ViewerInteractController>("Interact"); Wire(interact, "_camera", cam); Wire(play, "_interact", interact);
            });
            SceneManager.LoadScene("InteractionTest");
            Frames();
        }

        static UnityEngine.Component Add(System.Type t, string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform)); go.transform.SetParent(parent, false);
            return go.AddComponent(t);
        }

        [Fact]
        public void AnInteractionAddedOnClickPlaysInPlayMode()
        {
            var door = new GameObject("Door");
            var mesh = new Mesh();
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            mesh.vertices = v;
            mesh.triangles = new[] { 0,2,1, 1,2,3, 4,5,6, 5,7,6, 0,1,4, 1,5,4, 2,6,3, 3,6,7, 0,4,2, 2,4,6, 1,3,5, 3,7,5 };
            door.AddComponent<MeshFilter>().sharedMesh = mesh;
            door.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            io.Document.Add("Door", door, false, default);
            scene.AddRuntimeModelPlaced(door, false, default);
            io.Selection.Select(door); Frames();

            Get<Button>(addSection, "_addButton").onClick.Invoke();
            GameObject.Find("Add_states").GetComponent<Button>().onClick.Invoke();
            Frames();
            var cycler = door.GetComponent<StateCycler>();
            Assert.False(cycler.enabled);
            Assert.True(states.gameObject.activeSelf);
            var capture = Get<Button>(states, "_captureButton");
            capture.onClick.Invoke();                                   // state 1: closed
            door.transform.localRotation = Quaternion.Euler(0, 90, 0);
            capture.onClick.Invoke();                                   // state 2: open
            Get<TMP_InputField>(states, "_durationInput").onEndEdit.Invoke("0");
            Get<Toggle>(states, "_enabledToggle").isOn = true;
            Assert.True(cycler.enabled);
            Assert.Equal(2, cycler.States.Count);

            Get<Button>(play, "_enterButton").onClick.Invoke();
            Assert.True(PlayModeController.Active);
            Input.StandInMouse(new Vector2(Screen.width / 2f, Screen.height / 2f));
            Input.StandInPressKey(KeyCode.Mouse0); Frames();
            Assert.Equal(0, cycler.Index);
            Assert.True(Quaternion.Angle(Quaternion.identity, door.transform.localRotation) < 0.1f);
            Input.StandInPressKey(KeyCode.Mouse0); Frames();
            Assert.Equal(1, cycler.Index);
            play.Exit();
        }
    }
}
