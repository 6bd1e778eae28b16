using App.Global;
using System.Collections.Generic;
using System.Linq;

namespace App.Utils
{
    public static class MakeList
    {
        /**<summary>
         * Bâtiments, objets au sol et créatures du jeu en cours qui ont ce type de déclenchement,
         * dans une nouvelle liste que les interactions peuvent modifier pendant la boucle
         * </summary>
         */
        public static List<IPositioned> MakePositionedList(TriggerType triggerType)
        {
            var game = Room.Instance.Game;
            return game.Buildings.Cast<IPositioned>()
                .Concat(game.PositionedItems)
                .Concat(game.Creatures)
                .Where(positioned => positioned.TriggerType == triggerType)
                .ToList();
        }
    }
}
