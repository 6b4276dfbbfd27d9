using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DORVILIN.Host
{
    // The program's scenes, as the player's build settings list them: the first scene, then those the code loads by name.
    // Each entry makes the scene's root objects with the project's components and the few serialized values the code needs;
    // the stand-in's scene loading fills every other null serialized reference, as a scene file would.
    public static class Scenes
    {
        public static void Register(string apiUrl)
        {
            SceneManager.RegisterScene("Bootstrap", () => Bootstrap(apiUrl));
            SceneManager.RegisterScene("folding_hub", () => new GameObject("Hub").AddComponent<SceneLinksHolder>());
        }

        static void Bootstrap(string apiUrl)
        {
            var services = new GameObject("Services");
            Service<GameGeneralConfig>(services).apiUrl = apiUrl;
            foreach (var type in new[]
            {
                typeof(CustomCursorHandler), typeof(UnityMainThreadDispatcher), typeof(FileListener), typeof(RoomsService),
                typeof(SoundManager), typeof(LoadingCanvas), typeof(SettingsCanvas), typeof(PanelService), typeof(QualitySettings),
                typeof(ClientUpdateHandler), typeof(AndroidPermissionsHandler),
            })
                Service(services, type);
            Set(services.AddComponent<ServiceContainer>(), "_isGlobal", true);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Set(new GameObject("Bootstrapper").AddComponent<Bootstrapper>(), "_version", Application.version);
        }

        static T Service<T>(GameObject parent) where T : UnityEngine.Component => (T)Service(parent, typeof(T));

        static UnityEngine.Component Service(GameObject parent, Type type)
        {
            var go = new GameObject(type.Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent(type);
        }

        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
