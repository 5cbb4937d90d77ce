/*
 * Describes an API field that is one part of a component; its identifier is formatted from the
 * whole field object.
 */
using System.Xml.Serialization;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api.ComponentFields
{
    [JsonObject(MemberSerialization.Fields)]
    public class ApiComponentField : ApiEntityField
    {
        /// <summary>
        /// Hands the field itself, not a name, to FormatComponentPartIdentifier, so the formatter
        /// can read any of its properties.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return dataSource.DataSourceProperties.FormatComponentPartIdentifier(Table, this);
        }
       
    }
}
