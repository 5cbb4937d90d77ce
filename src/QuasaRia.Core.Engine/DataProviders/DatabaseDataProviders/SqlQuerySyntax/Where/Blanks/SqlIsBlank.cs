/*
 * Renders a test that a column is null or that its trimmed length is zero, using the data source's
 * IsNull, Trim and Length functions.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Blanks
{
    public class SqlIsBlank : IsBlank
    {
        public SqlIsBlank(Column column)
            : base(column)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // Add the list of blank checks
            string isBlank = dataSource.Function(DataSourceFunctions.IsNull, this.Column.ToQuery(dataSource, parameterCollection));
            // The column is rendered a second time for the trim check. The result reads
            // (isnull-check OR length-of-trim = 0), bracketed so that a caller's NOT or AND
            // applies to both parts.
            string trimValue = dataSource.Function(DataSourceFunctions.Trim, this.Column.ToQuery(dataSource, parameterCollection));
            string isTrimmedBlank = dataSource.Function(DataSourceFunctions.Length, trimValue);

            return "(" + isBlank + " OR " + isTrimmedBlank + " = 0)";
        }
    }
}
