/*
 * Abstract factory that subclasses implement to create the Join and SubQueryJoin objects used in
 * generated queries.
 */
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Joins;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Joins
{
	public abstract class JoinQuerySyntaxFactory
	{
		public abstract Join Join();

		public abstract SubQueryJoin SubQueryJoin();
	}
}
