/*
 * Holds a level's state (ground items, buildings, creatures) plus spawn and goal points, and
 * decides when a player has finished. Room serializes it whole to create and broadcast a room and
 * rebuilds it with converters in UpdateGame; Level1 builds the starting layout.
 */
using App.Buildings;
using App.Creatures;
using App.Global;
using App.Items;
using App.Items.Potions;
using App.Utils;
using System.Collections.Generic;

namespace App.Games
{
    public class Game
    {
        public int Level { get; set; }
        public string Name { get; set; }
        public List<PositionedItem> PositionedItems { get; set; }
        public List<Building> Buildings { get; set; }
        public List<Creature> Creatures { get; set; }

        /// <summary>
        /// Private setters are not filled by Json.NET, so deserialization relies on the constructor
        /// parameters matching these names.
        /// </summary>
        public float SpawnX { get; private set; }
        public float SpawnY { get; private set; }
        public float EndX { get; private set; }
        public float EndY { get; private set; }

        public Game(int level, string name, float spawnX, float spawnY, float endX, float endY)
        {
            Level = level;
            Name = name;
            SpawnX = spawnX;
            SpawnY = spawnY;
            EndX = endX;
            EndY = endY;
        }

        public bool IsFinished(Person p)
        {
            // Both are required: within distance 1 of the end point, (10, -5) in Level1, while
            // holding a Cake.
            return Calculation.GetDistance(p.X, p.Y, EndX, EndY) < 1 && p.RightHandItem is Cake;
        }
    }

    public class Level1 : Game
    {
        /// <summary>
        /// Spawns at (-20, 12), the same point Person respawns at.
        /// </summary>
        public Level1() : base(1, "Le Petit Chaperon rouge", -20, 12, 10, -5)
        {
            var chestContent = new List<Item>() {
                new Sword(),
                new LifePotion() 
            };
            var chest = new Chest(-24.5f, 10.5f, chestContent);
            
            var chestContent2 = new List<Item>() {
                new Cake(),
                new LifePotion() 
            };
            var chest2 = new Chest(-1.5f, 0.5f, chestContent2);
            
            
            var chestContent3 = new List<Item>() {
                new Sword(),
                new Cake(),
                new LifePotion() 
            };
            var chest3 = new Chest(-24.5f, 1.5f, chestContent3);

            var house = new House(11, -20);
            var fire = new Campfire(-19.5f, 9.5f);
            
            var wolf = new Wolf(-19f, 5f, 100, 1);
            var wolf2 = new Wolf(5f, -3f, 100, 2);
            var wolf3 = new Wolf(5f, -8f, 100, 3);
            var wolf4 = new Wolf(-7f, -18.5f, 100, 4);
            var wolf5 = new Wolf(-31f, -7f, 100, 5);
            
            // Starts empty; Person.ThrowRightHandItem adds dropped items here.
            PositionedItems = new List<PositionedItem>();
            Buildings = new List<Building>() { chest, chest2, chest3, house, fire };
            Creatures = new List<Creature>() { wolf, wolf2, wolf3, wolf4, wolf5 };
        }
    }
}
