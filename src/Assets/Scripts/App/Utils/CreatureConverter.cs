/*
 * Reads a JSON creature as a Wolf when its "Type" field is "Wolf", through the shared type
 * converter.
 */
using App.Creatures;
using System;
using System.Collections.Generic;

namespace App.Utils
{
    public class CreatureConverter : TypeConverter<Creature>
    {
        public CreatureConverter() : base(new Dictionary<string, Type>
        {
            ["Wolf"] = typeof(Wolf)
        })
        {
        }
    }
}
