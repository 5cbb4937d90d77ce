/*
 * Uses the same column and constructor as PritenexIsBlank but replaces the whole output, emitting
 * "$notempty" in place of "$empty".
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Blanks
{
    public class PritenexIsNotBlank : PritenexIsBlank
    {
        public PritenexIsNotBlank(Column column) : base(column)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string column = this.Column.ToQuery(dataSource, parameterCollection);
            return "{\"" + column + "\": { \"$notempty\": null}}";
        }
    }
}
