/*
 * Represents an aggregated column in a Pritenex query. It passes the set function, column and
 * alias to the data source, which renders the aggregate text. The hash includes the set function,
 * so columns that differ only in that function hash differently.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Engine.DataProviders.ApiDataProviders.Pritenex.PritenexQuerySyntax.Columns
{
    public class PritenexAggregatedColumn : AggregatedColumn
    {
        private string columnAlias;

        public PritenexAggregatedColumn(Data.Columns.Column column, string columnAlias, SetFunction setFunction) : base(column, columnAlias, setFunction)
        {
            this.SetFunction = setFunction;
            this.columnAlias = columnAlias;
        }

        /// <summary>
        /// The data source builds the text, so the same column object renders differently for each
        /// data source it is given.
        /// </summary>
        public override string ToQuery(DataSource dataSource, QueryParameterCollection parameterCollection) =>
            dataSource.AggregateColumn(base.SetFunction, this.dataColumn, this.Alias);

        #region Overrides of SelectColumn

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The set function is mixed into the base hash, so a Sum and a Count of one column
            // usually land in different buckets.
            return HashCodeGenerator.Generate(
                new object[] {this.SetFunction},
                base.GetHashCode());
        }


        /// <inheritdoc />
        public override string ToString()
        {
            // For example, a Sum over column X prints as "@sum:" followed by X's own text.
            var funcName = this.SetFunction.ToString().ToLower();

            return $"@{funcName}:{this.dataColumn}";
        }

        #endregion
    }
}
