/*
 * Models a player's character, whose held item decides which prefab is shown and which combat,
 * dropping and dying change. After each such change the person is written back into the local
 * participation data, its prefab is rebuilt (re-attaching the camera), and the change is broadcast
 * through the Room singleton. UpdateMovement eases other players toward positions received from
 * the network.
 */
using System;
using System.Linq;
using App.Global;
using App.Items;
using App.Items.Potions;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Creatures
{
    public class Person : Creature
    {
        public Item RightHandItem {get; set; }
        /// <summary>
        /// Not serialized; Room sets it from received coordinates so UpdateMovement can glide
        /// toward them.
        /// </summary>
        [JsonIgnore]
        public Vector2 TargetPosition {get; set; }
        
        public Person(float x, float y, double life, Item rightHandItem) : base(x, y, life, "Chaperon", TriggerType.WhileNearby)
        {
            RightHandItem = rightHandItem;
            TargetPosition = new Vector2(x, y);
        }

        public override void Interact(Participation participation)
        {
            // Nothing.
        }

        public override string ToString()
        {
            return $"x: {X}, y: {Y}, life: {Life}, RightHandItem: {RightHandItem}, type: {Type}";
        }

        public override string GetAssociatePrefab()
        {
            if (RightHandItem != null)
            {
                // An unknown item type throws instead of falling back to the bare prefab.
                return RightHandItem.Type switch
                {
                    "Sword" => "Chaperon-sword",
                    "Potion-life" => "Chaperon-potion-life",
                    "Cake" => "Chaperon-cake",
                    _ => throw new Exception("Aucun Item associé.")
                };
            }

            return "Chaperon";
        }

        public void ThrowRightHandItem()
        {
            if (RightHandItem != null)
            {
                // The item is held aside because the person is pushed and redrawn empty-handed
                // before the item is placed on the ground.
                var tempItem = RightHandItem;
                RightHandItem = null;
                Room.Instance.GetMyParticipation().PushPersonToData();
                ReloadMyPrefab();
                
                // Drops the item two units to the right: a person at (-20, 12) leaves it at (-18,
                // 12).
                var onGroundPositionedItem = new PositionedItem(X + 2, Y, PrefabLoader.Clone(tempItem.Type, X + 2, Y), tempItem);
                Room.Instance.Game.PositionedItems.Add(onGroundPositionedItem);
                
                Room.Instance.SendParticipationData(false);
                Room.Instance.SendRoomData(false);
            }
        }

        public override void Hit(Creature victim)
        {
            if (RightHandItem is Sword sword)
            {
                // Use runs before the damage, so a sword's last strike still deals 40 before its
                // false return empties the hand.
                bool isAlive = sword.Use();
                
                victim.TakeDamage(40);
                if(!isAlive)
                {
                    RightHandItem = null;
                    Room.Instance.GetMyParticipation().PushPersonToData();
                    ReloadMyPrefab();
                    Room.Instance.SendParticipationData(false);
                }
            }
            else
            {
                victim.TakeDamage(5);
            }
        }

        public override bool TakeDamage(double damage)
        {
            Life -= damage;
            // Death respawns rather than removes: back to (-20, 12), the Level1 spawn, with full
            // life and the item lost.
            if (Life <= 0)
            {
                X = -20;
                Y = 12;
                Life = 100;
                RightHandItem = null;
                Room.Instance.GetMyParticipation().PushPersonToData();
                Room.Instance.SendParticipationData(false);
                ReloadMyPrefab();
                // False signals death; Wolf.Hit uses it to stop fighting and release its target.
                return false;
            }

            return true;
        }

        public void HitClosestHitable()
        {
            var hadHit = false;
            // Only the first creature within distance 1, in list order, is hit; the copy matters
            // because a killed Wolf removes itself from Creatures during Hit.
            foreach (var item in Room.Instance.Game.Creatures.ToList())
            {
                if(!hadHit && Calculation.GetDistance(X, Y, item.X, item.Y) < 1)
                {
                    Hit(item);
                    hadHit = true;
                }
            }
        }

        public void UseRightHandItem()
        {
            RightHandItem?.Use();
        }

        private void ReloadMyPrefab()
        {
            // The camera and PlayerMovement hang on the GameObject, so they are reattached after
            // each clone.
            PrefabLoader.DestroyObject(GameObject);
            GameObject = PrefabLoader.Clone(GetAssociatePrefab(), X, Y);
            Room.Instance.FixCameraOnParticipation(Room.Instance.GetMyParticipation());
        }

        public void UpdateMovement()
        {
            // Nothing can move before the first clone exists.
            if (GameObject == null)
            {
                return;
            }

            var positionNext = Calculation.Move(GameObject, TargetPosition.x, TargetPosition.y, 3);
            
            X = positionNext.x;
            Y = positionNext.y;
        }
    }
}
