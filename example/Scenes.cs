// Plays Unity's part: the game's three scenes, built in code from its scripts and the scene objects they are given.
using System;
using App.Controller;
using App.Global;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace Example
{
    public static class Scenes
    {
        public static void Register()
        {
            // Menu scene: the game object names given here are the ones "click" matches and "look"
            // prints.
            Add("Menu", () =>
            {
                new GameObject("Initialization").AddComponent<Initialization>();
                var menu = new GameObject("Menu").AddComponent<Menu>();
                menu.tokenInput = new GameObject("TokenInput").AddComponent<TMP_InputField>();
                menu.createButton = new GameObject("Create").AddComponent<Button>();
                menu.joinButton = new GameObject("Join").AddComponent<Button>();
                menu.quitButton = new GameObject("Quit").AddComponent<Button>();
            });
            Add("Play", () =>
            {
                // Blank tiles over the whole area that MapMatrix covers
                var tileMap = new GameObject("Tilemap").AddComponent<Tilemap>();
                var tile = new Tile();
                // x runs from -37 to 28 and y from -28 to 21, so 66 × 50 = 3300 tiles, and
                // cellBounds spans -37..29 by -28..22.
                for (var x = -37; x < 29; x++)
                {
                    for (var y = -28; y < 22; y++)
                    {
                        tileMap.SetTile(new Vector3Int(x, y, 0), tile);
                    }
                }
                new GameObject("CinemachineCamera").AddComponent<CinemachineCamera>();
                var room = new GameObject("Room").AddComponent<Room>();
                // These fields are set after AddComponent has already called any Awake of Room, so
                // only Start, at the next frame, and later see them.
                room.tileMap = tileMap;
                room.lifeText = new GameObject("Life").AddComponent<TMP_Text>();
                room.tokenText = new GameObject("Token").AddComponent<TMP_Text>();
            });
            // End scene: the EndController gets its Home button the same way.
            Add("End", () => new GameObject("End").AddComponent<EndController>().homeButton = new GameObject("Home").AddComponent<Button>());
        }

        private static void Add(string name, Action build)
        {
            // Wraps each build so that every load of the scene prints "Scene NAME" before its
            // objects are created.
            Host.AddScene(name, () =>
            {
                Console.WriteLine($"Scene {name}");
                build();
            });
        }
    }
}
