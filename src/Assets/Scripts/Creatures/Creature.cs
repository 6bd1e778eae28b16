/*
 * Base for creatures placed on the map: they hold a position, a type string that names their
 * prefab, and a life value kept between 0 and 100. CheckAndInteract combines a distance test with
 * a call counter so that Interact fires at most once every ten calls. The virtual Interact, Hit,
 * TakeDamage and Lives methods do nothing by default, and subclasses fill them in.
 */
using System;
using App.Global;
using App.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace App.Creatures
{
    public abstract class Creature : IPositioned
    {
        public float X { get; set; }
        public float Y { get; set; }
        [JsonIgnore]
        public GameObject GameObject { get; set; }
        public string Type { get; set; }
        public TriggerType TriggerType { get; set; }
        public bool HasTrigged { get; set; }
        public int CountInteraction { get; set; } = 0;

        private double _life;
        public double Life
        {
            get
            {
                return _life;
            }
            set
            {
                // Every write is clamped, and that includes the one in the constructor: setting
                // 130 stores 100, and setting -5 stores 0.
                _life = Math.Clamp(value, 0d, 100d);
            }
        }

        protected Creature(float x, float y, double life, string type, TriggerType triggerType)
        {
            X = x;
            Y = y;
            Type = type;
            Life = life;
            TriggerType = triggerType;
        }

        public bool IsNearby(float x, float y)
        {
            return Calculation.GetDistance(x, y, X, Y) < 1;
        }

        public virtual string GetAssociatePrefab()
        {
            return Type;
        }

        public virtual void Interact(Participation participation)
        {
            // Nothing.
        }

        public void CheckAndInteract(Participation participation)
        {
            // The counter is tested before it is incremented, and it goes up on every call, even
            // when the person is far away. So Interact can fire only on calls made with counts 0,
            // 10, 20 and so on, and only if the person is nearby at that moment.
            if (IsNearby(participation.Person.X, participation.Person.Y)  && (CountInteraction % 10 == 0))
            {
                Interact(participation);
            }
            CountInteraction++;
        }

        public virtual void Hit(Creature victim)
        {
            // Nothing.
        }

        public virtual bool TakeDamage(double damage)
        {
            // Because of the clamp, life never goes below zero: 30 life taking 50 damage stores 0
            // and returns false.
            Life -= damage;
            return Life > 0;
        }

        public virtual void Lives()
        {
            // Nothing.
        }
    }
}
