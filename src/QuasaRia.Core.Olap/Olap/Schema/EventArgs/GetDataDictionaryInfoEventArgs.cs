/*
 * Schema event that collects data dictionary fields; handlers add to the Result multi-value map,
 * grouped by string key.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Olap.Schema.DataDictionary;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetDataDictionaryInfoEventArgs : SchemaInterceptorEventArgs
    {
        public MultiValueDictionary<string, Field> Result { get; } = new MultiValueDictionary<string, Field>();
    }
}
