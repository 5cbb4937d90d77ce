/*
 * Renders a wildcard filter by filling the data source's Like template with the rendered column
 * and the quoted pattern. A bare "*" pattern on a non-string column produces an empty string,
 * meaning no filter. Any pattern that contains "?" throws.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Wildcards
{
    public class PritenexOnWildcardValue : OnWildcardValue
    {
        public PritenexOnWildcardValue(Column codeColumn, WildCardMember member) : base(codeColumn, member)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string function = string.Empty;

            string codeValue = this.Member.CodeValue.GetValueAsString();
            // The pattern is wrapped in a string Variant but quoted using the column's data source
            // type.
            if (codeValue != "*" || this.CodeColumn.DataSourceDataType == typeof(string))
            {
                string column = this.CodeColumn.ToQuery(dataSource, parameterCollection);
                string value = dataSource.DataSourceProperties.QuoteValue(this.CodeColumn.DataSourceDataType, new Variant(codeValue));

                function = string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Like), column, value);
            }

            // This check runs after the text has been built, so "?" is rejected for every column
            // type, whether or not a filter was produced.
            if (codeValue.Contains("?"))
            {
                throw new FeatureNotSupportedInPritenexException("Using a single character wildcard: '?'");
            }

            return function;
        }
    }
}
