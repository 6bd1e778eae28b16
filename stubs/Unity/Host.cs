// Stand-in for the Unity player (UnityEngine, UnityEngine.SceneManagement): the frame loop, scenes,
// Time, Input, PlayerPrefs (in memory), Debug and Application. Host is not a Unity API: it is what the
// program that plays Unity's part calls to register scenes and run frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> Objects = new();
        internal static readonly Dictionary<string, Action> Scenes = new();
        private static readonly MainLoopContext Context = new();
        public static bool HasQuit { get; internal set; }

        /// Registers a scene: build creates its objects when SceneManager.LoadScene loads it.
        public static void AddScene(string name, Action build)
        {
            Scenes[name] = build;
        }

        /// One frame: Start on new behaviours, Update on the others, then the async continuations posted since the last frame.
        public static void Frame(float deltaTime = 1f / 60)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.deltaTime = deltaTime;
            foreach (var behaviour in Behaviours().Where(behaviour => !behaviour.started).ToList())
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Behaviours().Where(behaviour => behaviour.started).ToList())
            {
                Call(behaviour, "Update");
            }
            Input.EndFrame();
            Context.Run();
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Objects.SelectMany(gameObject => gameObject.components).OfType<MonoBehaviour>();
        }

        /// Calls a behaviour's message, whatever its access; an exception is logged and the loop goes on.
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            if (behaviour == null)
            {
                return;
            }
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        private sealed class MainLoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new();

            public override void Post(SendOrPostCallback callback, object state)
            {
                _posted.Enqueue((callback, state));
            }

            public void Run()
            {
                for (var count = _posted.Count; count > 0 && _posted.TryDequeue(out var work); count--)
                {
                    try
                    {
                        work.Item1(work.Item2);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        A, D, E, P, S, W, Space, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new();
        private static readonly HashSet<KeyCode> Down = new();

        public static bool GetKey(KeyCode key) => Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        /// Host side: a key goes down (pressed for this frame, held until released).
        public static void Press(KeyCode key)
        {
            if (Held.Add(key))
            {
                Down.Add(key);
            }
        }

        public static void Release(KeyCode key) => Held.Remove(key);

        internal static void EndFrame() => Down.Clear();
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> Values = new();

        public static void SetString(string key, string value) => Values[key] = value;

        public static string GetString(string key) => Values.GetValueOrDefault(key, "");

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);
    }

    public enum LogType
    {
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Report(message.ToString(), "", LogType.Log);

        public static void LogException(Exception exception) => Application.Report(exception.Message, exception.StackTrace, LogType.Exception);
    }

    public static class Application
    {
        public static event Action<string, string, LogType> logMessageReceived;

        internal static void Report(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}\n{stackTrace}");
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        /// OnApplicationQuit on every live behaviour; the host stops once HasQuit is set.
        public static void Quit()
        {
            foreach (var behaviour in Host.Behaviours().ToList())
            {
                Host.Call(behaviour, "OnApplicationQuit");
            }
            Host.HasQuit = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string _active = "";

        public static Scene GetActiveScene() => new() { name = _active };

        /// Destroys the objects of the scene that was loaded (not those kept by DontDestroyOnLoad) and builds the new one.
        public static void LoadScene(string sceneName)
        {
            Host.Objects.Where(gameObject => gameObject.scene != null).ToList().ForEach(Object.Destroy);
            _active = sceneName;
            Host.Scenes[sceneName]();
        }
    }
}
