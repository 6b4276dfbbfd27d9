using System.IO;
using System.IO.Compression;
using System.Linq;
using DORVILIN.Host;
using UnityEngine;
using Xunit;
using static DORVILIN.Tests.App.AppFixture;
using static DORVILIN.Tests.Editor.ModelScenes;

namespace DORVILIN.Tests.Editor
{
    // The model editor as a user reaches it: the hub's entry button, Add model and Export through the file dialog, the mouse on the gizmo, the keys.
    [Collection("Model")]
    public class ModelEditorTests
    {
        // A key press, then a frame with it released (a key still held is not pressed again).
        static void Key(string keys) { Program.Run("key " + keys); Program.Frames(1); }

        // The pointer to a world point, holding the named mouse buttons (typed as `mouse X Y Mouse0`); a later move without them releases them.
        static void Mouse(Vector3 world, string held = "")
        {
            // Only x and y are used; the point's depth is ignored.
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            // Invariant formatting keeps a dot as the decimal point, e.g. "512.5" rather than
            // "512,5", under any culture.
            Program.Run(System.FormattableString.Invariant($"mouse {p.x} {p.y} {held}"));
        }

        // A click at a world point: the pointer moves there, then the button goes down and up (a right button held while the pointer moves orbits the camera).
        static void Click(Vector3 at, string button)
        {
            // The pointer reaches the point before the button goes down, so the press does not
            // drag in from the previous position. The last move releases the button.
            Mouse(at);
            Mouse(at, button);
            Mouse(at);
        }

        // The centre of the model's first mesh.
        static Vector3 On(GameObject model) => model.GetComponentInChildren<Renderer>().bounds.center;

        static void RightClick(Vector3 at) => Click(at, "Mouse1");

        [Fact]
        public void TheEntryOpensTheEditorAndAModelPickedByMouseAfterAFocusIsDraggedByTheGizmoUndoAndRedoRestore()
        {
            var io = OpenEditor();
            AddModels(2, TwoMeshGlb("Crate"), TwoMeshGlb("Box"));
            Assert.Equal(2, io.Document.Models[1].Root.GetComponentsInChildren<MeshFilter>().Length);
            Transform box = io.Document.Models[1].Root.transform, gizmo = Object.FindFirstObjectByType<MoveTool>().transform;
            // The object menu's Focus frames the box: the camera moves, and the box's centre is in the middle of the screen.
            Vector3 before = Camera.main.transform.position;
            RightClick(On(box.gameObject));
            Program.Run("click ModelScene/ContextMenu/_root/_panel/_focusButton");
            Bounds bounds = box.GetComponentsInChildren<Renderer>().Select(r => r.bounds).Aggregate((a, b) => { a.Encapsulate(b); return a; });
            Assert.NotEqual(before, Camera.main.transform.position);
            // The box's combined bounds centre must land within one pixel of the screen centre.
            Assert.True(Vector2.Distance(new Vector2(Screen.width, Screen.height) / 2f, Camera.main.WorldToScreenPoint(bounds.center)) < 1f);
            // A left click where the camera now sees the box selects it.
            Key("Escape");
            Assert.False(io.Selection.HasSelection);
            Click(On(box.gameObject), "Mouse0");
            Assert.Same(box.gameObject, Assert.Single(io.Selection.Selected));
            // Frames let the gizmo settle on the selected box before it is grabbed.
            Program.Frames(2);
            Vector3 start = box.position;
            // Press on the X arrow, drag two units along X, release.
            Mouse(gizmo.position + Vector3.right * 0.6f * gizmo.localScale.x, "Mouse0");
            Mouse(gizmo.position + Vector3.right * (0.6f * gizmo.localScale.x + 2f), "Mouse0");
            Mouse(gizmo.position);
            Program.Frames(1);
            Vector3 moved = box.position;
            Assert.Equal(start.x + 2f, moved.x, 2);
            // z stays put because the drag is held to the X axis.
            Assert.Equal(start.z, moved.z, 3);
            Key("LeftControl+Z");
            Assert.Equal(start, box.position);
            Key("LeftControl+Y");
            Assert.Equal(moved, box.position);
            Key("RightArrow");
            Assert.Equal(moved.x + io.NudgeStep, box.position.x, 3);
            // This undo reverts only the nudge, back to the dragged position, not to start.
            Key("LeftControl+Z");
            Assert.Equal(moved, box.position);
            // R takes the scale tool; with Ctrl held (snapping) its centre cube dragged almost onto the pivot still leaves the box a size.
            Key("R");
            Transform scaler = Object.FindFirstObjectByType<ScaleTool>().transform;
            Vector3 side = Camera.main.transform.right * scaler.localScale.x;
            // Ctrl is held before the button goes down, so snapping is on from the press. 0.08 of
            // the tool's scale sits on its centre cube; 0.002 is almost onto the pivot.
            Mouse(scaler.position + side * 0.08f, "LeftControl");
            Mouse(scaler.position + side * 0.08f, "Mouse0 LeftControl");
            Mouse(scaler.position + side * 0.002f, "Mouse0 LeftControl");
            Assert.True(box.localScale.x > 0f);
            // A move without buttons releases the drag.
            Mouse(scaler.position);
        }

        [Fact]
        public void AnObjectsRightClickMenuDuplicatesItAndDeletesTheCopy()
        {
            var io = OpenEditor();
            AddModels(1, TwoMeshGlb("Crate"));
            GameObject crate = io.Document.Models[0].Root;
            RightClick(On(crate));
            Program.Run("click ModelScene/ContextMenu/_root/_panel/_duplicateButton");
            Assert.True(RunUntil(() => io.Document.Models.Count == 2));
            // The copy stands half a unit right of the crate and behind it: the camera, looking down over the crate, sees the top of its right cube.
            Bounds right = io.Document.Models[1].Root.GetComponentsInChildren<Renderer>()[1].bounds;
            // A point a quarter of the way in from the copy's right cube's far corner, on its top
            // face, where the camera sees it.
            RightClick(new Vector3(right.center.x + right.extents.x / 2f, right.max.y, right.center.z + right.extents.z / 2f));
            Program.Run("click ModelScene/ContextMenu/_root/_panel/_deleteButton");
            Assert.Same(crate, Assert.Single(io.Document.Models).Root);
        }

        [Fact]
        public void ALaunchCommandInEditorModeOpensTheEditorOnceTheHubFocusesItsProject()
        {
            ToHub();
            // The launcher hands a running program its launch command through the shared command file.
            File.WriteAllText(FileListener.GetSharedFilePath(), "{\"projectId\":\"m-triangle\",\"mode\":\"editor\"}");
            // 30 seconds, since the hub must first take in the command and focus the project.
            Assert.True(RunUntil(() => Io != null, 30000));
            Assert.Equal("Tiny Triangle", ServiceLocator.Resolve<ModelEnterController>().CurrentRequest.ProjectTitleEn); // the project's titles came with it
        }

        [Fact]
        public void AZipHoldingOneModelAddsItAsOneModel()
        {
            var io = OpenEditor();
            // A fresh temp directory per run keeps files from earlier runs out of the way.
            string zip = Path.Combine(Directory.CreateTempSubdirectory("zip").FullName, "model.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var w = new StreamWriter(archive.CreateEntry("inner/tri.obj").Open())) w.Write("v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            AddModels(1, zip);
            Assert.Equal(3, Assert.Single(io.Document.Models[0].Root.GetComponentsInChildren<MeshFilter>()).sharedMesh.vertexCount);
        }

        [Fact]
        public void CtrlGGroupsAndCtrlShiftGUngroupsAndBothUndo()
        {
            var io = OpenEditor();
            string glb = TwoMeshGlb("Part");
            // The same file added twice gives two separate models.
            AddModels(2, glb, glb);
            GameObject a = io.Document.Models[0].Root, b = io.Document.Models[1].Root;
            // The original parent, which undoing a group and ungrouping must restore.
            Transform top = a.transform.parent;
            Vector3 aPos = a.transform.position;
            Key("LeftControl+A");
            Key("LeftControl+G");
            GroupObject group = Assert.Single(io.Document.Groups);
            Assert.Same(group.Root.transform, a.transform.parent);
            Assert.Same(group, io.Document.ParentGroupOf(io.Document.FindObject(b)));
            // Grouping must not move the models in the world.
            Assert.Equal(aPos, a.transform.position);
            Key("LeftControl+Z");
            Assert.Empty(io.Document.Groups);
            Assert.Same(top, a.transform.parent);
            Key("LeftControl+Y");
            Assert.Same(group.Root.transform, b.transform.parent);
            // Ungroup acts on the selection, so the group root is selected first.
            io.Selection.Select(group.Root);
            Key("LeftControl+LeftShift+G");
            Assert.Empty(io.Document.Groups);
            Assert.Same(top, b.transform.parent);
            Key("LeftControl+Z");
            // Undo brings back the same group object, not a new one.
            Assert.Same(group, Assert.Single(io.Document.Groups));
            Assert.Same(group.Root.transform, a.transform.parent);
        }

        [Fact]
        public void ExportWritesThePickedFileAndItAddsBackTheSameObjects()
        {
            var io = OpenEditor();
            AddModels(2, TwoMeshGlb("Left"), TwoMeshGlb("Right"));
            Key("LeftControl+A");
            Key("LeftControl+G");
            // A model moved after grouping; the export must keep that position.
            io.Document.Models[1].Root.transform.position = new Vector3(-4f, 0f, 1f);
            string path = Path.Combine(Directory.CreateTempSubdirectory("export").FullName, "scene.glb");
            // The file dialog's answer is queued before the button opens the dialog.
            Program.Run("pick " + path);
            Program.Run("click ModelScene/Toolbar/Export");
            Assert.True(RunUntil(() => File.Exists(path)));
            Program.Frames(2);
            io.ClearSceneImmediate();
            Assert.Equal(0, io.Document.ObjectCount);
            AddModels(2, path);
            Assert.True(RunUntil(() => io.Document.Groups.Count == 1));
            Assert.Equal(new[] { "Left", "Right" }, io.Document.Models.Select(m => m.DisplayName).ToArray());
            Assert.All(io.Document.Models, m => Assert.Equal(2, m.Root.GetComponentsInChildren<MeshFilter>().Length));
            Assert.Equal(new Vector3(-4f, 0f, 1f), io.Document.Models[1].Root.transform.position);
            Assert.Same(io.Document.Groups[0], io.Document.ParentGroupOf(io.Document.Models[0]));
        }

        [Fact]
        public void SaveClearAndRestoreBringTheSameSceneBack()
        {
            var io = OpenEditor();
            AddModels(2, TwoMeshGlb("Crate"), TwoMeshGlb("Orb"));
            io.Document.Models[1].Root.transform.position = new Vector3(3f, 1f, -2f);
            var autosave = Object.FindFirstObjectByType<AutosaveService>();
            autosave.SaveNow();
            Assert.True(AutosaveStore.HasAutosave());
            io.ClearSceneImmediate();
            Assert.Equal(0, io.Document.ObjectCount);
            // The restore is not awaited: SaveNow runs while it is under way. The final clear and
            // restore, which expect two models, show that this save kept the full scene.
            autosave.RestoreNowAsync();
            autosave.SaveNow();
            Assert.True(RunUntil(() => io.Document.Models.Count == 2));
            Program.Frames(5);
            var orb = io.Document.Models.Single(m => m.DisplayName == "Orb");
            Assert.Contains(io.Document.Models, m => m.DisplayName == "Crate");
            Assert.Equal(new Vector3(3f, 1f, -2f), orb.Root.transform.position);
            io.ClearSceneImmediate();
            autosave.RestoreNowAsync();
            Assert.True(RunUntil(() => io.Document.Models.Count == 2));
        }

        [Fact]
        public void TheTimedAutosaveRestoresWhenTheEditorOpensAgain()
        {
            var io = OpenEditor();
            AddModels(1, TwoMeshGlb("Tick"));
            io.Document.Models[0].Root.transform.position = new Vector3(0f, 2f, 0f);
            string path = AutosaveStore.JsonPath;
            // With no file yet, MinValue makes any write count as new.
            var stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : System.DateTime.MinValue;
            // Up to 60 seconds, long enough for a timed autosave to run.
            Assert.True(RunUntil(() => File.Exists(path) && File.GetLastWriteTimeUtc(path) > stamp, 60000));
            ToHub();
            io = Enter();
            Assert.True(RunUntil(() => io.Document.Models.Count == 1));
            Assert.Equal("Tick", io.Document.Models[0].DisplayName);
            Assert.Equal(new Vector3(0f, 2f, 0f), io.Document.Models[0].Root.transform.position);
        }
    }
}
