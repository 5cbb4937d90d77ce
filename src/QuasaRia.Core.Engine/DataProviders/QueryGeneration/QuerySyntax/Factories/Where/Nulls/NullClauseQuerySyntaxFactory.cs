/*
 * Abstract factory for null tests; both methods take the column to test and return the same Null
 * clause type.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Nulls
{
	public abstract class NullClauseQuerySyntaxFactory
	{
		public abstract Null IsNull(Column column);

		public abstract Null IsNotNull(Column column);
	}
}
