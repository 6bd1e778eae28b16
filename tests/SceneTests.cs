/*
 * Runs the single-player side of the program: menu and end-scene navigation, rebuilding a game
 * from its JSON form, wolf pathfinding over the waypoints, and the walkability matrix built from a
 * tilemap. No Peer joins, so the room holds only the local player.
 */
using System.Linq;
using App.AI;
using App.Buildings;
using App.Controller;
using App.Creatures;
using App.Games;
using App.Global;
using App.Items;
using App.Items.Potions;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// The scenes, the map and the game's data, with no second player.
    public class SceneTests
    {
        [Fact]
        public void MenuKeepsDigitsCreatesJoinsAndQuits()
        {
            Play.Menu();
            var field = Object.FindFirstObjectByType<TMP_InputField>();
            // Typing "4a2" character by character shows the field drops the letter and keeps "42".
            foreach (var character in "4a2")
            {
                field.text += character;
            }
            Assert.Equal("42", field.text);

            // Create with an empty field enters Play with an empty RoomToken, while Join with an
            // empty field stays in Menu.
            Play.Click("Create");
            Assert.Equal(("Play", ""), (SceneManager.GetActiveScene().name, PlayerPrefs.GetString("RoomToken")));

            Play.Menu();
            Play.Click("Join");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Object.FindFirstObjectByType<TMP_InputField>().text = "42";
            Play.Click("Join");
            Assert.Equal(("Play", "42"), (SceneManager.GetActiveScene().name, PlayerPrefs.GetString("RoomToken")));

            Play.Menu();
            Play.Click("Quit");
            Assert.True(Host.HasQuit);
        }

        [Fact]
        public void EndHomeGoesBackToMenu()
        {
            Play.Menu();
            // One frame is run after loading End so its Home button exists before the click.
            SceneManager.LoadScene("End");
            Host.Frame();
            Play.Click("Home");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void UpdateGameRebuildsEachClassWithItsState()
        {
            var room = Play.CreateRoom();
            var level = new Level1();
            ((Chest)level.Buildings[0]).Items.Add(new Sword { Life = 1 });
            level.PositionedItems.Add(new PositionedItem(1, 2, null, new Cake()));
            var wolf = (Wolf)level.Creatures[0];
            (wolf.FollowParticipation, wolf.IsFighting, wolf.TargetPoint) = (7, true, new Point(3, 4));

            // The frame after UpdateGame lets the rebuilt objects appear in the scene before they
            // are inspected.
            room.UpdateGame(JObject.FromObject(level));
            Host.Frame();

            var game = room.Game;
            Assert.Equal(new[] { typeof(Chest), typeof(Chest), typeof(Chest), typeof(House), typeof(Campfire) }, game.Buildings.Select(building => building.GetType()));
            var items = ((Chest)game.Buildings[0]).Items;
            Assert.Equal(new[] { typeof(Sword), typeof(LifePotion), typeof(Sword) }, items.Select(item => item.GetType()));
            Assert.Equal(1, ((Sword)items[2]).Life);
            Assert.IsType<Cake>(game.PositionedItems.Single().Item);
            var rebuilt = Assert.IsType<Wolf>(game.Creatures[0]);
            // The wolf keeps id 1 and every field set above, and being in a fight it is spawned
            // from the Wolf-fight prefab.
            Assert.Equal((1, 7, true, 3f, 4f), (rebuilt.Id, rebuilt.FollowParticipation, rebuilt.IsFighting, rebuilt.TargetPoint.X, rebuilt.TargetPoint.Y));
            Assert.Equal("Wolf-fight(Clone)", rebuilt.GameObject.name);
            Assert.Equal(5, game.Creatures.OfType<Wolf>().Count());
        }

        [Fact]
        public void WolfPathFollowsTheWaypoints()
        {
            var points = PointsManager.GetPoints();
            var path = Dijkstra.FindShortestPath(points[0], points[5]);
            // Going from waypoint 0 to 5 visits every waypoint in index order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, path.Select(point => points.IndexOf(point)));
            Assert.Same(points[3], Dijkstra.FindClosestPoint(new Point(0.5f, 1.5f), points));
        }

        [Fact]
        public void MapMatrixKeepsToTheTiles()
        {
            // Two tiles at cells x -1 and x 0 of row 0: points inside them are walkable, while x
            // 1.1, y -0.1 and x -40 fall outside them.
            var tileMap = new GameObject("Tilemap").AddComponent<Tilemap>();
            tileMap.SetTile(new Vector3Int(-1, 0, 0), new Tile());
            tileMap.SetTile(new Vector3Int(0, 0, 0), new Tile());
            MapMatrix.GenerateMatrix(tileMap);
            Assert.True(MapMatrix.CanIGoThere(-0.5f, 0.9f));
            Assert.True(MapMatrix.CanIGoThere(0.9f, 0f));
            Assert.False(MapMatrix.CanIGoThere(1.1f, 0f));
            Assert.False(MapMatrix.CanIGoThere(0f, -0.1f));
            Assert.False(MapMatrix.CanIGoThere(-40f, 0f));
        }
    }
}
