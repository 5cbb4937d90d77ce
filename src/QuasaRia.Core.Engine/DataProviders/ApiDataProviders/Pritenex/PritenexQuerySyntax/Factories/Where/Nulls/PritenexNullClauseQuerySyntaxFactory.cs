using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Factories.Where.Nulls
{
    /// <summary>
    /// Builds null and not-null tests in Pritenex form for one column.
    /// </summary>
    public class PritenexNullClauseQuerySyntaxFactory : NullClauseQuerySyntaxFactory
    {
        #region Overrides of NullClauseQuerySyntaxFactory

        /// <inheritdoc />
        public override Null IsNull(Column column) => new PritenexIsNull(column);

        /// <inheritdoc />
        public override Null IsNotNull(Column column) => new PritenexIsNotNull(column);

        #endregion
    }
}
