/*
 * Takes the host's own player through the seeded room used by the Room collection. Each test
 * starts once that player exists on both sides and has its presentation, then drives the program
 * with text commands for keys, typing and the mouse, and checks the ECS worlds, the camera, chat
 * events and the UI tree. Helpers find the own player, its controlled character, that character's
 * position and its presentation object, and read private fields by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORVILIN.Bootstrap;
using DORVILIN.Chat;
using DORVILIN.Components;
using DORVILIN.Host;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.Hybrid;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DORVILIN.Tests.Room
{
    // The host's own player in the seeded room, entered from the hub: spawned from the room's content, moved, chatting and emoting through the in-game menu.
    [Collection("Room")]
    public class PlayerRoomTests
    {
        // In the room once the in-game menu counts the host's own player (it counts once it is set up).
        public PlayerRoomTests(RoomFixture app)
        {
            // After Host, RunUntil waits for the own player on the client, its presentation, and a
            // players count text that begins with a quote followed by 1.
            app.Host();
            Assert.True(RoomFixture.RunUntil(() => Own(Client) != Entity.Null && Presentation() != null && Program.Run("tree GameMenu/_playersCountText").Contains("\"1 ")),
                "the host's player never spawned");
        }

        static World Client => NetCodeWorlds.ClientWorld;
        static World Server => NetCodeWorlds.ServerWorld;
        static Entity[] Players(World w) => w.EntityManager.CreateEntityQuery(typeof(FirstPersonPlayer)).ToEntityArray(Allocator.Temp).ToArray();
        /// <summary>
        /// On the server the first player counts as the own one; on the client it is the first
        /// whose GhostOwnerIsLocal is enabled, or Entity.Null if none is.
        /// </summary>
        static Entity Own(World w) => Players(w).FirstOrDefault(e => !w.IsClient() || w.EntityManager.IsComponentEnabled<GhostOwnerIsLocal>(e));
        static Entity Character(World w) => w.EntityManager.GetComponentData<FirstPersonPlayer>(Own(w)).ControlledCharacter;
        static float3 Position(World w) => w.EntityManager.GetComponentData<LocalTransform>(Character(w)).Position;
        static float3 Flat(float3 p) => new float3(p.x, 0, p.z);
        /// <summary>
        /// Null until the presentation system has a GameObject for the client character, or while
        /// that object lacks PlayerCustomizationApplier.
        /// </summary>
        static PlayerCustomizationApplier Presentation() =>
            Client.GetExistingSystemManaged<GhostPresentationGameObjectSystem>().GetGameObjectForEntity(Client.EntityManager, Character(Client))?.GetComponent<PlayerCustomizationApplier>();
        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and the
        /// call throw.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        [Fact]
        public void PlayerSpawnsOnceOnServerAndClientWithNicknameAndColourInTheNamesList()
        {
            var settings = ServiceLocator.Resolve<UserSettings>();
            // The colour is compared as the hex digits that ColorUtility.ToHtmlStringRGB returns,
            // which have no leading #.
            string nick = settings.GetNicknamePrefs(), colour = ColorUtility.ToHtmlStringRGB(settings.GetCustomizationColor());
            // Exactly one player entity in each world means the spawn happened once.
            Assert.Equal((1, 1), (Players(Server).Length, Players(Client).Length));
            var player = Client.EntityManager.GetComponentData<FirstPersonPlayer>(Own(Client));
            Assert.Equal((nick, colour), (player.UserName.ToString(), player.CustomizationColor.ToString()));
            Assert.True(RoomFixture.RunUntil(() => Program.Run("tree GameMenu").Contains("\"" + nick + "\"")), "the names list never showed the nickname");
            // The character carries the colour its presentation is customized with (applied on the others' screens: the own one is shadows only).
            Assert.True(RoomFixture.RunUntil(() => Client.EntityManager.HasComponent<PlayerCustomization>(Character(Client))), "the character was never customized");
            Assert.Equal(colour, Client.EntityManager.GetComponentData<PlayerCustomization>(Character(Client)).Color.ToString());
        }

        [Fact]
        public void HeldMoveKeyMovesTheCharacterOnTheGround()
        {
            var start = Position(Server);
            Program.Run("key W 30");
            Program.Frames(3);
            // Movement is measured on the server after the held W and three more frames; the
            // client's position and the presentation must then agree within the given tolerances.
            var moved = Position(Server);
            Assert.True(math.distance(Flat(moved), Flat(start)) > 0.5f, $"character went from {start} to {moved}");
            // A walk on the ground must keep y within 0.01 of zero.
            Assert.True(math.abs(moved.y) < 0.01f, $"character left the ground: {moved}");
            Assert.True(math.distance(Flat(Position(Client)), Flat(moved)) < 0.5f, $"client sees {Position(Client)}, server {moved}");
            Assert.True(math.distance(Presentation().transform.position, Position(Client)) < 0.01f, "the presentation stays behind its character");
        }

        [Fact]
        public void TheCameraFollowsThePlayersEyesAndTheRoomVolumeReachesItsListener()
        {
            Program.Run("set Services/SettingsCanvas/_roomVolume 0.35");
            var start = Camera.main.transform.position;
            Program.Run("key W 30");
            Program.Frames(3);
            var camera = Camera.main.transform;
            Assert.True(math.distance(Flat(camera.position), Flat(start)) > 0.5f, $"the camera stayed at {start}");
            // The camera must sit 1.6 units above the client character's position.
            Assert.True(math.distance(camera.position, Position(Client) + new float3(0, 1.6f, 0)) < 0.01f, $"camera at {camera.position}, character at {Position(Client)}");
            var forward = camera.forward;
            var at = Input.mousePosition;
            // Moving the mouse 100 pixels down must pitch the view down: forward.y drops by more
            // than 0.1, and the camera looks along the view entity's forward.
            Program.Run(System.FormattableString.Invariant($"mouse {at.x} {at.y - 100}"));
            Program.Frames(3);
            var view = Client.EntityManager.GetComponentData<LocalToWorld>(Client.EntityManager.GetComponentData<FirstPersonCharacterComponent>(Character(Client)).ViewEntity);
            var eyes = math.mul(view.Rotation, math.forward());
            Assert.True(camera.forward.y < forward.y - 0.1f, $"the camera looked from {forward} to {camera.forward}");
            Assert.True(math.distance(camera.forward, eyes) < 0.01f, $"the camera looks along {camera.forward}, the eyes along {eyes}");
            // The 0.35 set through the settings canvas must reach the character's audio listener.
            Assert.Equal(0.35f, Client.EntityManager.GetComponentData<Draviro.Myri.AudioListener>(Character(Client)).volume, 3);
        }

        [Fact]
        public void ChatLineArrivesOnceAndAnEmptyOneIsNotSent()
        {
            var chat = new List<(int id, string nick, string text)>();
            void OnChat(int id, string nick, string text) => chat.Add((id, nick, text));
            ChatEvents.MessageReceived += OnChat;
            try
            {
                const string input = "GameMenu/_chatController/InputField#1";
                // Return opens the chat field and a text of only spaces is submitted, and no
                // message may arrive for it.
                Program.Run("key Return");
                Program.Run($"type {input}    ");
                Program.Run("key Return");
                Program.Frames(4);
                Assert.Empty(chat);
                Program.Run($"type {input} hello room");
                Program.Run("key Return");
                Program.Frames(4);
                // The single line must carry the client's own NetworkId, the nickname from
                // settings and the text, and the field is cleared afterwards.
                int id = Client.EntityManager.CreateEntityQuery(typeof(NetworkId)).GetSingleton<NetworkId>().Value;
                Assert.Equal(new[] { (id, ServiceLocator.Resolve<UserSettings>().GetNicknamePrefs(), "hello room") }, chat);
                Assert.Contains("InputField#1 [input \"\"]", Program.Run("tree GameMenu/_chatController"));
            }
            finally
            {
                // The handler is removed and the chat closed even when an assertion failed, so the
                // room is not left with the chat open.
                ChatEvents.MessageReceived -= OnChat;
                if (Object.FindAnyObjectByType<ChatController>().IsOpen) Program.Run("key Escape");
            }
        }

        [Fact]
        public void EmotePickedInTheRadialMenuShowsOnThePlayersPresentation()
        {
            // Tab opens the radial menu.
            Program.Run("key Tab");
            var menu = Object.FindAnyObjectByType<EmoteRadialMenu>();
            Assert.True(menu.IsOpen);
            var center = Field<RectTransform>(menu, "_center");
            var sad = (RectTransform)center.GetChild(2); // the cancel slot first, then the emotes in order: Happy, Sad …
            // The Sad slot's screen point is the centre's position plus the slot's anchored
            // offset.
            var at = (Vector2)center.position + sad.anchoredPosition;
            Program.Run(System.FormattableString.Invariant($"mouse {at.x} {at.y}"));
            var wheel = Program.Run("tree GameMenu/_emoteMenu"); // the centre shows the aimed emote
            // Hovering alone shows the aimed emote in the centre, with its label and the Sad icon.
            Assert.Contains("_centerText \"" + sad.Find("_label").GetComponent<TMPro.TMP_Text>().text + "\"", wheel);
            Assert.Contains("_centerIcon [sprite Sad]", wheel);
            Program.Run("key Mouse0");
            // Clicking picks the emote; after four frames the menu is closed, the presentation's
            // emote canvas is active and its image uses _sadSprite.
            Program.Frames(4);
            Assert.False(menu.IsOpen);
            var shown = Presentation();
            Assert.True(Field<Canvas>(shown, "_canvasEmote").gameObject.activeSelf);
            Assert.Same(Field<Sprite>(shown, "_sadSprite"), Field<Image>(shown, "_emoteImage").sprite);
            Assert.Contains("_emoteImage [sprite _sadSprite]", Program.Run("tree " + shown.name));
        }
    }
}
