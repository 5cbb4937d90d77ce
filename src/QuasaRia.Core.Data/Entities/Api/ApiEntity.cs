/*
 * Entity whose column-qualifying identifier and display text are both the raw Name, ignoring any
 * Alias and the data source's formatting.
 */
using QuasaRia.Core.Data.Connections.DataSources;

using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Entities.Api
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiEntity: Entity
    {
        public override string FormatIdentifierForColumn(DataSource dataSource)
        {
            return this.Name;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
