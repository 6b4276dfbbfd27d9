using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DORVILIN.Tests.Viewer
{
    // The model viewer as the program joins it: the services the bootstrap registers, ModelEnterController.Open, the model scene.
    public class ViewerTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        readonly string _dir = Directory.CreateTempSubdirectory("viewer").FullName;

        public ViewerTests()
        {
            SceneManager.RegisterScene("ViewerBoot", () =>
            {
                var services = new GameObject("Services");
                foreach (var type in new[] { typeof(GameGeneralConfig), typeof(LoadingCanvas), typeof(PanelService) })
                {
                    var go = new GameObject(type.Name);
                    go.transform.SetParent(services.transform, false);
                    go.AddComponent(type);
                }
                Set(services.AddComponent<ServiceContainer>(), "_isGlobal", true);
            });
            SceneManager.RegisterScene("ModelView", BuildModelScene);
            SceneManager.LoadScene("ViewerBoot");
            EngineLoop.Frame();
            ServiceLocator.RegisterGlobal(new UserSettings());
            ServiceLocator.RegisterGlobal(new ModelSourceResolver());
            ServiceLocator.RegisterGlobal(new ModelEnterController());
            ServiceLocator.Resolve<ModelSourceResolver>().Init();
            ServiceLocator.Resolve<ModelEnterController>().Init();
        }

        // The model scene: its controller; the scene fill makes the rest. The info panel shows mesh count and bounds rows.
        static void BuildModelScene()
        {
            var root = new GameObject("ModelScene", typeof(RectTransform));
            var scene = root.AddComponent<ModelSceneController>();
            var menu = Child<ModelSceneMenuController>(root, "Menu");
            var shared = new UnityEngine.Component[] { menu, Child<ModelCameraController>(root, "Camera"), Child<ModelTurntableController>(root, "Turntable"),
                Child<ModelEnvironmentController>(root, "Environment"), Child<ModelRenderModeController>(root, "RenderModes"), Child<ModelAnimationController>(root, "Animation") };
            foreach (var owner in new UnityEngine.Component[] { scene, menu })
                foreach (var f in owner.GetType().GetFields(Any))
                    if (shared.FirstOrDefault(c => c.GetType() == f.FieldType) is UnityEngine.Component c) f.SetValue(owner, c);
            var info = new GameObject("Info", typeof(RectTransform)).AddComponent<ModelInfoController>();
            info.transform.SetParent(root.transform, false);
            Set(scene, "_infoController", info);
            var rowType = typeof(ModelInfoController).GetNestedType("Row", Any);
            var rows = (IList)typeof(ModelInfoController).GetField("_rows", Any).GetValue(info);
            foreach (var metric in new[] { "MeshCount", "Bounds" })
            {
                var row = Activator.CreateInstance(rowType, true);
                rowType.GetField("Metric").SetValue(row, Enum.Parse(rowType.GetField("Metric").FieldType, metric));
                var go = new GameObject(metric, typeof(RectTransform));
                go.transform.SetParent(info.transform, false);
                rowType.GetField("Root").SetValue(row, go);
                rowType.GetField("Value").SetValue(row, go.AddComponent<TextMeshProUGUI>());
                rows.Add(row);
            }
        }

        static T Child<T>(GameObject root, string name) where T : UnityEngine.Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }

        static void Set(object target, string field, object value) => target.GetType().GetField(field, Any).SetValue(target, value);
        static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, Any).GetValue(target);

        static void Until(Func<bool> done, string what)
        {
            for (int i = 0; i < 3000 && !done(); i++) { EngineLoop.Frame(); if (i % 20 == 19) System.Threading.Thread.Sleep(5); }
            Assert.True(done(), "timed out waiting for " + what);
        }

        static T Wait<T>(System.Threading.Tasks.Task<T> task)
        {
            Until(() => task.IsCompleted, "the task");
            return task.GetAwaiter().GetResult();
        }

        static T Wait<T>(UniTask<T> task)
        {
            Until(() => task.Status.IsCompleted(), "the load");
            return task.GetAwaiter().GetResult();
        }

        static GameObject Cube(string name, Vector3 at)
        {
            var go = new GameObject(name);
            var mesh = new Mesh { name = name, vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(1, 1, 0) }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.transform.position = at;
            return go;
        }

        string WriteGlb(string name, params GameObject[] roots)
        {
            var result = Wait(GlbExporter.ExportAsync(roots));
            foreach (var r in roots) UnityEngine.Object.DestroyImmediate(r);
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, result.Bytes);
            return path;
        }

        static ModelSceneController Scene => UnityEngine.Object.FindObjectsByType<ModelSceneController>(FindObjectsSortMode.None).FirstOrDefault();
        static string InfoValue(string row) => Scene.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.gameObject.name == row).text;

        static void Open(ModelOpenRequest request)
        {
            ServiceLocator.Resolve<ModelEnterController>().Open(request);
            Until(() => Scene != null && Get<ModelOpenRequest>(Scene, "_currentRequest") != null && !Get<bool>(Scene, "_isBusy"), "the model scene");
        }

        [Fact]
        public void GlbOpensWithItsMeshAndBoundsInTheInfoPanel()
        {
            string path = WriteGlb("two.glb", Cube("A", Vector3.zero), Cube("B", new Vector3(3, 0, 0)));
            Open(new ModelOpenRequest { ModelPath = path, ModelId = "two" });
            Until(() => InfoValue("MeshCount") != "" && InfoValue("MeshCount") != "No model", "the info panel");
            Assert.Equal("2", InfoValue("MeshCount"));
            Assert.Contains("4", InfoValue("Bounds"));
        }

        [Fact]
        public void GalleryShowsTwoButtonsAndSwitchingLoadsTheOther()
        {
            string glb = WriteGlb("cube.glb", Cube("Cube", Vector3.zero));
            string obj = Path.Combine(_dir, "tri.obj");
            File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            Open(new ModelOpenRequest
            {
                OpenGallery = true,
                GalleryItems = new() { new ModelGalleryItemSource { Id = "cube", LocalFallbackPath = glb }, new ModelGalleryItemSource { Id = "tri", LocalFallbackPath = obj } }
            });
            var buttons = Scene.GetComponentsInChildren<ModelGalleryButtonUI>(true).Where(b => b.gameObject.activeSelf).ToArray();
            Assert.Equal(2, Get<IList>(Scene, "_galleryButtons").Count);
            Until(() => Scene.GetComponentsInChildren<MeshFilter>().Any(f => f.gameObject.activeInHierarchy), "the first model");
            Get<Button>(Get<IList>(Scene, "_galleryButtons")[1], "_button").onClick.Invoke();
            Until(() => Scene.GetComponentsInChildren<MeshFilter>().Any(f => f.gameObject.activeInHierarchy && f.sharedMesh.vertexCount == 3), "the second model");
            Assert.DoesNotContain(Scene.GetComponentsInChildren<MeshFilter>(), f => f.sharedMesh.vertexCount == 4);
        }

        [Fact]
        public void ZipModelOpens()
        {
            string zip = Path.Combine(_dir, "model.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var w = new StreamWriter(archive.CreateEntry("inner/tri.obj").Open())) w.Write("v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            var loader = new ModelAssetLoader();
            var result = Wait(loader.LoadFromStreamAsync(File.OpenRead(zip), "model.zip", "zip", true, null, "Zip", null));
            Assert.Single(result.Wrapper.GetComponentsInChildren<MeshFilter>());
            Assert.True(result.HasBounds);
        }

        [Fact]
        public void WireframeOverTheTriangleLimitIsRefusedWithItsMessage()
        {
            var big = new Mesh();
            big.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
            big.triangles = new int[(WireframeLimits.MaxTriangles + 1) * 3];
            var go = new GameObject("Big");
            go.AddComponent<MeshFilter>().sharedMesh = big;
            go.AddComponent<MeshRenderer>();
            var modes = new GameObject("Modes").AddComponent<ModelRenderModeController>();
            modes.SetTargetRoot(go.transform);
            modes.SetMode(ModelViewerRenderMode.Wireframe);
            Assert.True(modes.WireframeBlocked);
            Assert.Equal(ModelViewerRenderMode.Default, modes.CurrentMode);
            Assert.Contains((WireframeLimits.MaxTriangles + 1).ToString("N0"), WireframeLimits.TooManyTrianglesText(modes.TriangleCount));
            modes.SetTargetRoot(Cube("Small", Vector3.zero).transform);
            modes.SetMode(ModelViewerRenderMode.Wireframe);
            Assert.Equal(ModelViewerRenderMode.Wireframe, modes.CurrentMode);
        }

        [Fact]
        public void LightDirectionChangeReachesTheLight()
        {
            Open(new ModelOpenRequest { ModelPath = WriteGlb("l.glb", Cube("C", Vector3.zero)) });
            var env = Scene.GetComponentInChildren<ModelEnvironmentController>(true);
            var light = Get<Light>(env, "_directionalLight");
            var before = light.transform.rotation;
            var pad = Scene.GetComponentInChildren<LightDirectionPad>(true);
            pad.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(1000, 1000) });
            Assert.NotEqual(before, light.transform.rotation);
            Assert.Equal(env.GetDirectionalLightYaw(), Get<float>(pad, "_yaw"));
        }

        [Fact]
        public void BadModelUrlEndsInTheLaunchError()
        {
            Open(new ModelOpenRequest
            {
                OpenGallery = true, DebugLaunchOutput = true,
                GalleryItems = new() { new ModelGalleryItemSource { Id = "gone", RemoteUrl = "http://127.0.0.1:9/missing.glb" } }
            });
            Until(() => ServiceLocator.Resolve<PanelService>().IsOpen, "the launch error panel");
        }

        [Fact]
        public void GlbWrittenByTheExporterReadsBackWithTheSameMeshCount()
        {
            var root = new GameObject("Root");
            Cube("A", Vector3.zero).transform.SetParent(root.transform);
            Cube("B", Vector3.one).transform.SetParent(root.transform);
            Cube("C", Vector3.up).transform.SetParent(root.transform);
            int meshes = root.GetComponentsInChildren<MeshFilter>().Length;
            var bytes = Wait(GlbExporter.ExportAsync(root)).Bytes;
            var result = Wait(new ModelAssetLoader().LoadFromStreamAsync(new MemoryStream(bytes), "root.glb", "glb", false, null, "Back", null));
            Assert.Equal(meshes, result.Wrapper.GetComponentsInChildren<MeshFilter>().Length);
        }
    }
}
