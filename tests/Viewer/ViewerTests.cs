/*
 * Drives the model viewer end to end: each test writes a JSON launch command from the hub, waits
 * until the model scene shows a model, then reads text values from its info panel or clicks UI
 * paths through Program.Run. Helpers build the JSON by string concatenation and write small OBJ
 * files into a temporary folder. Tests in the "Model" collection share one AppFixture and, under
 * xUnit, run one after another, so each launch starts from whatever the previous test left behind.
 */
using System.IO;
using System.Linq;
using DORVILIN.Host;
using DORVILIN.Tests.App;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;
using static DORVILIN.Tests.Editor.ModelScenes;

namespace DORVILIN.Tests.Viewer
{
    // The model viewer as a launcher opens it: the launch command written to the shared command file while the hub runs, the host's model scene.
    [Collection("Model")]
    public class ViewerTests
    {
        const string Scene = "ModelScene/";
        readonly AppFixture _app;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test writes its OBJ files
        /// into its own temporary folder.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("viewer").FullName;

        public ViewerTests(AppFixture app) => _app = app;

        // From the hub, the launcher's command; waits for the viewer's first model (or its failure) to settle.
        static void Launch(string json)
        {
            // Returning to the hub first lets the command be picked up the same way whichever
            // scene the previous test ended in.
            ToHub();
            File.WriteAllText(FileListener.GetSharedFilePath(), json);
            // Both conditions are needed: the scene object must exist, and its MeshCount row must
            // have left "No model", so a load that only fails also ends the wait.
            Assert.True(RunUntil(() => Find("ModelScene") != null && Info("MeshCount") != "No model", 30000), "no model shown");
        }

        /// <summary>
        /// Values are inserted as they are, with no escaping; for example, Item("cube",
        /// "localFallbackPath", "/t/c.glb") gives {"id":"cube","localFallbackPath":"/t/c.glb"}.
        /// </summary>
        static string Item(string id, string key, string value) => "{\"id\":\"" + id + "\",\"" + key + "\":\"" + value + "\"}";
        /// <summary>
        /// Gallery(a, b) yields {"mode":"gallery","galleryItems":[a,b]}, keeping the order of the
        /// items.
        /// </summary>
        static string Gallery(params string[] items) => "{\"mode\":\"gallery\",\"galleryItems\":[" + string.Join(",", items) + "]}";
        static string Info(string row) => Find(Scene + "Info/" + row + "/Value").GetComponent<TMP_Text>().text;
        const string Buttons = Scene + "_galleryDropdownItemsRoot";
        /// <summary>
        /// n counts from 1, so GalleryButton(2) is the child at index 1.
        /// </summary>
        static GameObject GalleryButton(int n) => Find(Buttons).transform.GetChild(n - 1).gameObject;

        string Obj(string name, int faces)
        {
            string path = Path.Combine(_dir, name + ".obj");
            // Writes three vertices and repeats the same face faces times, so Obj("tri", 1) has
            // one triangle and Obj("big", N) has N.
            File.WriteAllText(path, "v 0 0 0\nv 1 0 0\nv 0 1 0\n" + string.Concat(Enumerable.Repeat("f 1 2 3\n", faces)));
            return path;
        }

        [Fact]
        public void ALaunchedGlbShowsItsMeshCountAndBoundsInTheInfoPanel()
        {
            Launch("{\"modelPath\":\"" + TwoMeshGlb("Pair") + "\"}");
            Assert.Equal("2", Info("MeshCount"));
            Assert.Contains("3", Info("Bounds"));
        }

        [Fact]
        public void AGltfGivenByAPathRelativeToTheWorkingFolderLoads()
        {
            // One triangle, its buffer a data URI (three float positions).
            var xyz = new[] { 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f, 0f }.SelectMany(System.BitConverter.GetBytes).ToArray();
            // Nine floats of 4 bytes each make the 36 bytes declared below; in glTF, componentType
            // 5126 means float.
            Directory.CreateDirectory("relative");
            File.WriteAllText(Path.Combine("relative", "tri.gltf"), "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"mesh\":0}],"
                + "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0}}]}],\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}],"
                + "\"bufferViews\":[{\"buffer\":0,\"byteLength\":36}],\"buffers\":[{\"byteLength\":36,\"uri\":\"data:application/octet-stream;base64," + System.Convert.ToBase64String(xyz) + "\"}]}");
            // The path is relative and only resolves against the working folder where the file was
            // just created.
            Launch("{\"modelPath\":\"relative/tri.gltf\"}");
            Assert.Equal("1", Info("MeshCount"));
        }

        [Fact]
        public void AGalleryShowsAButtonPerModelAndTheSecondLoadsOnItsClick()
        {
            Launch(Gallery(Item("cube", "localFallbackPath", TwoMeshGlb("Cube")), Item("tri", "localFallbackPath", Obj("tri", 1))));
            // The first gallery item loads on launch, and it has two meshes.
            Assert.Equal("2", Info("MeshCount"));
            // The button labels must follow the order of the gallery items.
            Assert.Equal(new[] { "Cube", "tri" }, Find(Buttons).GetComponentsInChildren<ModelGalleryButtonUI>().Select(b => b.transform.Find("_label").GetComponent<TMP_Text>().text));
            Program.Run("click " + Buttons + "/_galleryButtonPrefab(Clone)#2/_button");
            // The second item is the one-face OBJ, so both counts drop to 1 once it is shown.
            Assert.True(RunUntil(() => Info("MeshCount") == "1" && Info("TriangleCount") == "1"));
        }

        [Fact]
        public void AModelUrlThatFailsMarksItsGalleryButtonFailedAndKeepsTheShownModel()
        {
            // The address sits under the test backend's base URL, but this test never serves a
            // file at it.
            string missing = _app.Backend.BaseUrl.TrimEnd('/') + "/no-such-model.glb";
            Launch(Gallery(Item("cube", "localFallbackPath", TwoMeshGlb("Shown")), Item("gone", "remoteUrl", missing)));
            Program.Run("click " + Buttons + "/_galleryButtonPrefab(Clone)#2/_button");
            Assert.True(RunUntil(() => GalleryButton(2).transform.Find("_failedState").gameObject.activeSelf));
            Assert.False(GalleryButton(1).transform.Find("_failedState").gameObject.activeSelf);
            // The failed fetch leaves the two-mesh model on screen.
            Assert.Equal("2", Info("MeshCount"));
        }

        [Fact]
        public void WireframeIsRefusedWithItsReasonOverTheTriangleLimit()
        {
            // One triangle over the limit is the smallest model that should lock wireframe.
            Launch("{\"modelPath\":\"" + Obj("big", (int)WireframeLimits.MaxTriangles + 1) + "\"}");
            // The fifth render-mode option is the one the next test uses to switch to Wireframe.
            Program.Run("click " + Scene + "Menu/_renderModeOptions/_root/_buttonPrefab(Clone)#5/_button");
            Assert.Equal(ModelViewerRenderMode.Default, Object.FindFirstObjectByType<ModelRenderModeController>().CurrentMode);
            // Hovering the locked option shows why.
            Find(Scene + "Menu/_renderModeOptions/_root").transform.GetChild(4).Find("_button").GetComponent<DisabledReasonHint>().OnPointerEnter(new PointerEventData(EventSystem.current));
            // "N0" adds the current culture's group separators, so the hint must show the count
            // formatted the same way.
            Assert.Contains((WireframeLimits.MaxTriangles + 1).ToString("N0"), Find(Scene + "HelpTip").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void AModelLoadedInWireframeModeCountsItsOwnVertices()
        {
            Launch(Gallery(Item("first", "localFallbackPath", TwoMeshGlb("First")), Item("second", "localFallbackPath", TwoMeshGlb("Second"))));
            // The vertex count is recorded in default mode, before wireframe is entered.
            string vertices = Info("VertexCount");
            Program.Run("click " + Scene + "Menu/_renderModeOptions/_root/_buttonPrefab(Clone)#5/_button");
            Assert.Equal(ModelViewerRenderMode.Wireframe, Object.FindFirstObjectByType<ModelRenderModeController>().CurrentMode);
            Program.Run("click " + Buttons + "/_galleryButtonPrefab(Clone)#2/_button");
            Assert.True(RunUntil(() => Info("DisplayName") == "Second"));
            // Both items come from TwoMeshGlb, so the second model, loaded while in wireframe,
            // must report the count the first one had.
            Assert.Equal(vertices, Info("VertexCount"));
        }

        [Fact]
        public void ThePadTurnsTheViewersLight()
        {
            Launch("{\"modelPath\":\"" + TwoMeshGlb("Lit") + "\"}");
            var light = Find(Scene + "Environment/_directionalLight").transform;
            var before = light.rotation;
            var pad = Find(Scene + "Menu/_lightDirectionPad").GetComponent<LightDirectionPad>();
            // A single press far from the pad's centre should be enough to turn the light.
            pad.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(1000, 1000) });
            Assert.NotEqual(before, light.rotation);
            // The readout must also change away from this pair of angles, not just the transform.
            Assert.NotEqual("Y: 35\nX: -30", Find(Scene + "Menu/_lightDirectionPad/_valueText").GetComponent<TMP_Text>().text);
        }
    }
}
