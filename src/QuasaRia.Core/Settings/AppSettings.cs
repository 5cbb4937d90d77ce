/*
 * Reads typed configuration values, with an in-memory override layer that Set fills and Get checks
 * first. Overrides never reach the underlying IConfiguration.
 */
using QuasaRia.Core.Contracts;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace QuasaRia.Core.Settings
{
    public class AppSettings : IAppSettings
    {
        private readonly IConfiguration configuration;
        private readonly Dictionary<string, object> settingsOverrideCache = new Dictionary<string, object>();
        public AppSettings(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public T Get<T>(string appSettingKey, T? defaultValue = default)
        {
            if (settingsOverrideCache.TryGetValue(appSettingKey, out object obj))
            {
                // The stored object is cast directly, so Set<int>("x", 5) followed by
                // Get<long>("x") throws InvalidCastException, because a boxed int cannot unbox to
                // long.
                return (T)obj;
            }

            // Falls back to configuration, returning defaultValue when the key is absent.
            return configuration.GetValue<T?>(appSettingKey, defaultValue);
        }

        public void Set<T>(string appSettingKey, T value)
        {
            Contract.RequiresNotNullOrEmpty(appSettingKey, nameof(appSettingKey));

            settingsOverrideCache[appSettingKey] = value;
        }
    }
}
