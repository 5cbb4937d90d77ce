/*
 * A Null clause built with negate set to true, so Negate reports true.
 */
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls
{
    public abstract class IsNotNull : Null
    {
        public IsNotNull(Column column)
            :base(column, true)
        { }
    }
}
