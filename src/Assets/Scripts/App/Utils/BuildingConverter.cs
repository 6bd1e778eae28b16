/*
 * Maps the "Type" values Chest, House and Campfire to their Building classes for the shared JSON
 * type converter.
 */
using App.Buildings;
using System;
using System.Collections.Generic;

namespace App.Utils
{
    public class BuildingConverter : TypeConverter<Building>
    {
        public BuildingConverter() : base(new Dictionary<string, Type>
        {
            ["Chest"] = typeof(Chest),
            ["House"] = typeof(House),
            ["Campfire"] = typeof(Campfire)
        })
        {
        }
    }
}
