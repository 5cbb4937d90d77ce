using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuasaRia.Core.Serialization
{
    /// <summary>
    /// Keeps references to one-dimensional arrays when PreserveReferencesHandling is on, which
    /// Json.NET does not do for arrays itself: an array is written as {"$id", "$values"} or
    /// {"$ref"} and read back from either form or from a plain JSON array.
    /// </summary>
    public class ArrayReferencePreservingConverter : JsonConverter
    {
        private const string RefProperty = "$ref";
        private const string IdProperty = "$id";
        private const string ValuesProperty = "$values";

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsArray && objectType.GetArrayRank() == 1;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            Type elementType = objectType.GetElementType();

            if (reader.TokenType == JsonToken.StartArray)
            {
                // Read as a list to avoid calling this converter again, then copy to an array.
                var list = (IList)serializer.Deserialize(reader, typeof(List<>).MakeGenericType(elementType));
                return ToArray(list, elementType);
            }

            JObject obj = JObject.Load(reader);

            var refId = (string)obj[RefProperty];
            if (refId != null)
            {
                return serializer.ReferenceResolver.ResolveReference(serializer, refId);
            }

            var values = obj[ValuesProperty] as JArray;
            if (values == null)
            {
                return null;
            }

            Array array = Array.CreateInstance(elementType, values.Count);

            // The array is registered before its items are read, so items can refer back to it.
            var id = (string)obj[IdProperty];
            if (id != null)
            {
                serializer.ReferenceResolver.AddReference(serializer, id, array);
            }

            for (int i = 0; i < values.Count; i++)
            {
                array.SetValue(values[i].ToObject(elementType, serializer), i);
            }

            return array;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            if (serializer.ReferenceResolver.IsReferenced(serializer, value))
            {
                writer.WritePropertyName(RefProperty);
                writer.WriteValue(serializer.ReferenceResolver.GetReference(serializer, value));
            }
            else
            {
                writer.WritePropertyName(IdProperty);
                writer.WriteValue(serializer.ReferenceResolver.GetReference(serializer, value));
                writer.WritePropertyName(ValuesProperty);
                writer.WriteStartArray();
                foreach (object item in (Array)value)
                {
                    serializer.Serialize(writer, item);
                }
                writer.WriteEndArray();
            }

            writer.WriteEndObject();
        }

        private static Array ToArray(IList list, Type elementType)
        {
            if (list == null)
            {
                return null;
            }

            Array array = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }
}
