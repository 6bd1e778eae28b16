/*
 * Finds routes over a graph of Point nodes joined through their Neighbors maps. FindShortestPath
 * first gathers every point reachable from start with GetAllPoints, runs Dijkstra's algorithm over
 * that set, then walks the predecessor map back from goal to build the route. FindClosestPoint and
 * IsNearbyPoint match free coordinates to graph points.
 */
using App.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.AI
{
    public static class Dijkstra
    {
        public static List<Point> FindShortestPath(Point start, Point goal)
        {
            Dictionary<Point, Point> previousNodes = new Dictionary<Point, Point>();
            Dictionary<Point, float> distances = new Dictionary<Point, float>();

            // Only points reachable from start get entries, so every distances lookup below finds
            // its key.
            var nodes = new List<Point>();
            foreach (var point in GetAllPoints(start))
            {
                distances[point] = float.MaxValue;
                nodes.Add(point);
            }
			distances[start] = 0;

            while (nodes.Count > 0)
            {
                // Sorts the remaining list on each pass to pick the unvisited node with the
                // smallest tentative distance; ties go to the earlier entry.
                Point closestNode = nodes.OrderBy(p => distances[p]).First();
                nodes.Remove(closestNode);

                // Point does not override equality, so this compares references, and goal must be
                // the same instance that is in the graph.
                if (closestNode == goal)
                {
                    break;
                }

                foreach (var neighbor in closestNode.Neighbors)
                {
                    float alt = distances[closestNode] + neighbor.Value;
                    if (alt < distances[neighbor.Key])
                    {
                        distances[neighbor.Key] = alt;
                        previousNodes[neighbor.Key] = closestNode;
                    }
                }
            }

            List<Point> path = new List<Point>();
            Point backtrackNode = goal;
            // If goal was never reached, or equals start, it has no predecessor and the result
            // holds goal alone.
            while (backtrackNode != null)
            {
                path.Insert(0, backtrackNode);
                backtrackNode = previousNodes.ContainsKey(backtrackNode) ? previousNodes[backtrackNode] : null;
            }

            return path;
        }

        private static HashSet<Point> GetAllPoints(Point start)
        {
            var allPoints = new HashSet<Point>();
            var queue = new Queue<Point>();

            queue.Enqueue(start);

            while (queue.Count > 0)
            {
                var point = queue.Dequeue();
                // Add returns false for a point already seen, which stops cycles in the undirected
                // graph from being walked again.
                if (allPoints.Add(point))
                {
                    foreach (var neighbor in point.Neighbors.Keys)
                    {
                        if (!allPoints.Contains(neighbor))
                        {
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }

            return allPoints;
        }

        public static Point FindClosestPoint(Point target, List<Point> points)
        {
            Point closestPoint = null;
            double closestDistance = double.MaxValue;

            // Returns null for an empty list; on equal distances the earlier point is kept.
            foreach (var point in points)
            {
                var distance = Calculation.GetDistance(point.X, point.Y, target.X, target.Y);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPoint = point;
                }
            }

            return closestPoint;
        }

        public static bool IsNearbyPoint(float xA, float yA, float xB, float yB)
        {
            // Inclusive, so a distance of exactly 1 counts as nearby, unlike Building.IsNearby,
            // which needs less than 1.
            return Calculation.GetDistance(xA, yA, xB, yB) <= 1f;
        }
    }
}
