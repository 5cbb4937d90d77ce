/*
 * Renders a select-list item that applies a set function to a column. ToQuery hands the
 * dialect-specific text to the data source, and ToString gives a plain "FUNC(column) AS alias"
 * form.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Columns
{
    public class SqlAggregatedColumn : SqlSelectColumn
    {
        private readonly string columnAlias;

        public SetFunction SetFunction { get; set; }

        public SqlAggregatedColumn(Column column, string columnAlias, SetFunction setFunction)
            : base(column, columnAlias)
        {
            SetFunction = setFunction;
            this.columnAlias = columnAlias;
        }

        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection)
        {
            // The data source builds the aggregate expression and the alias, so this class holds
            // no SQL syntax of its own.
            return dataSource.AggregateColumn(SetFunction, dataColumn, Alias);
        }

        public override int GetHashCode()
        {
            // The set function is folded into the base hash, so two columns that differ only in
            // their function hash differently. Changing SetFunction changes the hash.
            return HashCodeGenerator.Generate(new object[] { SetFunction }, base.GetHashCode());
        }

        public override string ToString()
        {
            return $"{SetFunction}({dataColumn}) AS {Alias}";
        }
    }
}
