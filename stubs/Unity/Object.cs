// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and behaviours,
// and the prefab assets that Resources loads, as the game's scripts use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        private static bool IsNull(Object o) => o is null || o.destroyed;

        /// A destroyed object compares equal to null; a destroyed game object leaves its scene with its components.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            // Destruction takes effect at once here, whereas Unity destroys the object only after
            // the current Update loop.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                Host.Objects.Remove(gameObject);
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).scene = null;
        }

        public static GameObject Instantiate(GameObject original)
        {
            // The clone gets only the name, a Transform and the position; Unity's Instantiate
            // copies every component and child of the original.
            var clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = original.transform.position;
            return clone;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Host.Objects.SelectMany(gameObject => gameObject.components).OfType<T>().ToArray();
        }
    }

    public enum FindObjectsSortMode
    {
        None
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        /// The scene that holds it; null once DontDestroyOnLoad.
        internal string scene;
        public Transform transform { get; }

        public GameObject(string name = "New Game Object") : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (live)
            {
                scene = SceneManager.GetActiveScene().name;
                Host.Objects.Add(this);
            }
        }

        /// Awake is called at once, Start before the behaviour's first Update.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Host.Call(behaviour, "Awake");
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public static class Resources
    {
        /// Reads the prefab assets (*.prefab) of Assets/Resources/{path} beside the program, by name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // Each prefab is a bare game object with only a name and a Transform, outside the live
            // objects; Unity loads the full asset.
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path), "*.prefab")
                .Select(file => new GameObject(Path.GetFileNameWithoutExtension(file), false)).OfType<T>().ToArray();
        }
    }
}
