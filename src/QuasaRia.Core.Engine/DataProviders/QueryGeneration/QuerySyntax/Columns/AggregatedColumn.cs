/*
 * Models a select-list column wrapped in a set function: it adds the function to the base column's
 * hash and renders as function(column) AS alias.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns
{
	public abstract class AggregatedColumn : SelectColumn
	{
		public SetFunction SetFunction { get; set; }

		string columnAlias;

		public AggregatedColumn(Column column, string columnAlias, SetFunction setFunction) : base(column, columnAlias)
		{
			SetFunction = setFunction;

			this.columnAlias = columnAlias;
		}

		public override int GetHashCode() => HashCodeGenerator.Generate(new object[]
		{
			SetFunction
		}, base.GetHashCode());

		public override string ToString()
		{
			// Unlike the base ToString, this always appends the AS part, even when Alias is null
			// or blank.
			return $"{SetFunction}({dataColumn}) AS {Alias}";
		}
	}
}
