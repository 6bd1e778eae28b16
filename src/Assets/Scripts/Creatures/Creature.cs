using System;
using App.Global;
using App.Items;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Items
{
    public abstract class Creature : IPositioned
    {
        private double _life;
        public double Life
        {
            get
            {
                return this._life;
            }

            set
            {
                this._life = Math.Clamp(value, 0, 100); ;
            }
        }
        public float X { get; set; }
        public float Y { get; set; }
        [JsonIgnore] public GameObject GameObject { get; set; }
        public string Type { get; set; }
        public TriggerType TriggerType { get; set; }
        public bool HasTrigged { get; set; } = false;
        public int CountInteraction { get; set; }

        public Creature(
            float x, 
            float y,
            double life,
            string type,
            TriggerType triggerType
        ) {
            this.X = x;
            this.Y = y;
            this.Type = type;
            this.Life = life;
            this.TriggerType = triggerType;
        }

        public bool IsNearby(float x, float y)
        {
            return Calculation.GetDistance(
                x, y,
                this.X, this.Y
            ) < 1;
        }

        public virtual string GetAssociatePrefab() 
        {
            return this.Type;
        }

        public virtual void Interact(Participation participation) { }
        public void CheckAndInteract(Participation participation)
        {
            if (this.IsNearby(participation.Person.X, participation.Person.Y))
            {
                Interact(participation);
            }
        }

        public virtual void Hit(Creature victim) { }

        public virtual bool TakeDamage(double damage) 
        {
            this.Life -= damage;

            return this.Life > 0;
        }
    }
}
