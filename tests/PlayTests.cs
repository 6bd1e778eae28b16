/*
 * Each test starts from a newly created room that a Peer has joined. xUnit builds a new instance
 * for each test, so the field initializer and the constructor run again every time. The tests
 * drive the local player with Play's keys and teleports, then check the player's state, the
 * scene's objects and the events the peer receives.
 */
using System.Linq;
using App.Buildings;
using App.Creatures;
using App.Global;
using App.Items;
using App.Items.Potions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// Playing a loaded room with the keys, a second player watching.
    public class PlayTests
    {
        private readonly Room _room = Play.CreateRoom();
        private readonly Peer _peer;

        public PlayTests()
        {
            // The room token is taken as the last word of the token text.
            _peer = new Peer(int.Parse(_room.tokenText.text.Split(' ').Last()));
            // Two participations: this player and the peer.
            Assert.True(Play.RunUntil(() => _room.participations.Count == 2));
        }

        [Fact]
        public void KeysMoveOnTheTilesAndTheOtherPlayerGlides()
        {
            var moves = new[] { (KeyCode.D, 1, 0), (KeyCode.A, -1, 0), (KeyCode.W, 0, 1), (KeyCode.S, 0, -1), (KeyCode.RightArrow, 1, 0), (KeyCode.LeftArrow, -1, 0), (KeyCode.UpArrow, 0, 1), (KeyCode.DownArrow, 0, -1) };
            foreach (var (key, dx, dy) in moves)
            {
                var (x, y) = (Play.Me.X, Play.Me.Y);
                // Twenty held frames must move the player exactly one unit (to 3 decimals) along
                // the key's axis.
                Play.Hold(key, 20);
                Assert.Equal(x + dx, Play.Me.X, 3);
                Assert.Equal(y + dy, Play.Me.Y, 3);
            }
            Assert.True(Play.RunUntil(() => _peer.Last("event-participation")?.SelectToken("data.Person.X")?.ToObject<float>() == Play.Me.X));
            Play.Teleport(-20f, 21.5f);
            Play.Hold(KeyCode.W, 30);
            // From y 21.5, thirty frames of W must stop strictly between 21.9 and 22, not make a
            // full one-unit step.
            Assert.True(Play.Me.Y is > 21.9f and < 22f);

            _peer.Send("event-participation", new JObject { ["Finished"] = false, ["Person"] = JObject.FromObject(new Person(-14f, 12f, 100, null)) });
            var other = _room.participations.Single(participation => participation.Id == _peer.Id).Person;
            // Checked right after the message came back: the other player is partway between -20
            // and -14, not yet at the target.
            Assert.InRange(other.X, -19.9f, -14.1f);
            // Both the data and the transform must reach -14.
            Assert.True(Play.RunUntil(() => other.X == -14f && other.GameObject.transform.position.x == -14f));
        }

        [Fact]
        public void AChestGivesItsFirstItemAndTakesTheHeldOne()
        {
            Play.Teleport(-23.5f, 10.5f);
            // A one-frame step onto the chest from the teleported position. The avatar prefab
            // changes with the held item.
            Play.Hold(KeyCode.A, 1);
            Assert.IsType<Sword>(Play.Me.RightHandItem);
            Assert.Equal("Chaperon-sword(Clone)", Play.Me.GameObject.name);
            Assert.True(Play.RunUntil(() => _peer.Events.Any(received => received.message.SelectToken("data.Person.RightHandItem.Type")?.ToString() == "Sword")));

            Play.Hold(KeyCode.D, 20);
            // Stepping away and back makes a second exchange: the chest gives its next item and
            // keeps only the sword that was held.
            Play.Hold(KeyCode.A, 20);
            Assert.IsType<LifePotion>(Play.Me.RightHandItem);
            Assert.Equal("Chaperon-potion-life(Clone)", Play.Me.GameObject.name);
            Assert.IsType<Sword>(Play.Of<Chest>().Items.Single());
        }

        [Fact]
        public void PDropsTheHeldItemAndSteppingOnItTakesItBack()
        {
            Play.Me.RightHandItem = new Sword();
            // Drops the item at (-18, 12) as a positioned item with its own Sword prefab clone.
            Play.Hold(KeyCode.P, 1);
            var dropped = _room.Game.PositionedItems.Single();
            Assert.Equal((-18f, 12f, "Sword"), (dropped.X, dropped.Y, dropped.Item.Type));
            Assert.Null(Play.Me.RightHandItem);
            Assert.Contains(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), transform => transform.name == "Sword(Clone)");

            // Walking right onto the dropped item picks it back up and removes it from the game.
            Play.Hold(KeyCode.D, 30);
            Assert.IsType<Sword>(Play.Me.RightHandItem);
            Assert.Empty(_room.Game.PositionedItems);
        }

        [Fact]
        public void EUsesTheHeldItem()
        {
            (Play.Me.RightHandItem, Play.Me.Life) = (new LifePotion(), 30);
            // From 30 life a potion gives 80. From 70 it gives 100, so the total stops at 100
            // instead of 120.
            Play.Hold(KeyCode.E, 1);
            Assert.Equal((80d, null, "Chaperon(Clone)"), (Play.Me.Life, Play.Me.RightHandItem, Play.Me.GameObject.name));
            (Play.Me.RightHandItem, Play.Me.Life) = (new LifePotion(), 70);
            Play.Hold(KeyCode.E, 1);
            Assert.Equal(100d, Play.Me.Life);

            Play.Me.RightHandItem = new Cake();
            Play.Hold(KeyCode.E, 1);
            Play.Me.RightHandItem = new Sword();
            Play.Hold(KeyCode.E, 1);
            // The log texts are compared exactly.
            Assert.Contains("Log: J'utilie la galette", Play.Logs);
            Assert.Contains("Log: J'utilise mon épée", Play.Logs);
        }

        [Fact]
        public void SpaceHitsTheClosestWolfUntilItDies()
        {
            Play.Teleport(-19.6f, 5f);
            Play.Hold(KeyCode.D, 1);
            Play.Hold(KeyCode.Space, 1);
            // The bare-handed hit takes the wolf to 95.
            Assert.Equal(95, Play.Of<Wolf>().Life);

            Play.Me.RightHandItem = new Sword();
            Play.Hold(KeyCode.Space, 1);
            Play.Hold(KeyCode.Space, 1);
            // Two sword hits take the wolf from 95 to 15.
            Assert.Equal(15, Play.Of<Wolf>().Life);
            Play.Hold(KeyCode.Space, 1);
            // The third hit kills the wolf and the sword is gone. The peer then sees the four
            // remaining creatures through event-room.
            Assert.Null(Play.Me.RightHandItem);
            Assert.Equal(4, _room.Game.Creatures.Count);
            Assert.True(Play.RunUntil(() => _peer.Last("event-room")?["Creatures"].Count() == 4));
        }

        [Fact]
        public void AWolfBitesAndFollowsUntilThePlayerFalls()
        {
            Play.Teleport(-19.6f, 5f);
            Play.Hold(KeyCode.D, 1);
            var wolf = Play.Of<Wolf>();
            // The step brings the player next to the wolf, which starts fighting and follows this
            // participation. One bite takes life below 100 but not under 99.
            Assert.Equal((true, _room.myParticipationId, "Wolf-fight(Clone)"), (wolf.IsFighting, wolf.FollowParticipation, wolf.GameObject.name));
            Assert.InRange(Play.Me.Life, 99, 99.9);

            // Moving away gives the wolf a target point, and the peer receives event-wolf.
            Play.Hold(KeyCode.W, 60);
            Assert.NotNull(Play.Of<Wolf>().TargetPoint);
            Assert.True(Play.RunUntil(() => _peer.Last("event-wolf") != null));

            (Play.Me.RightHandItem, Play.Me.Life) = (new Cake(), 0.05);
            wolf = Play.Of<Wolf>();
            // The player has 0.05 life and holds the cake. Stepping onto the wolf makes the player
            // fall.
            Play.Teleport(wolf.X, wolf.Y);
            Play.Hold(KeyCode.D, 1);
            // A fallen player is reset to (-20, 12) with 100 life and no item.
            Assert.Equal((-20f, 12f, 100d, null), (Play.Me.X, Play.Me.Y, Play.Me.Life, Play.Me.RightHandItem));
            // The wolf stops fighting and no longer follows anyone (-1).
            Assert.Equal((false, -1), (Play.Of<Wolf>().IsFighting, Play.Of<Wolf>().FollowParticipation));
        }

        [Fact]
        public void TheCampfireHealsAndTheHouseDoesNothing()
        {
            Play.Me.Life = 50;
            Play.Teleport(-19.5f, 9.8f);
            Play.Hold(KeyCode.S, 1);
            // One step at the campfire heals between 0.1 and 1.
            Assert.InRange(Play.Me.Life, 50.1, 51);

            var house = Play.Of<House>();
            (Play.Me.X, Play.Me.Y) = (house.X, house.Y);
            var life = Play.Me.Life;
            // Called directly at the house's position to show it changes no life.
            house.CheckAndInteract(_room.GetMyParticipation());
            Assert.Equal(life, Play.Me.Life);
        }

        [Fact]
        public void TheCakeAtTheHouseEndsTheGameForTheRoom()
        {
            Play.Teleport(-1.5f, 1.45f);
            // The step picks up the cake at this spot.
            Play.Hold(KeyCode.S, 1);
            Assert.IsType<Cake>(Play.Me.RightHandItem);
            Play.Teleport(10f, -4.5f);
            // Carrying the cake to the house loads End for this player, and the peer receives
            // event-finished.
            Play.Hold(KeyCode.S, 1);
            Assert.True(Play.RunUntil(() => SceneManager.GetActiveScene().name == "End"));
            Assert.True(Play.RunUntil(() => _peer.Last("event-finished") != null));

            Host.Frame();
            Play.Click("Home");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Host.Frame();
            // Going home and creating again must load a new room.
            Play.Click("Create");
            Assert.True(Play.RunUntil(() => Room.Instance != null && Room.Instance.isLoaded));
        }
    }
}
