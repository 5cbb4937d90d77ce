/*
 * Matches a code column against a WildCardMember. Both are required at construction, but the
 * public setters can replace them later, with null included.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    public abstract class OnWildcardValue : IWhereClause, IQueryableObject
    {
        public WildCardMember Member { get; set; }
        public Column CodeColumn { get; set; }

        public OnWildcardValue(Column codeColumn, WildCardMember member)
        {
            // Checks run in order, so a null codeColumn is reported before a null member.
            Contract.RequiresNotNull(codeColumn, nameof(codeColumn));
            Contract.RequiresNotNull(member, nameof(member));
            CodeColumn = codeColumn;
            Member = member;
        }

        public abstract string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection);
    }
}
