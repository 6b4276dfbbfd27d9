using System;
using System.Linq;
using DORVILIN.Bootstrap.Frontend;
using DORVILIN.Components;
using DORVILIN.RelaySupport;
using Unity.CharacterController;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.Hybrid;
using Unity.Physics;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DORVILIN.Host
{
    // The room scenes: the game scene with its in-game menu (the prefabs it instantiates are UI objects), and the additive content scene
    // whose sub-scene holds what the room's baked content holds.
    public static partial class Scenes
    {
        static partial void RegisterRoomScenes()
        {
            SceneManager.RegisterScene("GameRoom", GameRoom);
            SceneManager.RegisterScene("ContentScene", Content);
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
            // The wheel sits at the screen's centre; its emotes are those the players' presentation shows (every command but ShowPosition).
            var center = (RectTransform)Ui(emotes, "_center", typeof(RectTransform));
            center.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
            Set(emotes, "_center", center);
            Set(emotes, "_centerText", Ui(emotes, "_centerText", typeof(TMPro.TextMeshProUGUI))); // abstract TMP_Text: the loader leaves it null
            Set(emotes, "_emotes", Enum.GetValues<PlayerCommandEnum>().Where(c => c != PlayerCommandEnum.ShowPosition).Select(c => new EmoteRadialMenu.EmoteInfo
                { Command = c, NameLS = new UnityEngine.Localization.LocalizedString("Emotes", c.ToString()), Icon = Sprite.Create(new Texture2D(1, 1) { name = c.ToString() }, new Rect(0, 0, 1, 1), Vector2.zero) }).ToList());
            var names = (PlayerNameList)Service(menu.gameObject, typeof(PlayerNameList), "_playerNameList");
            Set(menu, "_playerNameList", names);
            Set(names, "_usernameLinePrefab", Prefab<PlayerNameLine>("PlayerNameLine", "_textLine", "_micIcon", "_videoIcon"));
        }

        // The content scene: the room's camera, and the sub-scene that, baked from the room, loads into the game worlds the player and character ghost prefabs
        // (the character with its Myri audio listener and its presentation prefab, under an inactive holder as prefab assets are), the spawn singleton and the ground.
        static void Content()
        {
            new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
            var root = new GameObject("Content");
            var prefabs = new GameObject("Prefabs");
            prefabs.transform.SetParent(root.transform, false);
            prefabs.SetActive(false);
            var presentation = (PlayerCustomizationApplier)Service(prefabs, typeof(PlayerCustomizationApplier), "PlayerPresentation");
            presentation.gameObject.AddComponent<RendererModeController>();
            var pointer = (MeshRenderer)Service(presentation.gameObject, typeof(MeshRenderer), "Pointer");
            pointer.sharedMaterial = new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit"));
            Set(presentation, "_pointerRenderer", pointer);
            Service<SubScene>(root).StandInBakedContent = em => Bake(em, presentation.gameObject);
        }

        static void Bake(EntityManager em, GameObject presentation)
        {
            var look = em.CreateEntity();
            em.AddComponentData(look, new GhostPresentationGameObjectPrefab { Client = presentation });
            var player = em.CreateEntity(typeof(FirstPersonPlayer), typeof(FirstPersonPlayerCommands), typeof(FirstPersonPlayerNetworkInput), typeof(LocalPlayerInputs), typeof(GhostOwner),
                typeof(RayData), typeof(HitData), typeof(ClientHitMarker), typeof(ServerHitMarker));
            em.AddBuffer<InputBufferData<FirstPersonPlayerCommands>>(player);
            GhostPrefabCreation.ConvertToGhostPrefab(em, player, new GhostPrefabCreation.Config { Name = "Player", DefaultGhostMode = GhostMode.OwnerPredicted, SupportedGhostModes = GhostModeMask.All });
            var character = em.CreateEntity(typeof(LocalTransform), typeof(LocalToWorld), typeof(KinematicCharacterBody), typeof(CharacterInterpolation), typeof(FirstPersonCharacterComponent),
                typeof(FirstPersonCharacterControl), typeof(SpawnHold), typeof(GhostOwner), typeof(CommandDataInterpolationDelay), typeof(Draviro.Myri.AudioListener));
            em.SetComponentData(character, LocalTransform.Identity);
            // The character's view (the eyes the players' clicks are cast from, and the camera's place): a child at eye height.
            var view = em.CreateEntity(typeof(LocalToWorld), typeof(Prefab), typeof(MainEntityCamera));
            em.AddComponentData(view, LocalTransform.FromPosition(0, 1.6f, 0));
            em.AddComponentData(view, new Parent { Value = character });
            var group = em.AddBuffer<LinkedEntityGroup>(character);
            group.Add(character);
            group.Add(view);
            em.SetComponentData(character, new FirstPersonCharacterComponent { MinViewAngle = -89, MaxViewAngle = 89, ViewEntity = view });
            em.SetComponentEnabled<SpawnHold>(character, false);
            em.AddComponentData(character, new GhostPresentationGameObjectPrefabReference { Prefab = look });
            GhostPrefabCreation.ConvertToGhostPrefab(em, character, new GhostPrefabCreation.Config { Name = "Character", DefaultGhostMode = GhostMode.OwnerPredicted, SupportedGhostModes = GhostModeMask.All });
            // Named as baking names an entity after its GameObject.
            em.SetName(player, "Player");
            em.SetName(character, "Character");
            em.AddComponentData(em.CreateEntity(), new PlayerPrefab { Player = player, Character = character });
            var ground = em.CreateEntity();
            em.AddComponentData(ground, new PhysicsCollider { Value = Unity.Physics.BoxCollider.Create(new BoxGeometry { Size = new float3(100, 1, 100), Orientation = quaternion.identity }) });
            em.AddComponentData(ground, LocalTransform.FromPosition(new float3(0, -0.5f, 0)));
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
