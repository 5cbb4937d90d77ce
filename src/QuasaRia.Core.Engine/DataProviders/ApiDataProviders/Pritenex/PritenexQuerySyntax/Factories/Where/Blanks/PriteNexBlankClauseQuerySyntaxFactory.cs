using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Blanks
{
    /// <summary>
    /// Builds blank tests in Pritenex form; IsBlank and IsNotBlank both return the IsBlank base
    /// type, so callers cannot tell them apart by type.
    /// </summary>
    public class PriteNexBlankClauseQuerySyntaxFactory : BlankClauseQuerySyntaxFactory
    {
        #region Overrides of BlankClauseQuerySyntaxFactory

        /// <inheritdoc />
        public override IsBlank IsBlank(Column column) => new PritenexIsBlank(column);

        /// <inheritdoc />
        public override IsBlank IsNotBlank(Column column) => new PritenexIsNotBlank(column);

        /// <inheritdoc />
        public override NotBlank NotBlank() => new PritenexNotBlank();

        #endregion
    }
}
