/*
 * Renders a comparison of one column with a single value, written as the column, the operator,
 * then either a new parameter or text the caller already supplied.
 */
using System.Text;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where
{
    public class SqlOnValue : OnValue
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();

            result.Append(this.Column.ToQuery(dataSource, parameterCollection));
            result.AppendFormat(" {0} ", dataSource.QuerySyntax().Where.WhereOperatorToQuery(Operator));

            // When ValueIsParameter is set, ColumnValue's ToString text is written as is and no
            // parameter is added; otherwise ColumnValue is added as a parameter typed by the
            // column.
            if (this.ValueIsParameter)
            {
                result.Append(this.ColumnValue.ToString());
            }
            else
            {
                var param = parameterCollection.AddParameter(this.ColumnValue, this.Column.DataSourceDataType);
                result.Append(param);
            }

            return result.ToString();
        }
    }
}
