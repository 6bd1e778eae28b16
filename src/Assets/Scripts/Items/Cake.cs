/*
 * Item of type "Cake"; its Use only writes a debug line and returns true.
 */
using UnityEngine;

namespace App.Items
{
    public class Cake: Item
    {
        public Cake()
            : base("Cake") { }

        public override bool Use()
        {
            Debug.Log("J'utilie la galette");

            return true;
        }
    }
}
