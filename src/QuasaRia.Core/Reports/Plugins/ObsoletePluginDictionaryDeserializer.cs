using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Plugins
{
    /// <summary>
    /// Json converter to deserialize an entry of the old plugin dictionary as a <see cref="KeyValuePair{TKey, TValue}"/> of strings.
    /// </summary>
    public class ObsoletePluginDictionaryDeserializer : JsonConverter
    {
        /// <summary>
        /// Read a <see cref="KeyValuePair{TKey, TValue}"/> of strings from json.
        /// </summary>
        /// <param name="reader">Json reader to read the serialized object.</param>
        /// <param name="objectType">Type of object.</param>
        /// <param name="existingValue">Current value of the json object, if any.</param>
        /// <param name="serializer">Json serializer</param>
        /// <returns>The deserialized <see cref="KeyValuePair{TKey, TValue}"/>.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string key = null;
            string value = null;
            // Expects a JSON object of two string properties: each pair of reads moves past a
            // property name to its value, so the first value is the key and the second the value;
            // the final read consumes the closing brace.
            if (reader.Read() && reader.Read())
            {
                key = (string)reader.Value;
                if (reader.Read() && reader.Read())
                {
                    value = (string)reader.Value; 
                    reader.Read(); // read end of entire object
                }
            }

            // Missing entries give null for the key or value instead of an exception.
            return new KeyValuePair<string, string>(key, value);
        }
        
        /// <summary>
        /// Not used.
        /// </summary>
        /// <exception cref="NotSupportedException">Always.</exception>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Read-only converter: applied explicitly to the obsolete dictionary and never used to
            // write.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Not used.
        /// </summary>
        /// <exception cref="NotSupportedException">Always.</exception>
        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }
    }
}
