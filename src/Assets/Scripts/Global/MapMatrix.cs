/*
 * Builds a static 66 by 50 walkability grid from a tilemap and answers whether a world position
 * lies on a tiled cell. GenerateMatrix must run before CanIGoThere, since it is what allocates
 * Matrix. Both methods shift coordinates by the same offsets, so tile cells and world positions
 * map to the same indices.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace App.Global { 
    public class MapMatrix : MonoBehaviour
    {
        // Largeur et Hauteur de ta carte
        private static int _width = 66;
        private static int _height = 50;

        /// <summary>
        /// The offsets move tile coordinates into array indices: cell (-37, -28) lands at [0, 0].
        /// </summary>
        private static int _offsetX = 37;
        private static int _offsetY = 28;

        static public bool[,] Matrix { get; set;}

        public static void GenerateMatrix(Tilemap tileMap)
        {
            Matrix = new bool[_width, _height];
            BoundsInt bounds = tileMap.cellBounds;
            for (int x = bounds.xMin; x < bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    Vector3Int gridPos = new Vector3Int(x, y, 0); // z = 0 pour la GridMap principale
                    if (tileMap.GetTile(gridPos) != null)
                    {
                        int adjustedX = x + _offsetX;
                        int adjustedY = y + _offsetY;
                        // Tiles that fall outside the grid after the offset are dropped; for
                        // example, a tile at x = -40 becomes -3 and is ignored.
                        if (adjustedX >= 0 && adjustedX < _width && adjustedY >= 0 && adjustedY < _height) {
                            Matrix[adjustedX, adjustedY] = true;
                        }
                    }
                }
            }
        }

        public static bool CanIGoThere(float x, float y)
        {
            // The coordinate is floored before the offset is added, so x = -0.5 becomes -1, which
            // gives index 36.
            int adjustedX = Mathf.FloorToInt(x) + _offsetX;
            int adjustedY = Mathf.FloorToInt(y) + _offsetY;


            // Positions outside the grid count as blocked instead of raising an out-of-range
            // error.
            if (adjustedX < 0 || adjustedY < 0 || adjustedX >= _width || adjustedY >= _height)
            {
                return false;
            }

            // Vérifie si la case contient une tuile
            return Matrix[adjustedX, adjustedY];
        }

    }
}
