/*
 * Renders a test that a column is not null and that its trimmed length is above zero, built from
 * the data source's IsNotNull, Trim and Length templates.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where
{
    public class SqlNotBlank : NotBlank
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string columnName = this.Column.ToQuery(dataSource, parameterCollection);

            // Add the list of not blank checks
            var isNotBlankStringLength = string.Format(dataSource.FunctionTemplate(DataSourceFunctions.IsNotNull), columnName);
            var trimmedValue = string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Trim), columnName);
            var trimmedLength = string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Length), trimmedValue);

            // The column text appears twice, once in the null check and once inside the trim; with
            // c as the column, the result reads notnull(c) and length(trim(c)) > 0.
            return string.Format("{0} and {1} > 0", isNotBlankStringLength, trimmedLength);
        }
    }
}
