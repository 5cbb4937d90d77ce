/*
 * Abstract factory whose two methods each return a Conjunction, one for And and one for Or.
 */
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Conjunctions;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Conjunctions
{
	public abstract class ConjunctionQuerySyntaxFactory
	{
		public abstract Conjunction And();

		public abstract Conjunction Or();
	}
}
