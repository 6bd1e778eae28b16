/*
 * Healing potion of type "Potion-life". Use adds 50 life to the local participant, empties the
 * right hand, and sends the updated participation. It then rebuilds the person's object so the
 * change shows, and returns false.
 */
using App.Global;
using App.Items.Potions;
using App.Utils;
using UnityEngine;

namespace App.Items.Potions
{
    public class LifePotion: Potion
    {
        public LifePotion()
            : base("Potion-life") { }

        public override bool Use()
        {
            var participation = Room.Instance.GetMyParticipation();
            participation.Person.Life += 50;
            participation.Person.RightHandItem = null;

            // Data is pushed before sending because the life and hand changes were made directly
            // on Person.
            participation.PushPersonToData();

            Room.Instance.SendParticipationData(false);


            PrefabLoader.DestroyObject(participation.Person.GameObject);
            participation.Person.GameObject = PrefabLoader.Clone(
                participation.Person.GetAssociatePrefab(), 
                participation.Person.X, 
                participation.Person.Y
            );
            Room.Instance.FixCameraOnParticipation(participation);

            Debug.Log("jutilise LifePotion");

            return false;
        }

        public override string ToString()
        {
            return "Ma potion de soin";
        }
    }
}
