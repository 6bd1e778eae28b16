/*
 * Sword item with three uses: each Use lowers Life by one and returns false once Life reaches
 * zero. Starting from 3, the first two calls return true and the third returns false.
 */
using UnityEngine;

namespace App.Items
{
    public class Sword: Item
    {
        public int Life { get; set; }
        public Sword()
            : base("Sword")
        {
            this.Life = 3;
        }

        public override string ToString()
        {
            return "Mon épée";
        }

        public override bool Use()
        {
            Debug.Log("J'utilise mon épée");

            this.Life -= 1;
            if (this.Life <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
