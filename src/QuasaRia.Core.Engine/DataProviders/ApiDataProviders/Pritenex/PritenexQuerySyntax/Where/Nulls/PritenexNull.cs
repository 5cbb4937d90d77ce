/*
 * Abstract base shared by the Pritenex null and not-null filters; it hands the column and negate
 * flag straight to Null, and each subclass supplies its own rendering.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Nulls
{
    public abstract class PritenexNull : Null
    {
        public PritenexNull(Column column, bool negate) : base(column, negate)
        {
        }
    }

}
