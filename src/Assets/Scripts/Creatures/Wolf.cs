/*
 * Drives an enemy wolf that locks onto the first participation it interacts with, switches to its
 * fight prefab and drains that player's life in small hits. Room.Update calls Lives from its frame
 * loop, which chases the followed player over a waypoint graph: both positions are linked to their
 * closest graph points, Dijkstra finds the path, and the wolf walks toward one waypoint at a time.
 * Each newly chosen waypoint is broadcast with SendWolfData so other clients set the same
 * TargetPoint. A dead victim releases the wolf; a dead wolf leaves the game.
 */
using App.AI;
using App.Global;
using App.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace App.Creatures
{
    public class Wolf : Creature
    {
        private const float Speed = 0.2f;
        
        public int Id { get; }
        public bool IsFighting { get; set; }
        /// <summary>
        /// Id of the participation being chased, or -1 when free; Room resets it to -1 when that
        /// player disconnects or quits.
        /// </summary>
        public int FollowParticipation { get; set; }
        /// <summary>
        /// Next waypoint; null until a first path is found, and overwritten by values from other
        /// clients.
        /// </summary>
        public Point TargetPoint { get; set; }

        public Wolf(float x, float y, double life, int id, int followParticipation = -1) : base(x, y, life, "Wolf", TriggerType.WhileNearby)
        {
            IsFighting = false;
            TargetPoint = null;
            Id = id;
            FollowParticipation = followParticipation;
        }

        public override string GetAssociatePrefab()
        {
            return IsFighting ? "Wolf-fight" : "Wolf";
        }

        public override void Interact(Participation participation)
        {
            // Only a free wolf adopts the interacting player; one already following someone still
            // hits whoever interacts.
            if (FollowParticipation == -1)
            {
                FollowParticipation = participation.Id;
            }
            
            if (!IsFighting)
            {
                IsFighting = true;
                // The prefab is swapped once, on entering the fight, and the room is broadcast so
                // others see it.
                PrefabLoader.DestroyObject(GameObject);
                GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
                Room.Instance.SendRoomData(false);
            }

            Hit(participation.Person);
        }

        public override void Hit(Creature victim)
        {
            // 0.1 per interaction: a Person with 100 life falls after about 1000 of them,
            // respawns, and the wolf goes idle.
            if (!victim.TakeDamage(0.1))
            {
                IsFighting = false;
                FollowParticipation = -1;
                
                Room.Instance.SendRoomData(false);
            }
        }

        public override bool TakeDamage(double damage)
        {
            Life -= damage;
            if (Life <= 0)
            {
                PrefabLoader.DestroyObject(GameObject);
                Room.Instance.Game.Creatures.Remove(this);
                
                Room.Instance.SendRoomData(false);
                return false;
            }
            
            return true;
        }

        public override void Lives()
        {
            if (FollowParticipation == -1)
            {
                return;
            }
            
            var followIndex = Room.Instance.GetIndexOfPlayer(FollowParticipation);
            if (followIndex < 0 || followIndex >= Room.Instance.participations.Count)
            {
                return;
            }
            var follow = Room.Instance.participations[followIndex];
            // The wolf stays still while near the followed player.
            if(!Dijkstra.IsNearbyPoint(follow.Person.X, follow.Person.Y, X, Y))
            {
                var depart = new Point(X, Y);
                var arrivee = new Point(follow.Person.X, follow.Person.Y);
                if(TargetPoint == null)
                {
                    // New points are linked to their closest graph points so Dijkstra can route
                    // from arbitrary positions.
                    depart.Connect(Dijkstra.FindClosestPoint(depart, PointsManager.GetPoints()));
                    arrivee.Connect(Dijkstra.FindClosestPoint(arrivee, PointsManager.GetPoints()));
                    var chemin = Dijkstra.FindShortestPath(depart, arrivee);
                    // A one-point path gives no step, leaving TargetPoint null so the search
                    // repeats on the next call.
                    if(chemin.Count > 1)
                    {
                        TargetPoint = new Point(chemin[1].X, chemin[1].Y);
                    }

                    Room.Instance.SendWolfData(this);
                }
                else
                {
                    // On reaching the waypoint the path is recomputed, preferring the third point
                    // and falling back to the second.
                    if(Dijkstra.IsNearbyPoint(X, Y, TargetPoint.X, TargetPoint.Y) && follow.Id == FollowParticipation)
                    {                        
                        depart.Connect(Dijkstra.FindClosestPoint(depart, PointsManager.GetPoints()));
                        arrivee.Connect(Dijkstra.FindClosestPoint(arrivee, PointsManager.GetPoints()));
                        var chemin = Dijkstra.FindShortestPath(depart, arrivee);
                        if (chemin.Count > 2)
                        {
                            TargetPoint = new Point(chemin[2].X, chemin[2].Y);
                        }
                        else
                        {
                            TargetPoint = new Point(chemin[1].X, chemin[1].Y);
                        }

                        Room.Instance.SendWolfData(this);
                    }
                    else
                    {
                        // Between waypoints the wolf only moves; no message is sent.
                        var position = Calculation.Move(GameObject, TargetPoint.X, TargetPoint.Y, 2);
                        X = position.x;
                        Y = position.y;
                    }
                }
            }
        }
    }
}
