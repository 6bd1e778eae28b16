/*
 * Base for placed objects that react when a person comes close. Each CheckAndInteract call with a
 * participation tests the distance and, depending on TriggerType, calls the subclass's Interact
 * override.
 */
using App.Global;
using App.Items;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Buildings
{
    public class Building : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }
        [JsonIgnore]
        public GameObject GameObject { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Protected, so only subclasses such as Campfire, Chest and House create buildings; Type
        /// also names the prefab that GetAssociatePrefab returns.
        /// </summary>
        protected Building(float x, float y, GameObject gameObject, string type, TriggerType triggerType)
        {
            this.X = x;
            this.Y = y;
            this.GameObject = gameObject;
            this.Type = type;
            this.TriggerType = triggerType;
        }

        public bool IsNearby(float x, float y)
        {
            return Calculation.GetDistance(x, y, X, Y) < 1;
        }

        public string GetAssociatePrefab()
        {
            return Type;
        }
        public virtual void Interact(Participation participation) { }

        public TriggerType TriggerType { get; set; }
        public bool HasTrigged { get; set; }
        public int CountInteraction { get; set; }

        public void CheckAndInteract(Participation participation)
        {
            if (this.IsNearby(participation.Person.X, participation.Person.Y))
            {
                // Reads as (WhileNearby and count a multiple of 10) or (OneTime and not yet
                // triggered): a nearby WhileNearby building fires on calls 0, 10, 20 and so on,
                // and a OneTime one fires once per approach.
                if (this.TriggerType == TriggerType.WhileNearby && this.CountInteraction % 10 == 0 
                    || !this.HasTrigged && this.TriggerType == TriggerType.OneTime)
                {
                    this.HasTrigged = true;
                    this.Interact(participation);
                }
            }
            else
            {
                // Leaving the radius rearms a OneTime building for the next approach.
                this.HasTrigged = false;
            }
            // Every call is counted, near or far, so the WhileNearby cadence does not restart on
            // arrival.
            CountInteraction++;
        }
    }
}
