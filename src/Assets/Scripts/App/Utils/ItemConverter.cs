/*
 * Reads a JSON item as a Sword, LifePotion or Cake by its "Type" field, where "Potion-life" names
 * the life potion.
 */
using App.Items;
using App.Items.Potions;
using System;
using System.Collections.Generic;

namespace App.Utils
{
    public class ItemConverter : TypeConverter<Item>
    {
        public ItemConverter() : base(new Dictionary<string, Type>
        {
            ["Sword"] = typeof(Sword),
            ["Potion-life"] = typeof(LifePotion),
            ["Cake"] = typeof(Cake)
        })
        {
        }
    }
}
