/*
 * Turns one comparison between a column and a literal value into a JSON filter object for the
 * aggregate API. The shape of the object depends first on whether the column holds multiple
 * values, then on the operator and the column's data type.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api.Pritenex;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where
{
    public class PritenexOnValue : OnValue
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // Parameter values are rejected, because the query text is built with literal values
            // only.
            if (ValueIsParameter)
            {
                throw new FeatureNotSupportedInPritenexException("Filter criteria with parameters.");
            }

            string column = this.Column.ToQuery(dataSource, parameterCollection);
            string operation = dataSource.QuerySyntax().Where.WhereOperatorToQuery(this.Operator);
            string value = dataSource.DataSourceProperties.QuoteValue(this.Column.DataSourceDataType, this.ColumnValue);
            
            string criteria;
            // Multi-value columns are checked first, so they take this form for every operator,
            // equality included. The value is wrapped in a one-element array.
            if (Column.IsMultiValueColumn())
            {
                string multiOperator = PritenexQuerySyntaxFactory.ApiEntityMultiValueFieldOperator(this.Operator);
                criteria = $"{{\"{column}\": {{\"{multiOperator}\": [{value}]}}}}";
            }
            else if (this.Operator == WhereOperator.Equal && this.Column.DataSourceDataType == typeof(string) && !(this.Column is PritenexListLookupField))
            {
                // Equality on string columns is matched without regard to case through $nocase.
                // PritenexListLookupField columns are left out and use the bare equality form
                // below.
                criteria = $"{{\"{column}\": {{\"$nocase\": {value}}}}}";
            }
            else if (this.Operator == WhereOperator.Equal)
            {
                // All other equality is written as the bare {"col": value} form, without an
                // operator key.
                criteria = $"{{\"{column}\": {value}}}";
            }
            else
            {
                // Every other operator uses the text returned by the data source's where syntax as
                // the key, giving {"col": {"<op>": value}}.
                criteria = $"{{\"{column}\": {{\"{operation}\": {value}}}}}";
            }

            return criteria;
        }
    }
}
