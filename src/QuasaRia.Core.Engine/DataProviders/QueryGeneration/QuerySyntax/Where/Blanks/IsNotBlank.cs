/*
 * Derives from IsBlank, so an is IsBlank test also matches this type, and it inherits the non-null
 * column check.
 */
using QuasaRia.Core.Data.Columns;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks
{
    public abstract class IsNotBlank : IsBlank
    {
        public IsNotBlank(Column column)
             : base(column)
        { }
    }
}
