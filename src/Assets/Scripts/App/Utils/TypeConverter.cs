/*
 * Reads a polymorphic T from JSON: each subclass supplies a table from "Type" strings to concrete
 * classes, and ReadJson loads the object, looks up its "Type" and deserializes it into that class.
 * CanConvert matches T alone, so the nested ToObject call on the derived class does not re-enter
 * this converter. CanWrite is false, so Newtonsoft writes these objects with its default
 * behaviour.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace App.Utils
{
    /**<summary>
     * Recrée la bonne classe dérivée de T à partir de son champ "Type", avec son propre état
     * </summary>
     */
    public abstract class TypeConverter<T> : JsonConverter
    {
        private readonly Dictionary<string, Type> _types;

        protected TypeConverter(Dictionary<string, Type> types)
        {
            _types = types;
        }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var jObject = JObject.Load(reader);
            // {"Type":"Sword", …} in an ItemConverter becomes a Sword, with its other fields
            // filled by the same serializer.
            return jObject.ToObject(_types[jObject["Type"].ToString()], serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
