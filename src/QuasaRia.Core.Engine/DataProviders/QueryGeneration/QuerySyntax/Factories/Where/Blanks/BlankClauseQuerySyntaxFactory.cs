/*
 * Abstract factory for blank tests. IsBlank and IsNotBlank both take a column and return the
 * IsBlank clause type, while NotBlank takes no column and returns a separate type.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Blanks
{
	public abstract class BlankClauseQuerySyntaxFactory
	{
		public abstract IsBlank IsBlank(Column column);

		public abstract IsBlank IsNotBlank(Column column);

		public abstract NotBlank NotBlank();
	}
}
