using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DORVILIN.Host
{
    // The program's scenes, as the player's build settings list them: the first scene, then those the code loads by name.
    // Each entry makes the scene's root objects with the project's components and the few serialized values the code needs;
    // the stand-in's scene loading fills every other null serialized reference, as a scene file would.
    public static partial class Scenes
    {
        public static void Register(string apiUrl)
        {
            SceneManager.RegisterScene("Bootstrap", () => Bootstrap(apiUrl));
            SceneManager.RegisterScene("folding_hub", Hub);
            RegisterModelScenes();
            RegisterRoomScenes();
            RegisterLocalHubScenes();
        }

        // The model viewer and editor scenes (Scenes.Model.cs), the room scenes (Scenes.Room.cs) and the LAN connection screen (Scenes.LocalHub.cs).
        static partial void RegisterModelScenes();
        static partial void RegisterRoomScenes();
        static partial void RegisterLocalHubScenes();

        static void Bootstrap(string apiUrl)
        {
            var services = new GameObject("Services");
            Service<GameGeneralConfig>(services).apiUrl = apiUrl;
            var settings = Service<SettingsCanvas>(services);
            Set(settings, "_languagePicker", Picker<PelreVik.LocalizedStringButtonedChoicePicker.Choice>(settings, "_languagePicker", typeof(PelreVik.LocalizedStringButtonedChoicePicker), "ru", "en"));
            Set(settings, "_leftRightRotationPicker", Picker<PelreVik.LocalizedStringButtonedChoicePicker.Choice>(settings, "_leftRightRotationPicker", typeof(PelreVik.LocalizedStringButtonedChoicePicker), "Left", "Right"));
            Set(settings, "_qualityPresetPicker", Picker<PelreVik.LocalizedRowButtonsChoicePicker.Choice>(settings, "_qualityPresetPicker", typeof(PelreVik.LocalizedRowButtonsChoicePicker), "Low", "Normal", "High"));
            Service<PanelService>(services);
            var presets = Service<QualitySettings>(services);
            foreach (var type in new[]
            {
                typeof(CustomCursorHandler), typeof(UnityMainThreadDispatcher), typeof(FileListener), typeof(RoomsService),
                typeof(SoundManager), typeof(LoadingCanvas),
                typeof(ClientUpdateHandler), typeof(AndroidPermissionsHandler),
            })
                Service(services, type);
            Set(presets, "_qualityPresets", new[] { QualityPresetEnum.low, QualityPresetEnum.normal, QualityPresetEnum.high }.Select(Preset).ToList());
            Set(services.AddComponent<ServiceContainer>(), "_isGlobal", true);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Set(new GameObject("Bootstrapper").AddComponent<Bootstrapper>(), "_version", Application.version);
        }

        // A settings picker with its choices (key, label from the Settings table).
        static UnityEngine.Component Picker<TChoice>(UnityEngine.Component settings, string name, Type type, params string[] keys) where TChoice : new()
        {
            var picker = Service(settings.gameObject, type, name);
            Set(picker, "_predfinedChoices", keys.Select(k => { var c = new TChoice(); Set(c, "Key", k); Set(c, "Label", new UnityEngine.Localization.LocalizedString("Settings", k)); return c; }).ToList());
            return picker;
        }

        static QualityPreset Preset(QualityPresetEnum quality)
        {
            var preset = ScriptableObject.CreateInstance<QualityPreset>();
            preset.name = quality.ToString();
            preset.quality = quality;
            return preset;
        }

        // The hub: SceneLinksHolder's objects, with the references a scene file shares between them, and the graph's 2D card mode
        // (a root above the hub's, so that in 2D mode it takes Escape before the tabs do).
        static void Hub()
        {
            new GameObject("Graph2DMode").AddComponent<Graph2DModeController>();
            var links = new GameObject("Hub").AddComponent<SceneLinksHolder>();
            foreach (var f in typeof(SceneLinksHolder).GetFields(BindingFlags.Instance | BindingFlags.Public))
                f.SetValue(links, Service(links.gameObject, f.FieldType, f.Name));
            Set(links.hubTabsController, "_navigator", links.navigator);
            Set(links.selectedProjectController, "_gridView", links.projectsGridView);
            Set(links.projectsGridView, "_grid", links.projectsGridController);
            Set(links.projectsGridView, "_sortChoice", Picker<PelreVik.LocalizedRowButtonsChoicePicker.Choice>(links.projectsGridView, "_sortChoice", typeof(PelreVik.LocalizedRowButtonsChoicePicker), "Views", "Likes"));
            var profile = (ProfileTabController)Service(links.hubTabsController.gameObject, typeof(ProfileTabController), "_profileTabController");
            Set(links.hubTabsController, "_profileTabController", profile);
            var colors = (ProfileColorButtonsController)Service(profile.gameObject, typeof(ProfileColorButtonsController), "_colorButtonsController");
            Set(profile, "_colorButtonsController", colors);
            Set(colors, "_colors", new[] { ("white", Color.white), ("red", Color.red), ("green", Color.green), ("blue", Color.blue) }
                .Select(c => new ProfileColorButtonsController.ColorEntry { key = c.Item1, color = c.Item2 }).ToList());
            // The four tab toggles sit in one toggle group.
            var tabs = links.hubTabsController.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            foreach (var tab in new[] { "_graphTabToggle", "_projectsTabToggle", "_serversTabToggle", "_profileTabToggle" })
            {
                var toggle = (UnityEngine.UI.Toggle)Service(links.hubTabsController.gameObject, typeof(UnityEngine.UI.Toggle), tab);
                toggle.group = tabs;
                Set(links.hubTabsController, tab, toggle);
            }
            // The grids' canvases start hidden: their tabs fade them in.
            foreach (var grid in new[] { "_projectsGridCanvas", "_serversGridCanvas" })
            {
                var canvas = (CanvasGroup)Service(links.hubTabsController.gameObject, typeof(CanvasGroup), grid);
                canvas.alpha = 0;
                canvas.gameObject.SetActive(false);
                Set(links.hubTabsController, grid, canvas);
            }
            ModelEntry(links.transform);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            // The scene's camera is the one tagged MainCamera; the graph's mark prefabs sit under an inactive holder as
            // prefab assets do, and a project mark is clicked through its collider.
            links.mainCamera.tag = "MainCamera";
            var prefabs = new GameObject("Prefabs");
            prefabs.transform.SetParent(links.transform, false);
            prefabs.SetActive(false);
            var groupMark = (GroupMark)Service(prefabs, typeof(GroupMark), "_groupMarkPrefab");
            var projectMark = (ProjectMark)Service(prefabs, typeof(ProjectMark), "_projectMarkPrefab");
            projectMark.gameObject.AddComponent<SphereCollider>();
            Set(groupMark, "_projectMarkPrefab", projectMark);
            Set(links.projectsHubManager, "_groupMarkPrefab", groupMark);
        }

        static T Service<T>(GameObject parent) where T : UnityEngine.Component => (T)Service(parent, typeof(T));

        static UnityEngine.Component Service(GameObject parent, Type type, string name = null)
        {
            var go = new GameObject(name ?? type.Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent(type);
        }

        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
