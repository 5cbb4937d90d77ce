/*
 * Describes a field of an API-backed entity; it builds its query text from SelectClauseSyntax
 * rather than from the column name that the base Column uses.
 */
using System.Xml.Serialization;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api
{
    [JsonObject(MemberSerialization.Fields)]
    public class ApiEntityField : Column
    {
        [JsonProperty] public string SelectClauseSyntax { get; set; }
        
        [JsonProperty]
        public string ResultPath { get; set; }
        
        /// <summary>
        /// Passes the owning Table and SelectClauseSyntax to the data source's
        /// FormatColumnIdentifier, so ColumnName plays no part in the query text for this field or
        /// for subclasses that do not override this.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return dataSource.DataSourceProperties.FormatColumnIdentifier(Table, SelectClauseSyntax);
        }

    }
}
