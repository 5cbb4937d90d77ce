/*
 * Builds SQL column syntax objects and adds label and measure columns to a select query. Each
 * added column gets a sequential alias from a counter in QueryProperties, and that alias is
 * recorded under the attribute or measure member that produced it. The alias map lets later steps
 * find a result column again. Label columns also become GROUP BY columns, so measure columns
 * aggregate per distinct label combination.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Columns;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Data;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.SqlQuerySyntax.Factories.Columns
{
    public class SqlColumnQuerySyntaxFactory : ColumnQuerySyntaxFactory
    {
        public override SelectColumn SelectColumn(Column column, string alias)
        {
            return new SqlSelectColumn(column, alias);
        }

        public override SelectColumn AggregatedColumn(Column column, string alias, SetFunction setFunction)
        {
            return new SqlAggregatedColumn(column, alias, setFunction);
        }

        public override void AddColumnToQuery(SelectQuery query, Column column, QueryProperties queryProperties,
            ColumnAttributeDimension attribute, bool isSchemaQuery)
        {
            // The alias is taken from the count before it is incremented, so the first label
            // column is c0 and the second c1.
            string columnAlias = GenerateLabelColumnAlias(column, queryProperties.LabelColumnCount);
            query.Select(column, columnAlias);

            // Schema queries select label columns without grouping.
            if (!isSchemaQuery)
            {
                query.GroupBy(column);
            }

            // The indexer overwrites any earlier alias stored for the same attribute.
            queryProperties.Aliases[attribute] = columnAlias;

            queryProperties.LabelColumnCount++;
        }

        public override void AddAggregatedColumnToQuery(SelectQuery query, Measure measure, MeasureMember measureMember,
            Column column, SetFunction setFunction, QueryProperties queryProperties)
        {
            // Measure aliases use their own counter, giving v0, v1 and so on, which never clash
            // with the c-prefixed label aliases.
            string alias = GenerateMeasureAlias(measure, column, queryProperties.ValueColumnCount);

            query.Select(column, alias, setFunction);

            queryProperties.Aliases[measureMember] = alias;

            queryProperties.ValueColumnCount++;
        }

        /// <summary>
        /// Only the counter decides the alias, so the measure and column do not change it.
        /// </summary>
        private string GenerateMeasureAlias(Measure measure, Column column, int valueColumnCount)
        {
            return $"v{valueColumnCount}";
        }

        private string GenerateLabelColumnAlias(Column column, int labelColumnCount)
        {
            return $"c{labelColumnCount}";
        }
    }
}
