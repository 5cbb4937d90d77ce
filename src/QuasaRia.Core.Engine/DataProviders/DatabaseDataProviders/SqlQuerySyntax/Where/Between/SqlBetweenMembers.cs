/*
 * Renders a BETWEEN test of one code column against the code values of two members. Both bounds
 * are passed as query parameters through the data source's between template.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Between
{
    public class SqlBetweenMembers : BetweenMembers
    {
        public SqlBetweenMembers(Column codeColumn, Member from, Member to)
            : base(codeColumn, from, to)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return this.BuildSingleColumnBetweenClause(dataSource, parameterCollection);
        }

        private string BuildSingleColumnBetweenClause(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            var codeColumn = this.CodeColumn.ToQuery(dataSource, parameterCollection);
            // From is added before To, so its parameter comes first in the collection. Both take
            // the column's data source type, and the three strings fill the template in column,
            // from, to order.
            var from = parameterCollection.AddParameter(this.From.CodeValue, this.CodeColumn.DataSourceDataType);
            var to = parameterCollection.AddParameter(this.To.CodeValue, this.CodeColumn.DataSourceDataType);

            return string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Between), codeColumn, from, to);
        }
    }
}
