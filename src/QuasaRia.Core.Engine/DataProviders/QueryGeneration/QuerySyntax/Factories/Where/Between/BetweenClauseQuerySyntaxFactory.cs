/*
 * Abstract factory for BETWEEN clauses. One method returns an empty column-range clause whose
 * columns the caller sets afterwards; the other builds a code-column range bounded by two members.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Between;
using QuasaRia.Core.Olap.Elements.Members;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Between
{
	public abstract class BetweenClauseQuerySyntaxFactory
	{
		public abstract BetweenColumns BetweenColumns();

		public abstract BetweenMembers BetweenMembers(Column codeColumn, Member from, Member to);
	}
}
