/*
 * Renders a LIKE test of a code column against a wildcard member's code value.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Where.Wildcards
{
    public class SqlOnWildcardValue : OnWildcardValue
    {
        public SqlOnWildcardValue(Column codeColumn, WildCardMember member)
            : base(codeColumn, member)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            var column = CodeColumn.ToQuery(dataSource, parameterCollection);
            // The * and ? markers are swapped for the data source's multiple-character and
            // single-character wildcards; if those were % and _, AB*C? would become AB%C_. The
            // parameter is typed as string whatever the column's type.
            var wildCardValue = this.Member.CodeValue.GetValueAsString().Replace("*", dataSource.DataSourceProperties.MultipleCharacterWildCard).Replace("?", dataSource.DataSourceProperties.SingleCharacterWildCard);
            var parameterName = parameterCollection.AddParameter(new Variant(wildCardValue), typeof(string));

            return string.Format(dataSource.FunctionTemplate(DataSourceFunctions.Like), column, parameterName);
        }
    }
}
