/*
 * Renders a null filter by filling the data source's IsNull function template with the rendered
 * column; the constructor passes negate as false to the base.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Where.Nulls
{
    public class PritenexIsNull : PritenexNull
    {
        public PritenexIsNull(Column column) : base(column, false)
        {
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            string column = this.Column.ToQuery(dataSource, parameterCollection);
            return string.Format(dataSource.FunctionTemplate(DataSourceFunctions.IsNull), column);
        }
    }
}
