/*
 * Keeps a mutable set of string key/value properties in a dictionary. Callers set, overwrite or
 * clear entries by key. GetEventProperties hands back the dictionary itself, so later changes show
 * through to anyone already holding it. Object values are turned into strings first, and both key
 * and value must be non-empty.
 */
using System.Collections.Generic;
using QuasaRia.Core;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Logging;

namespace QuasaRia.SharedClientServices.Logging
{
    public class EventPropertyStore : IEventPropertyStore
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, so "User" and "user" are separate
        /// entries.
        /// </summary>
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public void ClearProperty(string key)
        {
            properties.Remove(key);
        }

        public IReadOnlyCollection<KeyValuePair<string, string>> GetEventProperties()
        {
            return properties;
        }

        /// <summary>
        /// A null value passes null on, and a value whose ToString() returns an empty string passes
        /// that on. Both then meet the non-empty check in the string overload.
        /// </summary>
        public void SetProperty(string key, object value)
        {
            SetProperty(key, value?.ToString());
        }
                
        public void SetProperty(string key, string value)
        {
            Contract.RequiresNotNullOrEmpty(key, nameof(key));
            Contract.RequiresNotNullOrEmpty(value, nameof(value));
            
            // The key and value checks come first. After that, only in debug configuration, five
            // reserved names are asserted against. In other configurations any non-empty key is
            // stored.
            CheckNotSettingCommonProperties(key);

            // The indexer adds a new key or replaces an existing one, so setting the same key
            // twice keeps the later value.
            properties[key] = value;
        }

        private void CheckNotSettingCommonProperties(string key)
        {
            if (Core.RuntimeInfo.ConfigurationMode.IsDebug)
            {
                // Check for other added properties that we should not be setting here,
                // because those common properties are added via the LogEventEnricher
                Contract.Requires(key != "AppName", "The property to be added is already enriched via the LogEventEnricher");
                Contract.Requires(key != "AppVersion", "The property to be added is already enriched via the LogEventEnricher");
                Contract.Requires(key != "Username", "The property to be added is already enriched via the LogEventEnricher");
                Contract.Requires(key != "MachineName", "The property to be added is already enriched via the LogEventEnricher");
                Contract.Requires(key != "QuasaRiaServerUrl", "The property to be added is already enriched via the LogEventEnricher");
            }
        }
    }
}
