/*
 * Abstract factory that subclasses implement to create select columns, plain or wrapped in a set
 * function, and to add them to a SelectQuery. The add methods receive the query properties, plus
 * the attribute, schema-query flag or measure context, so each implementation decides how the
 * column enters the query.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members.Data;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Columns
{
	public abstract class ColumnQuerySyntaxFactory
	{
		public abstract SelectColumn SelectColumn(Column column, string alias);

		public abstract SelectColumn AggregatedColumn(Column column, string alias, SetFunction setFunction);

		public abstract void AddColumnToQuery(SelectQuery query, Column column, QueryProperties queryProperties, ColumnAttributeDimension attribute, bool isSchemaQuery);

		public abstract void AddAggregatedColumnToQuery(SelectQuery query, Measure measure, MeasureMember measureMember, Column column, SetFunction setFunction, QueryProperties queryProperties);
	}
}
