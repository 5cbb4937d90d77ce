using System.Text;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where
{
    public class SqlNot : Not
    {
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            StringBuilder result = new StringBuilder();

            // A null clause yields an empty string, not "NOT ()".
            if (this.Clause != null)
            {
                // NOTE: Wrap in paranthesis as NOT will invert any negation that might be in the clause
                result.AppendFormat("NOT ({0})", this.Clause.ToQuery(dataSource, parameterCollection));
            }

            return result.ToString();
        }
    }
}
