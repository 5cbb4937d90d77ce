/*
 * A settable holder pairing a query text and identifier with its parameter collection.
 */
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Data
{
    public class GeneratedQueryForDebug
    {
        public string Query { get; set; }

        public string QueryIdentifier { get; set; }

        public QueryParameterCollection Parameters { get; set; }
    }
}
