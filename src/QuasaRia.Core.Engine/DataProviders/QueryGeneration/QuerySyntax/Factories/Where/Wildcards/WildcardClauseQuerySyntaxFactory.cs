/*
 * Abstract factory with one method, which builds an OnWildcardValue clause from a code column and
 * a wildcard member.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Members.Scoped.WildCards;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Wildcards
{
	public abstract class WildcardClauseQuerySyntaxFactory
	{
		public abstract OnWildcardValue OnWildcardValue(Column codeColumn, WildCardMember wildCardMember);
	}
}
