/*
 * Renders a plain Pritenex select column. The column's own query text is passed through
 * ApplyDateOnlySyntax for the given data source.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using System.Text;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Columns
{
    public class PritenexSelectColumn : SelectColumn
    {
        public PritenexSelectColumn(Column column, string alias) : base(column, alias)
        {
        }

        #region Overrides of Object

        /// <inheritdoc />
        public override string ToString() => new StringBuilder(base.ToString()).ToString();

        #endregion

        #region Overrides of Column

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // The column is rendered through its own ToQuery with the same data source and
            // parameter collection, so any parameters it adds go into the caller's collection.
            var column = base.dataColumn.ToQuery(dataSource, parameterCollection);

            // This runs after the column text is built, because it rewrites that text based on the
            // data source.
            column = ApplyDateOnlySyntax(column, dataSource);

            return column;
        }

        #endregion
    }
}
