/*
 * Builds a MetadataResponse from a JSON object by reading its metadataType, missingKeys and
 * records properties. The records array holds objects that are each expected to have a single key,
 * and these are merged into one dictionary keyed by lookup key. An empty object, or one with more
 * than one key, is logged as a warning. The logger is resolved from the IoC container each time a
 * converter instance is created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaRia.Core.Logging;
using QuasaRia.Core.IoC;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Models.JsonConverters
{
    public class MetadataResponseJsonConverter : JsonConverter
    {
        IOldLogger logger = IocContainer.Instance.Get<IOldLogger>();

        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert == typeof(MetadataResponse);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);
            
            // All three properties must be present. If one is missing, the indexer returns null
            // and the ToObject call on it throws.
            string metadataType = item["metadataType"].ToObject<string>();  
            List<string> missingKeys = item["missingKeys"].ToObject<List<string>>();
            List<Dictionary<string, MetadataRecord>> recordItems =  item["records"].ToObject<List<Dictionary<string, MetadataRecord>>>();

            Dictionary<string, MetadataRecord> records = new Dictionary<string, MetadataRecord> { };
            foreach(var recordItem in recordItems)
            {
                // An empty record object adds nothing to the result. It is only logged.
                if (recordItem.Keys.Count() == 0)
                {
                    logger.Warn<MetadataResponseJsonConverter>("Expected exactly 1 key in the Dictionary but didn't find any when deserializing records object.", null);
                }
                else
                {
                    if (recordItem.Keys.Count() > 1)
                    {
                        logger.Warn<MetadataResponseJsonConverter>("Expected exactly 1 key in the Dictionary but found several. Keys: " + string.Join(",", recordItem.Keys), null);
                    }

                    // Can lookups really have the same key across two or more different lookups? Apparently!

                    foreach (var key in recordItem.Keys)
                    {
                        // When a key repeats, the first occurrence is kept. For example, records
                        // [{"A": r1}, {"A": r2, "B": r3}] give A→r1 and B→r3, and the second
                        // object also triggers the several-keys warning.
                        if (!records.ContainsKey(key))
                        {
                            MetadataRecord metadataRecord = recordItem[key];
                            records.Add(key, metadataRecord);
                        }
                    }
                }
            }
            
            return new MetadataResponse { MetadataType = metadataType, MissingKeys = missingKeys, Records = records };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

}
