using UnityEngine;
using UnityEngine.SceneManagement;
using DORVILIN.Bootstrap.Frontend;

namespace DORVILIN.Host
{
    // The room scenes: the game scene with its in-game menu (the prefabs it instantiates are UI objects), and the additive content scene.
    public static partial class Scenes
    {
        static partial void RegisterRoomScenes()
        {
            SceneManager.RegisterScene("GameRoom", GameRoom);
            SceneManager.RegisterScene("ContentScene", () => new GameObject("Content"));
        }

        static void GameRoom()
        {
            var menu = new GameObject("GameMenu", typeof(RectTransform)).AddComponent<GameMenu>();
            // The parts that point back at the one menu (left to the loader, each would get a menu of its own).
            foreach (var (field, type) in new[] { ("_emoteMenu", typeof(EmoteRadialMenu)), ("_emoteGridMenu", typeof(EmoteGridMenu)), ("_chatController", typeof(DORVILIN.Chat.ChatController)) })
            {
                var part = Service(menu.gameObject, type, field);
                Set(menu, field, part);
                Set(part, "_gameMenu", menu);
            }
            var emotes = menu.GetComponentInChildren<EmoteRadialMenu>();
            Set(emotes, "_emotePrefab", Prefab<EmoteUI>("EmoteSlot", "_icon", "_backGround", "_label", "_button"));
            var names = (PlayerNameList)Service(menu.gameObject, typeof(PlayerNameList), "_playerNameList");
            Set(menu, "_playerNameList", names);
            Set(names, "_usernameLinePrefab", Prefab<PlayerNameLine>("PlayerNameLine", "_textLine", "_micIcon", "_videoIcon"));
        }

        // A prefab asset: a UI object with the component and a child for each named UI part it references.
        static T Prefab<T>(string name, params string[] parts) where T : UnityEngine.Component
        {
            var go = GameObject.StandInPrefab(name);
            go.AddComponent<RectTransform>();
            var c = go.AddComponent<T>();
            foreach (var part in parts)
            {
                var f = typeof(T).GetField(part, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var child = new GameObject(part, typeof(RectTransform));
                child.transform.SetParent(go.transform, false);
                f.SetValue(c, child.AddComponent(f.FieldType == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : f.FieldType));
            }
            return c;
        }
    }
}
