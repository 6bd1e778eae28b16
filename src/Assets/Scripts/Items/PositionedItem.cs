/*
 * An item lying on the map that the person picks up on contact. CheckAndInteract calls Interact
 * whenever the person is within distance 1; unlike Creature, there is no call throttle. Interact
 * moves any item already in the right hand back onto the map, puts this item in the hand, and
 * rebuilds the person's game object. It then removes this item from the game and sends both the
 * room data and the participation data.
 */
using App.Global;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Items
{
    public class PositionedItem : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }
        [JsonIgnore] public GameObject GameObject { get; set; }
        [JsonIgnore] public string Type { get; set; }
        public TriggerType TriggerType { get; set; }
        public Item Item { get; set; }
        public bool HasTrigged { get; set; } = false;
        public int CountInteraction { get; set; }

        public PositionedItem(
            float x,
            float y,
            GameObject gameObject,
            Item item
        ) {
            this.X = x;
            this.Y = y;
            this.GameObject = gameObject;
            this.Item = item;
            this.TriggerType = TriggerType.OneTime;
        }

        public string GetAssociatePrefab()
        {
            return this.Item.Type;
        }

        public void Interact(Participation participation)
        {
            if (participation.Person.RightHandItem != null)
            {
                var item = participation.Person.RightHandItem;

                // The displaced item is placed 2 units to the right of the person, so a person at
                // (5, 3) drops it at (7, 3); it is created with a null GameObject.
                PositionedItem positionedItem = new PositionedItem(
                    participation.Person.X + 2f, 
                    participation.Person.Y, 
                    null,
                    item
                );

                Room.Instance.Game.PositionedItems.Add(positionedItem);
            }

            participation.Person.RightHandItem = this.Item;
            // The right-hand change has to be pushed into Data before the participation data is
            // sent at the end.
            participation.PushPersonToData();

            // The person's object is destroyed and cloned again because its prefab comes from
            // Person.GetAssociatePrefab. The camera is then refixed onto the new object.
            PrefabLoader.DestroyObject(participation.Person.GameObject);
            participation.Person.GameObject = PrefabLoader.Clone(
                participation.Person.GetAssociatePrefab(), 
                participation.Person.X, 
                participation.Person.Y
            );

            Room.Instance.FixCameraOnParticipation(participation);

            PrefabLoader.DestroyObject(this.GameObject);

            // The item leaves the game's list before the room data is sent, so the sent room data
            // no longer contains it.
            Room.Instance.Game.PositionedItems.Remove(this);

            Room.Instance.SendRoomData(false);
            Room.Instance.SendParticipationData(false);
        }

        public bool IsNearby(float x, float y)
        {
            return Calculation.GetDistance(
                x, y,
                this.X, this.Y
            ) < 1;
        }

        public void CheckAndInteract(Participation participation)
        {
            if (this.IsNearby(participation.Person.X, participation.Person.Y))
            {
                Interact(participation);
            }
        }
    }
}
