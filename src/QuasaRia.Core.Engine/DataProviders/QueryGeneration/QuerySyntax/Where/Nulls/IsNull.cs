/*
 * A Null clause built with negate set to false, so Negate reports false.
 */
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Nulls
{
    public abstract class IsNull : Null
    {
        public IsNull(Column column) 
            : base(column, false)
        { }
    }
}
