using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.Creatures;
using App.Global;
using App.Services;
using Example;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// The game as the example joins it, on the engine stand-in, against the backend stand-in started once.
    public static class Play
    {
        /// <summary>
        /// Filled by the handler added in the static constructor; Menu clears it, so it holds only
        /// the current test's messages.
        /// </summary>
        public static readonly List<string> Logs = new();

        /// <summary>
        /// Runs once, before Play is first used, so the server is started a single time; a second
        /// start would find ports 8000 and 6001 already taken.
        /// </summary>
        static Play()
        {
            GameServer.Server.Build().StartAsync().Wait();
            Scenes.Register();
            Application.logMessageReceived += (message, stackTrace, type) => Logs.Add($"{type}: {message}");
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 400)
        {
            // The condition is checked before each frame and once more on return. With the default
            // 400 frames and a 5 ms sleep each, it sleeps at least two seconds before giving up.
            for (var frame = 0; frame < maxFrames && !condition(); frame++)
            {
                Host.Frame();
                Thread.Sleep(5);
            }
            return condition();
        }

        /// Frames until the messages sent so far have come back.
        public static void Settle() => RunUntil(() => false, 40);

        /// <summary>
        /// The game's continuations are posted to the host's context and run only inside
        /// Host.Frame, so a task is waited on by running frames rather than by blocking on it.
        /// </summary>
        public static void Wait(Task task) => Assert.True(RunUntil(() => task.IsCompleted));

        public static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }

        /// The Menu scene with a device, and no Room left from another test.
        public static void Menu()
        {
            // Lets a Room still loading from a previous test finish before it is destroyed.
            RunUntil(() => Room.Instance == null || Room.Instance.isLoaded);
            if (Room.Instance != null)
            {
                Object.Destroy(Room.Instance.gameObject);
            }
            SceneManager.LoadScene("Menu");
            // The wait ends only once the DeviceToken key is set. PlayerPrefs is kept in memory
            // for the whole run, so only the first test actually waits for the device request.
            Assert.True(RunUntil(() => PlayerPrefs.HasKey("DeviceToken")));
            Host.Frame();
            Logs.Clear();
        }

        public static void Click(string button)
        {
            // First throws when no button has that name. The handlers are invoked directly, with
            // no click event.
            Object.FindObjectsByType<Button>(FindObjectsSortMode.None).First(candidate => candidate.name == button).onClick.Invoke();
        }

        /// Menu, Create, and the room loaded.
        public static Room CreateRoom()
        {
            Menu();
            Click("Create");
            // The collected logs are the failure message, so a room that never loads shows what
            // the game reported.
            Assert.True(RunUntil(() => Room.Instance != null && Room.Instance.isLoaded), string.Join("\n", Logs));
            Host.Frame();
            return Room.Instance;
        }

        public static Person Me => Room.Instance.GetMyParticipation().Person;

        public static void Hold(KeyCode key, int frames)
        {
            // Press marks the key as pressed for the first frame only and held for every frame
            // until Release. Settle then lets the resulting messages come back.
            Input.Press(key);
            for (var frame = 0; frame < frames; frame++)
            {
                Host.Frame();
            }
            Input.Release(key);
            Settle();
        }

        /// Puts the player's movement at (x, y); the next move starts from there.
        public static void Teleport(float x, float y)
        {
            // The field is found by its name as a string. If it were renamed, GetField would
            // return null and SetValue would throw.
            typeof(PlayerMovement).GetField("_position", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Object.FindFirstObjectByType<PlayerMovement>(), new Vector2(x, y));
        }

        /// <summary>
        /// Searches creatures, then buildings. First throws if none is of type T.
        /// </summary>
        public static T Of<T>() => Room.Instance.Game.Creatures.Concat<object>(Room.Instance.Game.Buildings).OfType<T>().First();
    }

    /// A second player of the room, through the game's own Request and PusherService.
    public class Peer
    {
        public readonly List<(string name, JObject message)> Events = new();
        public readonly JObject Answer;
        public int Id => Answer["id"].ToObject<int>();
        private readonly PusherService _pusher;

        /// <summary>
        /// Joins with a Person at (-20, 12) with 100 life. The answer carries the room, and the
        /// room's id names the channel the server triggers on.
        /// </summary>
        public Peer(int roomToken)
        {
            var joined = Request.Post(new JObject
            {
                ["roomToken"] = roomToken,
                ["data"] = new JObject { ["Finished"] = false, ["Person"] = JObject.FromObject(new Person(-20f, 12f, 100, null)) }
            }, "/api/participations");
            Answer = Play.Wait(joined).content;
            _pusher = new PusherService($"channel-room-{Answer["room"]["id"]}");
            Play.Wait(_pusher.Initialize());
            // Events with other names are not recorded.
            foreach (var name in new[] { "event-room", "event-newParticipation", "event-participation", "event-wolf", "event-finished", "event-disconnect" })
            {
                _pusher.BindEvent(name, message => Events.Add((name, message)));
            }
        }

        /// <summary>
        /// Gives null when no event of that name has arrived, because the default tuple's message
        /// is null.
        /// </summary>
        public JObject Last(string name) => Events.LastOrDefault(received => received.name == name).message;

        /// Sends as this player, and frames until the message has come back.
        public void Send(string eventName, JObject data, bool asParticipation = true)
        {
            var received = Events.Count;
            _pusher.OnPusherSended(new JObject
            {
                ["event"] = eventName,
                [asParticipation ? "participation" : "room"] = asParticipation ? $"api/participations/{Id}" : $"api/rooms/{Answer["room"]["id"]}",
                ["data"] = data
            }, false);
            // The result is not asserted: a message that never comes back costs 400 frames but
            // does not fail here.
            Play.RunUntil(() => Events.Count > received);
            Play.Settle();
        }
    }
}
