/*
 * Graph node with fixed coordinates and a weighted, undirected adjacency map that Connect fills.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace App.AI
{
    public class Point
    {
        public float X { get; }
        public float Y { get; }
        /// <summary>
        /// Keys compare by reference, so two Points at the same coordinates are separate nodes; the
        /// map is cyclic and left out of JSON.
        /// </summary>
        [JsonIgnore]
        public Dictionary<Point, float> Neighbors { get; } // Neighbors and their distance

        public Point(float x, float y)
        {
            X = x;
            Y = y;
            Neighbors = new Dictionary<Point, float>();
        }

        public void Connect(Point other)
        {
            // Calculate distance and store it in both directions
            float distance = (float)Math.Sqrt(Math.Pow(this.X - other.X, 2) + Math.Pow(this.Y - other.Y, 2));
            // Euclidean edge weight, e.g. (0,1) to (5.5,-5.5) gives sqrt(72.5) ≈ 8.51; connecting
            // the same pair again overwrites it.
            this.Neighbors[other] = distance;
            other.Neighbors[this] = distance;
        }

        public override string ToString()
        {
            return $"X: {this.X}, Y: {this.Y}";
        }
    }
}
