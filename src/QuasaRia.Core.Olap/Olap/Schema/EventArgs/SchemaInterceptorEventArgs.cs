/*
 * Base for schema interceptor events. Handlers add each data source failure to one shared list,
 * and the event also carries the selected connections and whether planning schemas are included.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Events;
using QuasaRia.Core.Olap.Elements.Members.Connections;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class SchemaInterceptorEventArgs : PriorityEventHandlerEventArgs
    {
        public bool HasDataSourceExceptions => this.DataSourceExceptions.Any();

        public List<DataSourceException> DataSourceExceptions { get; } = new List<DataSourceException>();

        public ICollection<DataSourceException> UniqueDataSourceExceptions
        {
            get
            {
                if (DataSourceExceptions == null)
                {
                    return null;
                }

                // With zero or one entries, the list itself is returned, not a copy.
                if (DataSourceExceptions.Count <= 1)
                {
                    return DataSourceExceptions;
                }

                // Example: three exceptions where two are equal under ExceptionEqualityComparer
                // give a new list of two, keeping the first of the pair.
                var comparer = new ExceptionEqualityComparer();
                return DataSourceExceptions.Distinct(comparer).Cast<DataSourceException>().ToList();
            }
        }

        public IEnumerable<ConnectionMember> SelectedConnections { get; set; }
        public bool IncludePlanningSchemas { get; set; } = false;


    }
}
