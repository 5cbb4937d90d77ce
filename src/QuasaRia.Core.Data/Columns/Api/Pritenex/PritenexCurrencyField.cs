/*
 * Describes a currency component field; its query identifier names the decimal-value sub-part of
 * the component.
 */
using System.Xml.Serialization;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using Newtonsoft.Json;

namespace QuasaRia.Core.Data.Columns.Api.Pritenex
{
    [JsonObject(MemberSerialization.Fields)]
    public class PritenexCurrencyField : ApiComponentField
    {
        public const string CurrencyBigDecimalValueFieldName = "CurrencyBigDecimalValue";
        
        /// <summary>
        /// Appends ":" plus the constant to the component identifier; if the formatter returns P,
        /// the result is "P:CurrencyBigDecimalValue".
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return dataSource.DataSourceProperties.FormatComponentPartIdentifier(Table, this)
                   + ":" + CurrencyBigDecimalValueFieldName;
        }
    }
}
