using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TriLibCore.SFB;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DORVILIN.Tests.Editor
{
    // The model editor as its scene lays it out: ModelSceneController, RuntimeModelIo with its gizmos,
    // SceneObjectController and AutosaveService; models are GLBs written by the project's own exporter.
    public class ModelEditorTests
    {
        RuntimeModelIo io; ModelSceneController scene; GizmoController gizmos; AutosaveService autosave; bool restoreOnOpen;

        static void Wire(object o, string field, object v) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, v);
        static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        static T Add<T>(string name) where T : UnityEngine.Component => new GameObject(name).AddComponent<T>();
        static void Frames(int n = 2) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }
        static void RunUntil(Func<bool> done, int max = 400) { for (int i = 0; i < max && !done(); i++) EngineLoop.Frame(); Assert.True(done()); }

        public ModelEditorTests()
        {
            EditorServices.Clear();
            ServiceLocator.ClearLocal();
            SceneManager.RegisterScene("EditorTest", () =>
            {
                var cam = Add<Camera>("Main Camera");
                cam.tag = "MainCamera"; cam.transform.position = new Vector3(0f, 5f, -10f);
                ServiceLocator.RegisterLocal(Add<GameGeneralConfig>("Config"));
                ServiceLocator.RegisterLocal(Add<LoadingCanvas>("Loading"));
                ServiceLocator.RegisterLocal(new ModelEnterController());
                ServiceLocator.RegisterLocal(new ModelSourceResolver());
                scene = Add<ModelSceneController>("ModelScene");
                gizmos = Add<GizmoController>("Gizmos");
                io = Add<RuntimeModelIo>("Editor");
                Wire(io, "_sceneController", scene); Wire(io, "_gizmos", gizmos); Wire(gizmos, "_editor", io);
                Add<SceneObjectController>("SceneObjects");
                autosave = Add<AutosaveService>("Autosave"); Wire(autosave, "_editor", io); Wire(autosave, "_restoreOnOpen", restoreOnOpen);
            });
            SceneManager.LoadScene("EditorTest");
            Frames();
            // The move gizmo's rig as its prefab holds it: an X arrow handle with a collider.
            var move = Get<MoveTool>(gizmos, "_move");
            var arrow = new GameObject("ArrowX");
            arrow.transform.SetParent(Get<GameObject>(move, "_visual").transform, false);
            arrow.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 0.2f);
            arrow.AddComponent<GizmoHandle>().Axis = GizmoAxis.X;
        }

        static byte[] MakeGlb(string name, PrimitiveType shape)
        {
            var go = GameObject.CreatePrimitive(shape);
            go.name = name;
            GlbExportResult r = GlbExporter.ExportAsync(go).GetAwaiter().GetResult();
            UnityEngine.Object.Destroy(go);
            Assert.NotNull(r.Bytes);
            return r.Bytes;
        }

        void Import(params (string name, byte[] bytes)[] files) => ImportExpecting(files.Length, files);

        void ImportExpecting(int added, params (string name, byte[] bytes)[] files)
        {
            int before = io.Document.Models.Count;
            var items = new List<ItemWithStream>();
            foreach (var f in files) items.Add(new ItemWithStream { Name = f.name, Stream = new MemoryStream(f.bytes) });
            Assert.True(io.ImportDropped(items));
            RunUntil(() => io.Document.Models.Count == before + added);
            Frames();
        }

        [Fact]
        public void TwoImportedModelsOneMovedByTheGizmoUndoAndRedoRestoreThePositions()
        {
            Import(("Box.glb", MakeGlb("Box", PrimitiveType.Cube)), ("Ball.glb", MakeGlb("Ball", PrimitiveType.Sphere)));
            Assert.Equal(2, scene.RuntimeModels.Count);
            GameObject box = io.Document.Models[0].Root;
            io.Selection.Select(box);
            Frames();
            TransformGizmo g = gizmos.ActiveGizmo;
            Vector3 start = box.transform.position;
            var cam = new Vector3(start.x, start.y + 10f, start.z);
            Assert.True(g.TryBeginDrag(new Ray(cam, (start + Vector3.right * 0.5f - cam).normalized)));
            g.UpdateDrag(new Ray(cam, (start + Vector3.right * 2.5f - cam).normalized));
            io.Undo.Record(g.BuildUndoCommand());
            g.EndDrag();
            Vector3 moved = box.transform.position;
            Assert.Equal(start.x + 2f, moved.x, 3);
            Assert.Equal(start.z, moved.z, 3);
            io.Undo.Undo();
            Assert.Equal(start, box.transform.position);
            io.Undo.Redo();
            Assert.Equal(moved, box.transform.position);
        }

        [Fact]
        public void GroupThenUngroupAndTheirUndo()
        {
            Import(("A.glb", MakeGlb("A", PrimitiveType.Cube)), ("B.glb", MakeGlb("B", PrimitiveType.Cube)));
            GameObject a = io.Document.Models[0].Root, b = io.Document.Models[1].Root;
            Transform top = a.transform.parent;
            io.Selection.SetMany(new[] { a, b });
            Vector3 aPos = a.transform.position;
            io.GroupSelection();
            GroupObject group = Assert.Single(io.Document.Groups);
            Assert.Same(group.Root.transform, a.transform.parent);
            Assert.Same(group, io.Document.ParentGroupOf(io.Document.FindObject(b)));
            Assert.Equal(aPos, a.transform.position);
            io.Undo.Undo();
            Assert.Empty(io.Document.Groups);
            Assert.Same(top, a.transform.parent);
            io.Undo.Redo();
            Assert.Same(group.Root.transform, b.transform.parent);
            io.Selection.Select(group.Root);
            io.UngroupSelection();
            Assert.Empty(io.Document.Groups);
            Assert.Same(top, b.transform.parent);
            io.Undo.Undo();
            Assert.Same(group, Assert.Single(io.Document.Groups));
            Assert.Same(group.Root.transform, a.transform.parent);
        }

        [Fact]
        public void SaveClearAndReopenBringTheSameSceneBack()
        {
            Import(("Crate.glb", MakeGlb("Crate", PrimitiveType.Cube)), ("Orb.glb", MakeGlb("Orb", PrimitiveType.Sphere)));
            io.Document.Models[1].Root.transform.position = new Vector3(3f, 1f, -2f);
            autosave.SaveNow();
            Assert.True(AutosaveStore.HasAutosave());
            io.ClearSceneImmediate();
            Assert.Equal(0, io.Document.ObjectCount);
            var restore = autosave.RestoreNowAsync();
            RunUntil(() => io.Document.Models.Count == 2);
            Frames(5);
            var names = new List<string> { io.Document.Models[0].DisplayName, io.Document.Models[1].DisplayName };
            Assert.Contains("Crate", names); Assert.Contains("Orb", names);
            ModelEntry orb = io.Document.Models[names.IndexOf("Orb")];
            Assert.Equal(new Vector3(3f, 1f, -2f), orb.Root.transform.position);
        }

        [Fact]
        public void AnExportedSceneContainerImportsIntoAnEmptySceneWithTheSameObjects()
        {
            Import(("Left.glb", MakeGlb("Left", PrimitiveType.Cube)), ("Right.glb", MakeGlb("Right", PrimitiveType.Sphere)));
            io.Selection.SetMany(new[] { io.Document.Models[0].Root, io.Document.Models[1].Root });
            io.GroupSelection();
            io.Document.Models[1].Root.transform.position = new Vector3(-4f, 0f, 1f);
            io.ExportOptimization.exportMode = GlbExportMode.Project;
            GlbExportResult r = SceneGlbExporter.ExportAsync(io.Document, io.ExportOptimization).GetAwaiter().GetResult();
            Assert.True(SceneContainer.IsProject(r.Bytes));
            io.ClearSceneImmediate();
            Assert.Equal(0, io.Document.ObjectCount);
            ImportExpecting(2, ("Scene.glb", r.Bytes));
            RunUntil(() => io.Document.Groups.Count == 1);
            var names = new List<string>();
            foreach (ModelEntry m in io.Document.Models) names.Add(m.DisplayName);
            Assert.Equal(new[] { "Left", "Right" }, names.ToArray());
            Assert.Equal(new Vector3(-4f, 0f, 1f), io.Document.Models[1].Root.transform.position);
            Assert.Same(io.Document.Groups[0], io.Document.ParentGroupOf(io.Document.Models[0]));
        }
   
        [Fact]
        public void TheTimedAutosaveRestoresAfterTheEditorOpensAgain()
        {
            Import(("Tick.glb", MakeGlb("Tick", PrimitiveType.Cylinder)));
            io.Document.Models[0].Root.transform.position = new Vector3(0f, 2f, 0f);
            Wire(autosave, "_interval", 5f);
            string path = AutosaveStore.JsonPath;
            DateTime stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
            RunUntil(() => File.Exists(path) && File.GetLastWriteTimeUtc(path) > stamp, 2000);
            restoreOnOpen = true;
            SceneManager.LoadScene("EditorTest");
            Frames();
            RunUntil(() => io.Document.Models.Count == 1);
            Assert.Equal("Tick", io.Document.Models[0].DisplayName);
            Assert.Equal(new Vector3(0f, 2f, 0f), io.Document.Models[0].Root.transform.position);
        }
    }
}
