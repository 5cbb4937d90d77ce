/*
 * Renders a blank test as a JSON object that maps the rendered column to an "$empty" operator with
 * a null argument.
 */
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where.Blanks;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Blanks
{
    public class PritenexIsBlank : IsBlank
    {
        public PritenexIsBlank(Column column) : base(column)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string column = this.Column.ToQuery(dataSource, parameterCollection);
            // A column that renders as name gives {"name": { "$empty": null}}.
            return "{\"" + column + "\": { \"$empty\": null}}";
        }
    }
}
