using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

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

        // ModelScene and its controllers; each controller is set on both ModelSceneController and its menu.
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
            return scene;
        }

        // The editor: the viewer's scene, RuntimeModelIo with its gizmos, scene objects, autosave and the inspector column with its sections;
        // each editor part's references to these objects are set as the scene file sets them.
        static void ModelEditor()
        {
            var scene = ModelView();
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.tag = "MainCamera"; cam.transform.position = new Vector3(0f, 5f, -10f);
            var editor = new GameObject("Editor");
            var parts = new[] { typeof(RuntimeModelIo), typeof(GizmoController), typeof(SceneObjectController), typeof(AutosaveService), typeof(SceneSettings),
                typeof(ModelInspector), typeof(TransformInspector) }.Select(t => Service(editor, t)).ToList();
            var volume = Service<Volume>(editor);
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            var panel = Ui(scene, "Inspector", typeof(InspectorPanel));
            parts.AddRange(new[] { Ui(scene, "MaterialPanel", typeof(MaterialPanel)), panel });
            parts.AddRange(new[] { typeof(MaterialsSection), typeof(CollidersSection), typeof(LightSection), typeof(PostProcessSection), typeof(UseLabelSection) }
                .Select(t => Ui(panel, t.Name.Replace("Section", ""), t)));
            var shared = parts.Cast<object>().Concat(new object[] { scene, cam, volume.sharedProfile }).ToArray();
            foreach (var owner in parts)
                foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (f.IsDefined(typeof(SerializeField)) && shared.FirstOrDefault(o => o.GetType() == f.FieldType) is object o) f.SetValue(owner, o);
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
