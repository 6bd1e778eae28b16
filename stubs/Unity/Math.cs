// Stand-in for the Unity engine's (UnityEngine) vectors, bounds and Mathf.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is exact per component, as a record struct gives; Unity's Vector2 == treats
    /// vectors within a tiny tolerance as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            var dx = target.x - current.x;
            var dy = target.y - current.y;
            var distance = (float)Math.Sqrt(dx * dx + dy * dy);
            if (distance <= maxDistanceDelta)
            {
                return target;
            }
            return new Vector2(current.x + dx / distance * maxDistanceDelta, current.y + dy / distance * maxDistanceDelta);
        }
    }

    public record struct Vector3(float x, float y, float z);

    public record struct Vector3Int(int x, int y, int z);

    public struct BoundsInt
    {
        public int xMin, yMin, xMax, yMax;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }
}
