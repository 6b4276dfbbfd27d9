using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORVILIN.Bootstrap;
using DORVILIN.Chat;
using DORVILIN.Components;
using DORVILIN.RelaySupport;
using Draviro;
using Unity.CharacterController;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Networking.Transport;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DORVILIN.Tests.Players
{
    public class PlayerRoomTests : IDisposable
    {
        static ushort s_Port = 17410;
        readonly World server;
        readonly World[] clients;
        readonly List<(int id, string nick, string text)> chat = new();
        readonly Action<int, string, string> onChat;

        public PlayerRoomTests()
        {
            _ = typeof(FirstPersonPlayer).Assembly;
            server = ClientServerBootstrap.CreateServerWorld("PlayersServer");
            clients = new[] { ClientServerBootstrap.CreateClientWorld("PlayersClientA"), ClientServerBootstrap.CreateClientWorld("PlayersClientB") };
            server.GetExistingSystemManaged<ServerInfoUpdateSystem>().Enabled = false; // room-info upload to the backend: not part of this room
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversBeforePredictionServerSimulationSystems>(), server);
            BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<DORVILIN.Systems.SpawnHoldServerSystem>(), server);
            Setup(server.EntityManager);
            var ground = server.EntityManager.CreateEntity();
            server.EntityManager.AddComponentData(ground, new PhysicsCollider { Value = Unity.Physics.BoxCollider.Create(new BoxGeometry { Size = new float3(100, 1, 100), Orientation = quaternion.identity }) });
            server.EntityManager.AddComponentData(ground, LocalTransform.FromPosition(new float3(0, -0.5f, 0)));
            var names = new[] { ("ann", "FF8800"), ("bob", "0088FF") };
            for (int i = 0; i < clients.Length; i++)
            {
                BootstrapTools.InjectSystem(TypeManager.GetSystemTypeIndex<MetaversClientSimulationSystems>(), clients[i]);
                Setup(clients[i].EntityManager);
                Single(clients[i].EntityManager, new UserInfo { userName = names[i].Item1, userCustomizationColor = names[i].Item2 });
            }
            var ep = NetworkEndpoint.LoopbackIpv4.WithPort(s_Port++);
            Assert.True(Driver(server.EntityManager).ValueRW.Listen(ep));
            foreach (var c in clients) Driver(c.EntityManager).ValueRW.Connect(c.EntityManager, ep);
            onChat = (id, nick, text) => chat.Add((id, nick, text));
            ChatEvents.MessageReceived += onChat;
            Tick(8);
            foreach (var c in clients)
                foreach (var character in Query(c.EntityManager, typeof(FirstPersonCharacterControl)).ToEntityArray(Allocator.Temp))
                    c.EntityManager.AddComponentObject(character, Presentation());
            Tick(2);
        }

        public void Dispose()
        {
            ChatEvents.MessageReceived -= onChat;
            NetCodeWorlds.ClientWorld = null;
            foreach (var c in clients) c.Dispose();
            server.Dispose();
        }

        static void Single<T>(EntityManager em, T value) where T : unmanaged, IComponentData => em.AddComponentData(em.CreateEntity(), value);
        static EntityQuery Query(EntityManager em, params ComponentType[] t) => em.CreateEntityQuery(t);
        static RefRW<NetworkStreamDriver> Driver(EntityManager em) => Query(em, typeof(NetworkStreamDriver)).GetSingletonRW<NetworkStreamDriver>();
        void Tick(int n) { for (int i = 0; i < n; i++) { server.Update(); foreach (var c in clients) c.Update(); } }
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        static void Set(object o, string name, object value) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

        static void Setup(EntityManager em)
        {
            var player = em.CreateEntity(typeof(FirstPersonPlayer), typeof(FirstPersonPlayerCommands), typeof(FirstPersonPlayerNetworkInput), typeof(LocalPlayerInputs), typeof(GhostOwner));
            em.AddBuffer<InputBufferData<FirstPersonPlayerCommands>>(player);
            GhostPrefabCreation.ConvertToGhostPrefab(em, player, new GhostPrefabCreation.Config { Name = "RoomPlayer", DefaultGhostMode = GhostMode.OwnerPredicted, SupportedGhostModes = GhostModeMask.All });
            var character = em.CreateEntity(typeof(LocalTransform), typeof(KinematicCharacterBody), typeof(CharacterInterpolation), typeof(FirstPersonCharacterComponent), typeof(FirstPersonCharacterControl), typeof(SpawnHold), typeof(GhostOwner));
            em.SetComponentData(character, LocalTransform.FromPosition(new float3(0, 0.2f, 0)));
            em.SetComponentData(character, new FirstPersonCharacterComponent { MinViewAngle = -89, MaxViewAngle = 89 });
            em.SetComponentEnabled<SpawnHold>(character, false);
            GhostPrefabCreation.ConvertToGhostPrefab(em, character, new GhostPrefabCreation.Config { Name = "RoomCharacter", DefaultGhostMode = GhostMode.OwnerPredicted, SupportedGhostModes = GhostModeMask.All });
            Single(em, new PlayerPrefab { Player = player, Character = character });
            Single(em, new SceneLoaded { isLoaded = true });
        }

        static GameObject Presentation()
        {
            var go = new GameObject("PlayerPresentation");
            go.SetActive(false);
            var applier = go.AddComponent<PlayerCustomizationApplier>();
            var canvas = new GameObject("Emote").AddComponent<Canvas>();
            Set(applier, "_renderers", new Renderer[0]);
            var pointer = new GameObject("Pointer").AddComponent<MeshRenderer>();
            pointer.sharedMaterial = new UnityEngine.Material(Shader.Find("Universal Render Pipeline/Lit"));
            Set(applier, "_pointerRenderer", pointer);
            Set(applier, "_canvasEmote", canvas);
            Set(applier, "_emoteImage", canvas.gameObject.AddComponent<Image>());
            Set(applier, "_happySprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            var modes = go.AddComponent<RendererModeController>();
            Set(modes, "renderers", new List<Renderer>());
            go.SetActive(true);
            return go;
        }

        int NetworkIdOf(World w) => w.EntityManager.GetComponentData<NetworkId>(Query(w.EntityManager, typeof(NetworkId)).GetSingletonEntity()).Value;
        Entity[] Players(World w) => Query(w.EntityManager, typeof(FirstPersonPlayer)).ToEntityArray(Allocator.Temp).ToArray();
        FirstPersonPlayer PlayerOf(World w, int networkId) => Players(w).Select(e => w.EntityManager.GetComponentData<FirstPersonPlayer>(e))
            .Single(p => w.EntityManager.GetComponentData<GhostOwner>(p.ControlledCharacter).NetworkId == networkId);
        PlayerCustomizationApplier ApplierOf(World w, int networkId) => w.EntityManager.GetComponentObject<GameObject>(PlayerOf(w, networkId).ControlledCharacter).GetComponent<PlayerCustomizationApplier>();

        [Fact]
        public void BothPlayersSpawnOnceAndEachClientSeesTheOthersNameAndColour()
        {
            Assert.Equal(2, Players(server).Length);
            Assert.Equal(2, Query(server.EntityManager, typeof(FirstPersonCharacterControl)).CalculateEntityCount());
            var (a, b) = (clients[0], clients[1]);
            var bobSeenByAnn = PlayerOf(a, NetworkIdOf(b));
            var annSeenByBob = PlayerOf(b, NetworkIdOf(a));
            Assert.Equal(("bob", "0088FF"), (bobSeenByAnn.UserName.ToString(), bobSeenByAnn.CustomizationColor.ToString()));
            Assert.Equal(("ann", "FF8800"), (annSeenByBob.UserName.ToString(), annSeenByBob.CustomizationColor.ToString()));
            Assert.True(a.EntityManager.HasComponent<NonOwnerCharacterInitialized>(bobSeenByAnn.ControlledCharacter));
            Assert.True(a.EntityManager.HasComponent<OwnerCharacterInitialized>(PlayerOf(a, NetworkIdOf(a)).ControlledCharacter));
            Assert.Equal(new Color(0, 0x88 / 255f, 1f, 1f), Field<Renderer>(ApplierOf(a, NetworkIdOf(b)), "_pointerRenderer").material.color);
            Assert.Equal(new Color(1f, 0x88 / 255f, 0, 1f), Field<Renderer>(ApplierOf(b, NetworkIdOf(a)), "_pointerRenderer").material.color);
        }

        [Fact]
        public void MoveInputMovesTheOwnersCharacterOnServerAndTheOtherClientSeesIt()
        {
            var (a, b) = (clients[0], clients[1]);
            var id = NetworkIdOf(a);
            var serverCharacter = PlayerOf(server, id).ControlledCharacter;
            var start = server.EntityManager.GetComponentData<LocalTransform>(serverCharacter).Position;
            var ownPlayer = Players(a).Single(e => a.EntityManager.IsComponentEnabled<GhostOwnerIsLocal>(e));
            for (int i = 0; i < 20; i++)
            {
                a.EntityManager.SetComponentData(ownPlayer, new FirstPersonPlayerCommands { MoveInput = new float2(0, 1) });
                Tick(1);
            }
            var moved = server.EntityManager.GetComponentData<LocalTransform>(serverCharacter).Position;
            Assert.True(moved.z - start.z > 0.5f, $"server character at {moved}");
            Assert.True(math.abs(moved.y) < 0.01f, $"character left the ground: {moved}");
            Tick(2);
            var seen = b.EntityManager.GetComponentData<LocalTransform>(PlayerOf(b, id).ControlledCharacter).Position;
            Assert.True(seen.z - start.z > 0.5f, $"other client sees {seen}");
        }

        [Fact]
        public void ChatLineReachesBothClientsWithSendersNicknameAndEmptyLineIsNotSent()
        {
            NetCodeWorlds.ClientWorld = clients[0];
            var go = new GameObject("Chat");
            go.SetActive(false);
            var controller = go.AddComponent<ChatController>();
            var sender = go.AddComponent<PlayerMonoCommandSender>();
            var viewType = typeof(ChatController).GetNestedType("ChatViewRefs", BindingFlags.NonPublic);
            var view = Activator.CreateInstance(viewType, true);
            var input = new GameObject("Input").AddComponent<TMPro.TMP_InputField>();
            var send = new GameObject("Send").AddComponent<Button>();
            viewType.GetField("InputField").SetValue(view, input);
            viewType.GetField("SendButton").SetValue(view, send);
            Set(controller, "_pcView", view);
            Set(controller, "_sender", sender);
            Set(controller, "_localNicknameOverride", "ann");
            go.SetActive(true);
            controller.OpenForTypingFromButton();

            input.text = "   ";
            send.onClick.Invoke();
            Tick(4);
            Assert.Empty(chat);

            input.text = "hello room";
            send.onClick.Invoke();
            Tick(4);
            var id = NetworkIdOf(clients[0]);
            Assert.Equal(new[] { (id, "ann", "hello room"), (id, "ann", "hello room") }, chat);
            Assert.Equal("", input.text);
        }

        [Fact]
        public void EmoteReachesTheOtherClientsPresentation()
        {
            NetCodeWorlds.ClientWorld = clients[0];
            new GameObject("Sender").AddComponent<PlayerMonoCommandSender>().SendCommand(PlayerCommandEnum.Happy);
            Tick(4);
            var applier = ApplierOf(clients[1], NetworkIdOf(clients[0]));
            Assert.True(Field<Canvas>(applier, "_canvasEmote").gameObject.activeSelf);
            Assert.Same(Field<Sprite>(applier, "_happySprite"), Field<Image>(applier, "_emoteImage").sprite);
            Assert.False(Field<Canvas>(ApplierOf(clients[1], NetworkIdOf(clients[1])), "_canvasEmote").gameObject.activeSelf);
        }
    }
}
