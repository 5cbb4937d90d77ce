/*
 * Base for one column in a generated SELECT list. It wraps a data Column and copies that column's
 * name, table and the given alias when constructed. Subclasses render the column for a particular
 * data source through ToQuery. Two helpers support them: one wraps DateTime columns in the
 * source's strip-time function, and one fetches a calculated column's expression for a dialect.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Utilities;
using System;
using System.Text;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns
{
	public abstract class SelectColumn : IQueryableObject
	{
		public Entity Table { get; private set; }

		public string ColumnName { get; set; }

		public string Alias { get; set; }
		
		public bool IsCalculated => dataColumn is CalculatedColumn;

		public string DataTypeName => dataColumn.DataSourceDataType.Name;

		public Column DataColumn => dataColumn;

		protected Column dataColumn;

		public SelectColumn(Column column, string alias)
		{
			// The column must not be null, because its members are read right away. ColumnName and
			// Table are copies taken now, so renaming ColumnName later does not change dataColumn.
			dataColumn = column;
			ColumnName = column.ColumnName;
			Alias = alias;
			Table = column.Table;
		}

		/// <summary>
		/// Combines Alias with the hash from object.GetHashCode, so the result also depends on the
		/// instance.
		/// </summary>
		public override int GetHashCode() => HashCodeGenerator.Generate(new object[]
		{
			Alias
		}, base.GetHashCode());

		public override string ToString()
		{
			// object.ToString yields the runtime type's full name, so the output reads TypeName AS
			// Alias, or just TypeName when Alias is blank.
			var stringBuilder = new StringBuilder(base.ToString());

			if (!String.IsNullOrWhiteSpace(Alias))
			{
				stringBuilder.AppendFormat(" AS {0}", Alias);
			}

			return stringBuilder.ToString();
		}

		public string ApplyDateOnlySyntax(string columnIdentifier, QuasaRia.Core.Data.Connections.DataSources.DataSource dataSource)
		{
			var result = columnIdentifier;

			// Only DateTime columns are wrapped. The source's template is a format string whose
			// {0} receives the identifier, and any other type comes back unchanged.
			if (dataColumn.VariantType == VariantType.DateTime)
			{
				result = String.Format(dataSource.FunctionTemplate(DataSourceFunctions.StripTime), columnIdentifier);
			}

			return result;
		}

		public string Expression(SqlDialect dialect)
		{
			string expression = null;

			// Returns null for columns that are not calculated; otherwise it looks up the
			// calculated column's Expressions entry for this dialect.
			if (IsCalculated)
			{
				expression = (dataColumn as CalculatedColumn).Expressions[dialect];
			}

			return expression;
		}

		public abstract string ToQuery(QuasaRia.Core.Data.Connections.DataSources.DataSource dataSource, QuasaRia.Core.Data.Parameters.QueryParameterCollection parameterCollection);
	}
}
