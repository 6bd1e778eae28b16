/*
 * Chest that swaps its first stored item for the item in the person's right hand, once per
 * approach; an empty chest does nothing.
 */
using App.Global;
using App.Items;
using App.Utils;
using System.Collections.Generic;

namespace App.Buildings
{
    public class Chest : Building
    {
        public List<Item> Items { get; }
        public Chest(float x, float y, List<Item> items) : base(x, y, null, "Chest", TriggerType.OneTime)
        {
            this.Items = items;
        }

        public override void Interact(Participation participation)
        {
           this.TakeFirstItem(participation);
        }

        private void TakeFirstItem(Participation participation)
        {
            if (Items.Count > 0)
            {
                // The held item goes to the end before the first is taken, e.g. a chest with [A,
                // B] and C in hand becomes [B, C] and the person holds A.
                if (participation.Person.RightHandItem != null)
                {
                    Items.Add(participation.Person.RightHandItem);
                }
                var firstItem = Items[0];
                Items.RemoveAt(0);
                participation.Person.RightHandItem = firstItem;
                participation.PushPersonToData();
                // The person's object is rebuilt from its prefab at the same position, so the
                // camera is then fixed on the new object and the data are sent out again.
                PrefabLoader.DestroyObject(participation.Person.GameObject);
                participation.Person.GameObject = PrefabLoader.Clone(participation.Person.GetAssociatePrefab(), participation.Person.X, participation.Person.Y);
                Room.Instance.FixCameraOnParticipation(participation);
                Room.Instance.SendParticipationData(false);
                Room.Instance.SendRoomData(false);
            } 
        }
    }
}
