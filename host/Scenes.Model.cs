using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace DORVILIN.Host
{
    // The model viewer scene and the model editor scene (the viewer's objects plus the editor's).
    public static partial class Scenes
    {
        static partial void RegisterModelScenes()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterScene("ModelView", () => ModelView()); // GameGeneralConfig.modelSceneName
            UnityEngine.SceneManagement.SceneManager.RegisterScene("ModelEditor", ModelEditor); // modelEditorSceneName
        }

        // ModelScene and its controllers; each controller is set on both ModelSceneController and its menu; the camera is set on ModelCameraController.
        static ModelSceneController ModelView()
        {
            var root = new GameObject("ModelScene", typeof(RectTransform));
            var scene = root.AddComponent<ModelSceneController>();
            var parts = new (string, Type)[] { ("Menu", typeof(ModelSceneMenuController)), ("Camera", typeof(ModelCameraController)), ("Turntable", typeof(ModelTurntableController)),
                ("Environment", typeof(ModelEnvironmentController)), ("RenderModes", typeof(ModelRenderModeController)), ("Animation", typeof(ModelAnimationController)), ("Info", typeof(ModelInfoController)) }
                .Select(p => Ui(root.transform, p.Item1, p.Item2)).ToArray();
            foreach (var owner in new object[] { scene, parts[0] })
                foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (parts.FirstOrDefault(c => c.GetType() == f.FieldType) is UnityEngine.Component c) f.SetValue(owner, c);
            // The scene's one camera, tagged MainCamera: the one ModelCameraController moves.
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.tag = "MainCamera";
            Set(parts[1], "_camera", cam);
            var info = parts[^1];
            var rowType = info.GetType().GetNestedType("Row", BindingFlags.NonPublic);
            var rows = (IList)info.GetType().GetField("_rows", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(info);
            foreach (var metric in Enum.GetValues(rowType.GetField("Metric").FieldType))
            {
                var row = Activator.CreateInstance(rowType, true);
                var go = Ui(info, metric.ToString(), typeof(RectTransform)).gameObject;
                Set(row, "Metric", metric); Set(row, "Root", go);
                Set(row, "Label", Ui(go.transform, "Label", typeof(TextMeshProUGUI))); Set(row, "Value", Ui(go.transform, "Value", typeof(TextMeshProUGUI)));
                rows.Add(row);
            }
            var open = (OpenEditorButton)Ui(parts[0], "OpenEditor", typeof(OpenEditorButton));
            Clicks(open, open.OpenEditor);
            return scene;
        }

        // The hub's way into the model editor: a button whose onClick calls ModelSceneEntryButton.Enter, as the scene file wires it.
        static void ModelEntry(Transform hub) { var entry = (ModelSceneEntryButton)Ui(hub, "ModelEditorEntry", typeof(ModelSceneEntryButton)); Clicks(entry, entry.Enter); }

        static void Clicks(UnityEngine.Component owner, UnityEngine.Events.UnityAction action) => owner.gameObject.AddComponent<Button>().onClick.AddListener(action);

        // The editor: the viewer's scene, RuntimeModelIo with its gizmos, scene objects, autosave, play mode, the toolbar's Add model and Export,
        // the inspector column with its sections, the add-component popover, the right-click menus and the hierarchy; each editor part's
        // references to these objects are set as the scene file sets them, and each panel's and section's controls sit in rows, which the code shows and hides.
        static void ModelEditor()
        {
            var scene = ModelView();
            var cam = Camera.main; // the viewer's camera: the editor picks, drags and exports through the view it moves
            var editor = new GameObject("Editor");
            var parts = new[] { typeof(RuntimeModelIo), typeof(GizmoController), typeof(SceneObjectController), typeof(AutosaveService), typeof(SceneSettings),
                typeof(ModelInspector), typeof(TransformInspector), typeof(PlayModeController), typeof(ViewerInteractController) }.Select(t => Service(editor, t)).ToList();
            var volume = Service<Volume>(editor);
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            var io = (RuntimeModelIo)parts[0];
            var toolbar = Ui(scene, "Toolbar", typeof(RectTransform));
            Clicks(Ui(toolbar, "AddModel", typeof(RectTransform)), io.OnAddModelClicked);
            Clicks(Ui(toolbar, "Export", typeof(RectTransform)), io.OnExportSceneClicked);
            foreach (var (field, type) in new[] { ("_move", typeof(MoveTool)), ("_rotate", typeof(RotateTool)), ("_scale", typeof(ScaleTool)) })
                Set(parts[1], field, Gizmo(parts[1].gameObject, field, type));
            var panel = Ui(scene, "Inspector", typeof(InspectorPanel));
            parts.AddRange(new[] { Ui(scene, "MaterialPanel", typeof(MaterialPanel)), Ui(scene, "TransformPanel", typeof(TransformPanel)), panel });
            parts.AddRange(new[] { typeof(MaterialsSection), typeof(CollidersSection), typeof(LightSection), typeof(PostProcessSection), typeof(UseLabelSection),
                typeof(AddComponentSection), typeof(StateCyclerSection) }.Select(t => Ui(panel, t.Name.Replace("Section", ""), t)));
            foreach (var owner in parts.Skip(9)) Rows(owner);
            var popover = Ui(scene, "AddComponentPopover", typeof(AddComponentPopover));
            var list = (RectTransform)Ui(Ui(popover, "_root", typeof(RectTransform)), "_panel", typeof(RectTransform));
            Set(popover, "_root", list.parent.gameObject); Set(popover, "_panel", list);
            foreach (var kind in AuthoringComponents.All) Ui(list, "Add_" + kind.Id, typeof(Button));
            parts.AddRange(new[] { ContextMenu(scene), Hierarchy(scene) });
            var shared = parts.Cast<object>().Concat(new object[] { scene, cam, volume.sharedProfile, scene.GetComponentInChildren<ModelAnimationController>() }).ToArray();
            foreach (var owner in parts)
                foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (f.IsDefined(typeof(SerializeField)) && shared.FirstOrDefault(o => o.GetType() == f.FieldType) is object o) f.SetValue(owner, o);
        }

        // A gizmo tool and its rig: an axis handle per arrow (move, scale) with a plane knob per axis pair and a centre cube, each a collider
        // with its GizmoHandle; the rotate tool's rings are picked by their radius, so its handles only light up.
        static UnityEngine.Component Gizmo(GameObject parent, string name, Type type)
        {
            var tool = Service(parent, type, name);
            var visual = new GameObject("_visual");
            visual.transform.SetParent(tool.transform, false);
            Set(tool, "_visual", visual);
            foreach (var axis in type == typeof(RotateTool) ? new[] { GizmoAxis.X, GizmoAxis.Y, GizmoAxis.Z } : Enum.GetValues<GizmoAxis>())
            {
                var handle = Service(visual, typeof(GizmoHandle), "Handle" + axis);
                ((GizmoHandle)handle).Axis = axis;
                if (type == typeof(RotateTool)) continue;
                var along = axis switch
                {
                    GizmoAxis.X => Vector3.right, GizmoAxis.Y => Vector3.up, GizmoAxis.Z => Vector3.forward,
                    GizmoAxis.XY => new Vector3(1, 1, 0), GizmoAxis.YZ => new Vector3(0, 1, 1), GizmoAxis.XZ => new Vector3(1, 0, 1), _ => Vector3.zero
                };
                var box = handle.gameObject.AddComponent<BoxCollider>();
                bool arrow = axis <= GizmoAxis.Z;
                box.center = arrow ? along * 0.6f : along * 0.3f;
                box.size = arrow ? Vector3.one * 0.1f + along * 0.9f : axis == GizmoAxis.Center ? Vector3.one * 0.2f : Vector3.one * 0.02f + along * 0.18f;
            }
            return tool;
        }

        // The right-click menus under the root the menu shows and hides: its backdrop, the object menu's panel with its buttons
        // (duplicate … isolate, the hide button's label) and the empty-space menu's panel with its buttons (add box … select all).
        static UnityEngine.Component ContextMenu(UnityEngine.Component scene)
        {
            var menu = Ui(scene, "ContextMenu", typeof(ContextMenuController));
            var root = (Transform)Ui(menu, "_root", typeof(RectTransform));
            Set(menu, "_root", root.gameObject);
            Transform panel = root;
            foreach (var f in typeof(ContextMenuController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
                if (f.FieldType == typeof(RectTransform)) f.SetValue(menu, panel = (Transform)Ui(root, f.Name, f.FieldType));
                else if (f.FieldType == typeof(Button)) f.SetValue(menu, Ui(f.Name == "_backdrop" ? root : panel, f.Name, f.FieldType));
            Set(menu, "_hideLabel", Ui(root.Find("_panel/_hideButton"), "Label", typeof(TextMeshProUGUI)));
            return menu;
        }

        // The hierarchy tree, whose rows the context menu's Rename edits, with its row template: icon, name input (shown while renaming), label, eye.
        static UnityEngine.Component Hierarchy(UnityEngine.Component scene)
        {
            var hierarchy = Ui(scene, "Hierarchy", typeof(SceneHierarchyPanel));
            var row = Ui(hierarchy, "_rowTemplate", typeof(Button)).gameObject;
            foreach (var (name, type) in new[] { ("Icon", typeof(Image)), ("NameInput", typeof(TMP_InputField)), ("Label", typeof(TextMeshProUGUI)), ("Eye", typeof(Button)) })
                Ui(row.transform, name, type).gameObject.SetActive(name != "NameInput");
            Set(hierarchy, "_rowTemplate", row);
            return hierarchy;
        }

        // Each control of a panel or section (a selectable or colour picker) under a row of its own, as the editor's prefabs lay them out;
        // a panel shown and hidden through its _panelRoot holds its rows under that root.
        static void Rows(UnityEngine.Component owner)
        {
            var under = owner.transform;
            if (owner.GetType().GetField("_panelRoot", BindingFlags.Instance | BindingFlags.NonPublic) is FieldInfo panelRoot)
                panelRoot.SetValue(owner, (under = (Transform)Ui(owner, "_panelRoot", typeof(RectTransform))).gameObject);
            foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.IsDefined(typeof(SerializeField)) && (typeof(Selectable).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(ColorPickerHSV)) && f.GetValue(owner) == null)
                    f.SetValue(owner, Ui(Ui(under, f.Name.TrimStart('_') + "Row", typeof(RectTransform)), f.Name, f.FieldType));
        }

        static UnityEngine.Component Ui(UnityEngine.Component parent, string name, Type type) => Ui(parent.transform, name, type);

        static UnityEngine.Component Ui(Transform parent, string name, Type type)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
        }
    }
}
