using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Utils
{
    public static class PrefabLoader
    {
        private static Dictionary<string, GameObject> _prefabs;

        /**<summary>
         * Charge les prefabs de Resources/Prefabs, par nom
         * </summary>
         */
        public static void LoadAllPrefabs()
        {
            _prefabs = Resources.LoadAll<GameObject>("Prefabs").ToDictionary(prefab => prefab.name);
        }

        /**<summary>
         * Instancie le prefab nommé à la position (x, y)
         * </summary>
         */
        public static GameObject Clone(string name, float x, float y)
        {
            var clone = Object.Instantiate(_prefabs[name]);
            clone.transform.position = new Vector3(x, y, 0);
            return clone;
        }

        public static void DestroyObject(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }
}
