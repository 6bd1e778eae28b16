using App.Global;
using UnityEngine;

namespace App.Utils
{
    public static class KeyboardActions
    {
        /**<summary>
         * Espace frappe la créature la plus proche, E utilise l'objet de la main droite
         * </summary>
         */
        public static void CheckKeyBoard()
        {
            var person = Room.Instance.GetMyParticipation().Person;
            if (Input.GetKeyDown(KeyCode.Space))
            {
                person.HitClosestHitable();
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                person.UseRightHandItem();
            }
        }
    }
}
