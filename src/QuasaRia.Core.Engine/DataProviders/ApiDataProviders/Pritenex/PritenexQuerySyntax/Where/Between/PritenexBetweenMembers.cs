/*
 * Renders a between-members filter by filling the data source's Between function template with the
 * rendered code column and the quoted code values of the From and To members.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Between
{
    public class PritenexBetweenMembers : BetweenMembers
    {
        public PritenexBetweenMembers(Column codeColumn, Member from, Member to) : base(codeColumn, from, to)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            return BuildSingleColumnBetweenClause(dataSource, parameterCollection);
        }

        /// <summary>
        /// Both bounds are quoted using the column's data source type, not the members' own types.
        /// The template receives the column as {0}, the lower bound as {1} and the upper bound as
        /// {2}.
        /// </summary>
        private string BuildSingleColumnBetweenClause(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string column = this.CodeColumn.ToQuery(dataSource, parameterCollection);
            string f =  dataSource.DataSourceProperties.QuoteValue(this.CodeColumn.DataSourceDataType, From.CodeValue);
            string t =  dataSource.DataSourceProperties.QuoteValue(this.CodeColumn.DataSourceDataType, To.CodeValue);

            return string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Between), column, f, t);
        }
    }
}
