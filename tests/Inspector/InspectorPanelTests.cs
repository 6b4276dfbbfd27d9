using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DORVILIN.Tests.Inspector
{
    // The editor's inspector column as a scene lays it out: RuntimeModelIo, ModelInspector + MaterialPanel,
    // TransformInspector, a post volume, and an InspectorPanel whose children are the sections.
    public class InspectorPanelTests
    {
        RuntimeModelIo io; InspectorPanel panel; MaterialPanel materials; TransformInspector transformInspector; Volume volume;
        MaterialsSection matSection; CollidersSection colSection; LightSection lightSection; PostProcessSection postSection; UseLabelSection labelSection;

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
        // Lays each control of a panel in its own row, as the editor's prefabs do (rows are what sections hide).
        static void Rows(UnityEngine.Component owner)
        {
            foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(SerializeField)) || f.GetValue(owner) is UnityEngine.Object o && o != null) continue;
                if (!typeof(Selectable).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(ColorPickerHSV)) continue;
                var row = new GameObject("Row" + f.Name, typeof(RectTransform));
                row.transform.SetParent(owner.transform, false);
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(row.transform, false);
                f.SetValue(owner, go.AddComponent(f.FieldType));
            }
        }
        static void Frames(int n = 2) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }

        public InspectorPanelTests()
        {
            EditorServices.Clear();
            SceneManager.RegisterScene("InspectorTest", () =>
            {
                Add<Camera>("Main Camera").tag = "MainCamera";
                io = Add<RuntimeModelIo>("Editor");
                var settings = Add<SceneSettings>("SceneSettings");
                volume = Add<Volume>("PostVolume");
                volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
                var insp = Add<ModelInspector>("ModelInspector"); Wire(insp, "_editor", io);
                transformInspector = Add<TransformInspector>("TransformInspector"); Wire(transformInspector, "_editor", io);
                materials = Add<MaterialPanel>("MaterialPanel", null, true); Wire(materials, "_inspector", insp);
                panel = Add<InspectorPanel>("Inspector", null, true); Wire(panel, "_editor", io);
                matSection = Add<MaterialsSection>("Materials", panel.transform, ui: true); Wire(matSection, "_materialPanel", materials);
                colSection = Add<CollidersSection>("Colliders", panel.transform, ui: true); Wire(colSection, "_editor", io);
                lightSection = Add<LightSection>("Light", panel.transform, ui: true); Wire(lightSection, "_editor", io);
                postSection = Add<PostProcessSection>("PostProcess", panel.transform, ui: true);
                Wire(postSection, "_editor", io); Wire(postSection, "_settings", settings); Wire(postSection, "_profile", volume.sharedProfile);
                labelSection = Add<UseLabelSection>("UseLabel", panel.transform, ui: true); Wire(labelSection, "_editor", io);
                foreach (UnityEngine.Component c in new UnityEngine.Component[] { materials, colSection, lightSection, postSection, labelSection }) Rows(c);
            });
            SceneManager.LoadScene("InspectorTest");
            Frames();
        }

        GameObject Model(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            io.Document.Add(name, go, false, default);
            return go;
        }

        void Select(GameObject go) { io.Selection.Select(go); Frames(); }

        [Fact]
        public void SelectingAModelBindsTheMaterialsSectionAndAColourReachesTheMaterialAndUndoes()
        {
            Assert.False(matSection.gameObject.activeSelf);     // the scene context shows the scene sections
            Assert.True(postSection.gameObject.activeSelf);
            var cube = Model("Cube");
            Select(cube);
            Assert.True(matSection.gameObject.activeSelf);
            Assert.False(postSection.gameObject.activeSelf);
            var picker = Get<ColorPickerHSV>(materials, "_baseColorPicker");
            picker.SetColor(Color.red);
            var r = cube.GetComponent<Renderer>();
            Color c = r.sharedMaterial.GetColor("_BaseColor");
            Assert.True(c.r > 0.99f && c.g < 0.01f && c.b < 0.01f);
            io.Undo.Undo();
            Assert.Equal(Color.white, r.sharedMaterial.GetColor("_BaseColor"));
            io.Selection.Clear(); Frames();
            Assert.False(matSection.gameObject.activeSelf);
        }

        [Fact]
        public void AddingABoxColliderThenASphereChangesTheCollidersAndUndoes()
        {
            var cube = Model("Crate");
            AuthoringComponents.Add(io, cube, AuthoringComponents.ById("collider"));
            Select(cube);
            Assert.True(colSection.gameObject.activeSelf);
            Get<Button>(colSection, "_addButton").onClick.Invoke();
            var set = cube.GetComponent<EditorColliderSet>();
            Assert.IsType<BoxCollider>(Assert.Single(set.Items()).Col);
            Get<TMPro.TMP_Dropdown>(colSection, "_typeDropdown").value = (int)ColliderKind.Sphere;
            Get<Button>(colSection, "_addButton").onClick.Invoke();
            Assert.Equal(ColliderKind.Sphere, set.Items()[1].Kind);
            Assert.IsType<SphereCollider>(set.Items()[1].Col);
            io.Undo.Undo();
            Assert.IsType<BoxCollider>(Assert.Single(set.Items()).Col);
            io.Undo.Undo();
            Assert.Empty(set.Items());
            io.Undo.Redo();
            Assert.Single(set.Items());
        }

        [Fact]
        public void ALightsIntensityAndDirectionReachTheLight()
        {
            var lgo = new GameObject("Light 1");
            var light = lgo.AddComponent<Light>();
            io.Document.AddLight(lgo);
            Select(lgo);
            Assert.True(lightSection.gameObject.activeSelf);
            Assert.False(matSection.gameObject.activeSelf);
            Get<Slider>(lightSection, "_intensity").value = 0.4f;
            Assert.Equal(0.4f, light.intensity);
            Get<TMPro.TMP_Dropdown>(lightSection, "_typeDropdown").value = 0;
            Assert.Equal(LightType.Directional, light.type);
            Assert.NotNull(lgo.GetComponent<LightDirectionGizmo>());
            transformInspector.SetRotX(90f);
            Assert.True(Vector3.Distance(Vector3.down, light.transform.forward) < 1e-3f);
            io.Undo.Undo(); io.Undo.Undo();
            Assert.Equal(LightType.Point, light.type);
            io.Undo.Undo();
            Assert.Equal(1f, light.intensity);
        }

        [Fact]
        public void APostEffectToggleReachesTheVolumeAndUndoes()
        {
            Assert.True(postSection.gameObject.activeSelf);
            Get<Toggle>(postSection, "_masterToggle").isOn = true;
            Get<Toggle>(postSection, "_bloomToggle").isOn = true;
            Assert.True(volume.sharedProfile.TryGet<Bloom>(out var bloom));
            Assert.True(bloom.active);
            io.Undo.Undo();
            Assert.False(bloom.active);
        }

        [Fact]
        public void AUseLabelShowsItsSectionAndHidesWhenRemoved()
        {
            var cube = Model("Sign");
            Select(cube);
            Assert.False(labelSection.gameObject.activeSelf);
            AuthoringComponents.Add(io, cube, AuthoringComponents.ById("uselabel"));
            panel.RequestRefresh(); Frames();
            Assert.True(labelSection.gameObject.activeSelf);
            var label = cube.GetComponent<UseLabel>();
            var input = Get<TMPro.TMP_InputField>(labelSection, "_textInput");
            input.text = "Open me"; input.onEndEdit.Invoke("Open me");
            Assert.Equal("Open me", label.Text);
            Get<Button>(labelSection, "_removeButton").onClick.Invoke();
            Frames();
            Assert.Null(cube.GetComponent<UseLabel>());
            Assert.False(labelSection.gameObject.activeSelf);
        }
    }
}
