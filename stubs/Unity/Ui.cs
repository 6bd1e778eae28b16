// Stand-in for Unity's UI and scene components: UnityEngine.Events, UnityEngine.UI (Button),
// TMPro (TextMeshPro texts and input fields), UnityEngine.Tilemaps and Unity.Cinemachine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction _calls;
        public void AddListener(UnityAction call) => _calls += call;
        public void Invoke() => _calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls;
        public void AddListener(UnityAction<T0> call) => _calls += call;
        public void Invoke(T0 arg0) => _calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new();
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string _text = "";
        public UnityEvent<string> onValueChanged { get; } = new();

        /// A new value calls the onValueChanged listeners.
        public string text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tile : TileBase
    {
    }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new();

        /// The smallest bounds holding every tile (max exclusive).
        public BoundsInt cellBounds => _tiles.Count == 0 ? default : new BoundsInt
        {
            xMin = _tiles.Keys.Min(cell => cell.x), xMax = _tiles.Keys.Max(cell => cell.x) + 1,
            yMin = _tiles.Keys.Min(cell => cell.y), yMax = _tiles.Keys.Max(cell => cell.y) + 1
        };

        public TileBase GetTile(Vector3Int position) => _tiles.GetValueOrDefault(position);

        public void SetTile(Vector3Int position, TileBase tile) => _tiles[position] = tile;
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        /// <summary>
        /// Setting Follow or LookAt moves nothing in this stub; in Cinemachine the camera tracks
        /// these targets.
        /// </summary>
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
    }
}
