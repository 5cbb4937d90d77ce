using System.Collections.Generic;

namespace QuasaRia.Core.Logging
{
    /// <summary>
    /// Key and value properties added to every log event of the current scope.
    /// </summary>
    public interface IEventPropertyStore
    {
        void SetProperty(string key, object value);

        void SetProperty(string key, string value);

        void ClearProperty(string key);

        IReadOnlyCollection<KeyValuePair<string, string>> GetEventProperties();
    }
}
