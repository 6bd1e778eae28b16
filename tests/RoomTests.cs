/*
 * Exercises the multiplayer room through the Play helpers, with Peer objects joining a room by its
 * numeric token to act as a second player. The tests check that every request carries the device
 * token, that a new room is populated and joined, that players see each other, and that a failed
 * join returns to the menu. They also check that disconnects and quitting release the wolves, and
 * that an event-room message rebuilds the room's game.
 */
using System.Linq;
using System.Reflection;
using App.Buildings;
using App.Creatures;
using App.Games;
using App.Global;
using App.Services;
using Newtonsoft.Json.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// The room against the backend stand-in: device, create, join, share, disconnect.
    public class RoomTests
    {
        [Fact]
        public void InitializationMakesADeviceWhoseTokenEveryRequestCarries()
        {
            // Deleting the key first means the non-empty token read after Play.Menu can only come
            // from this initialization.
            PlayerPrefs.DeleteKey("DeviceToken");
            Play.Menu();
            Assert.Equal("dev", PlayerPrefs.GetString("Mode"));
            var token = PlayerPrefs.GetString("DeviceToken");
            Assert.NotEmpty(token);

            // The real token is restored before the assertion, so a failed assertion cannot leave
            // the bad token behind for later tests.
            PlayerPrefs.SetString("DeviceToken", "unknown");
            var refused = Play.Wait(Request.Post(new JObject { ["data"] = new JObject() }, "/api/rooms"));
            PlayerPrefs.SetString("DeviceToken", token);
            Assert.False(refused.success);
        }

        [Fact]
        public void CreateMakesAndJoinsARoom()
        {
            var room = Play.CreateRoom();
            // Later tests take the last space-separated part of this text as the numeric token,
            // e.g. "Token : 12" gives 12.
            Assert.Matches(@"^Token : \d+$", room.tokenText.text);
            Assert.Equal("Vie : 100", room.lifeText.text);
            var names = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(transform => transform.name).ToList();
            // A freshly created room holds three chests and five wolves.
            Assert.Equal(3, names.Count(name => name == "Chest(Clone)"));
            Assert.Equal(5, names.Count(name => name == "Wolf(Clone)"));
            Assert.Contains("House(Clone)", names);
            Assert.Contains("Campfire(Clone)", names);
            var me = Play.Me.GameObject;
            Assert.Equal("Chaperon(Clone)", me.name);
            // The player's own character is the single object with PlayerMovement and the one the
            // Cinemachine camera follows.
            Assert.Same(me, Object.FindFirstObjectByType<PlayerMovement>().gameObject);
            Assert.Same(me.transform, Object.FindFirstObjectByType<CinemachineCamera>().Follow);
        }

        [Fact]
        public void PlayersOfARoomSeeEachOtherAndAnUnknownTokenGoesBackToMenu()
        {
            var room = Play.CreateRoom();
            var peer = new Peer(int.Parse(room.tokenText.text.Split(' ').Last()));
            // The peer's join answer already lists the creator's participation, while the creator
            // sees the peer only after some frames, hence RunUntil with the peer at index 1.
            Assert.Contains(peer.Answer["room"]["goodParticipations"], participation => participation["id"].ToObject<int>() == room.myParticipationId);
            Assert.True(Play.RunUntil(() => room.participations.Count == 2));
            Assert.Equal("Chaperon(Clone)", room.participations[1].Person.GameObject.name);

            Play.Menu();
            // Token "1" is expected to fail and return to the Menu scene; Create must still load a
            // room afterwards.
            Object.FindFirstObjectByType<TMPro.TMP_InputField>().text = "1";
            Play.Click("Join");
            Assert.True(Play.RunUntil(() => SceneManager.GetActiveScene().name == "Menu"));
            Host.Frame();
            Play.Click("Create");
            Assert.True(Play.RunUntil(() => Room.Instance != null && Room.Instance.isLoaded));
        }

        [Fact]
        public void DisconnectRemovesThePlayerAndQuitLetsGoOfTheWolves()
        {
            var room = Play.CreateRoom();
            var token = int.Parse(room.tokenText.text.Split(' ').Last());
            var peer = new Peer(token);
            Play.RunUntil(() => room.participations.Count == 2);
            // Wolf 0 is set on the peer and wolf 1 on the creator, so each disconnect path can be
            // checked against a wolf of its own.
            var wolves = room.Game.Creatures.OfType<Wolf>().ToList();
            (wolves[0].FollowParticipation, wolves[0].IsFighting) = (peer.Id, true);
            (wolves[1].FollowParticipation, wolves[1].IsFighting) = (room.myParticipationId, true);

            // The wolf that followed the leaving peer goes back to -1 and stops fighting, and only
            // the creator's participation is left.
            peer.Send("event-disconnect", null);
            Assert.Single(room.participations);
            Assert.Equal((-1, false), (wolves[0].FollowParticipation, wolves[0].IsFighting));

            var (late, other) = (new Peer(token), new Peer(token));
            Assert.True(Play.RunUntil(() => room.participations.Count == 3));
            // Two disconnects delivered before the next frame
            var disconnect = typeof(Room).GetMethod("ReceivePusherMessageDisconnect", BindingFlags.NonPublic | BindingFlags.Instance);
            // Calling the private handler directly queues both disconnects without a frame in
            // between, so the single remaining participation shows both were applied.
            disconnect.Invoke(room, new object[] { new JObject { ["id"] = late.Id } });
            disconnect.Invoke(room, new object[] { new JObject { ["id"] = other.Id } });
            Host.Frame();
            Assert.Single(room.participations);

            // Quitting destroys the room, and the peer's last event-room must show every creature
            // with FollowParticipation -1, which covers wolf 1 that followed the quitting creator.
            Application.Quit();
            Play.Settle();
            Assert.True(Room.Instance == null);
            Assert.True(Play.RunUntil(() => peer.Last("event-room") != null));
            var shared = peer.Last("event-room")["Creatures"];
            Assert.All(shared, wolf => Assert.Equal(-1, wolf["FollowParticipation"].ToObject<int>()));
        }

        [Fact]
        public void AnEventRoomRebuildsTheGameOfTheOtherPlayers()
        {
            var room = Play.CreateRoom();
            var peer = new Peer(int.Parse(room.tokenText.text.Split(' ').Last()));
            // A default Level1 minus its first creature and with an empty first chest, so the
            // received state differs visibly from the room's five wolves.
            var game = new Level1();
            game.Creatures.RemoveAt(0);
            ((Chest)game.Buildings[0]).Items.Clear();

            peer.Send("event-room", JObject.FromObject(game), false);
            Assert.Equal(4, room.Game.Creatures.Count);
            Assert.Empty(((Chest)room.Game.Buildings[0]).Items);
            // The scene is rebuilt too: four wolf objects remain instead of five.
            Assert.Equal(4, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(transform => transform.name == "Wolf(Clone)"));
        }
    }
}
