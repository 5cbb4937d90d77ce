/*
 * Renders a comparison between two column expressions as Left operator Right, for example a.x =
 * b.y, with the operator text coming from WhereOperatorToQuery.
 */
using System.Text;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where
{
    public class SqlOnColumns : OnColumns
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // Both sides are checked before any text is built, so a missing side fails without
            // rendering anything or adding parameters.
            this.Left.RequiresNotNull("Left");
            this.Right.RequiresNotNull("Right");

            StringBuilder result = new StringBuilder();

            result.Append(Left.ToQuery(dataSource, parameterCollection));
            result.AppendFormat(" {0} ", dataSource.QuerySyntax().Where.WhereOperatorToQuery(Operator));
            result.Append(Right.ToQuery(dataSource, parameterCollection));

            return result.ToString();
        }
    }
}
