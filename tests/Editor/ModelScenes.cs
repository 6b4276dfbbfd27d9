using System.IO;
using DORVILIN.Host;
using DORVILIN.Tests.App;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;

namespace DORVILIN.Tests.Editor
{
    // The viewer, editor and inspector tests share one start of the program, in a process of their own (.ci/run).
    [CollectionDefinition("Model")]
    public sealed class ModelCollection : ICollectionFixture<AppFixture> { }

    // The model scenes as a user reaches them from the hub.
    public static class ModelScenes
    {
        public static RuntimeModelIo Io => Object.FindFirstObjectByType<RuntimeModelIo>();

        // Back to the hub through the model scene's return button, when a model scene is open.
        public static void ToHub()
        {
            // Does nothing outside a model scene, so it can be called from anywhere.
            if (Find("ModelScene") == null) return;
            Program.Run("click ModelScene/Menu/_fullReturnButton");
            // Waits for both the entry button and the idle state, so the next Enter is not clicked
            // too early.
            Assert.True(RunUntil(() => Find("Hub/ModelEditorEntry") != null && ServiceLocator.Resolve<AppStateMachine>().CurrentState is IdleState));
        }

        // The editor from the hub's entry button, empty as on a first start (no autosave to restore).
        public static RuntimeModelIo OpenEditor()
        {
            ToHub();
            // Clears the autosave before entering, or the editor would restore the last scene.
            AutosaveStore.ClearAll();
            return Enter();
        }

        public static RuntimeModelIo Enter()
        {
            Program.Run("click Hub/ModelEditorEntry");
            Assert.True(RunUntil(() => Io != null));
            Program.Frames(3);
            return Io;
        }

        // Add model: the file dialog answered with the given files; waits until the document holds that many more models.
        public static void AddModels(int added, params string[] paths)
        {
            // added may differ from the number of paths, for example when one exported file brings
            // back two models.
            int before = Io.Document.Models.Count;
            // Several files go to the dialog as one answer, separated by ';'.
            Program.Run("pick " + string.Join(";", paths));
            Program.Run("click ModelScene/Toolbar/AddModel");
            Assert.True(RunUntil(() => Io.Document.Models.Count == before + added));
            Program.Frames(2);
        }

        // A GLB of two cube meshes, written by the project's exporter.
        public static string TwoMeshGlb(string name)
        {
            var root = new GameObject(name);
            var v = new Vector3[8];
            // Bits 0, 1 and 2 of i pick x, y and z, giving a unit cube centred on the origin. For
            // example, i = 5 (binary 101) gives (0.5, -0.5, 0.5).
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            foreach (var (part, x) in new[] { ("Left", -1f), ("Right", 1f) })
            {
                var cube = new GameObject(part);
                cube.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = part, vertices = v, triangles = new[] { 0,2,1, 1,2,3, 4,5,6, 5,7,6, 0,1,4, 1,5,4, 2,6,3, 3,6,7, 0,4,2, 2,4,6, 1,3,5, 3,7,5 } };
                cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
                cube.transform.SetParent(root.transform, false);
                // Cubes at x = -1 and 1 span -1.5 to -0.5 and 0.5 to 1.5, leaving a gap of one
                // unit between them.
                cube.transform.localPosition = new Vector3(x, 0f, 0f);
            }
            var export = GlbExporter.ExportAsync(root);
            Assert.True(RunUntil(() => export.IsCompleted));
            var bytes = export.Result.Bytes;
            // The source objects are removed once their bytes are taken, so they do not stay in
            // the scene alongside the imported models.
            Object.DestroyImmediate(root);
            string path = Path.Combine(Directory.CreateTempSubdirectory("model").FullName, name + ".glb");
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
