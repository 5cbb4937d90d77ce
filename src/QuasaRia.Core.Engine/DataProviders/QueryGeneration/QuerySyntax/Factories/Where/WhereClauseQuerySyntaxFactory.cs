/*
 * Builds where-clause objects for generated queries. Subclasses supply the primitive clause
 * objects and assign the sub-factories for between, blank, conjunction, null and wildcard clauses.
 * The virtual helpers take an empty object from an abstract primitive and fill in its column,
 * value and operator. WhereClauseFromLinkCriteria turns a dimension link criterion into the
 * matching clause, using either a primitive or a sub-factory.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Blanks;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks.Criteria.Nulls;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Between;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Blanks;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Conjunctions;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Nulls;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where.Wildcards;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using System;

namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories.Where
{
	public abstract class WhereClauseQuerySyntaxFactory
	{
		/// <summary>
		/// Subclasses must assign these sub-factories before WhereClauseFromLinkCriteria runs,
		/// because the between, null and blank paths call them directly.
		/// </summary>
		public BetweenClauseQuerySyntaxFactory Between { get; protected set; }

		public BlankClauseQuerySyntaxFactory Blanks { get; protected set; }

		public ConjunctionQuerySyntaxFactory Conjunctions { get; protected set; }

		public NullClauseQuerySyntaxFactory Nulls { get; protected set; }

		public WildcardClauseQuerySyntaxFactory Wildcards { get; protected set; }

		/// <summary>
		/// Gets an empty Not from the abstract primitive and sets the given clause as the one it
		/// negates.
		/// </summary>
		public virtual Not Not(IWhereClause clause)
		{
			var query = Not();
			query.Clause = clause;
			return query;
		}

		public virtual OnValue OnValue(Column column, Variant columnValue, WhereOperator whereOperator)
		{
			var value = columnValue;
			// A string value that AsteriskMember recognises is replaced by a literal "*" variant;
			// every other value, including non-strings, passes through unchanged.
			if (columnValue.DataType == VariantType.String
				&& AsteriskMember.IsAsteriskMember(columnValue.GetValueAsString()))
			{
				value = new Variant("*");
			}

			var query = OnValue();
			query.Column = column;
			query.ColumnValue = value;
			query.Operator = whereOperator;
			return query;
		}

		/// <summary>
		/// The type checks run in this order, so a criterion matching more than one type takes the
		/// first matching branch. A type matching none of them throws NotImplementedException
		/// naming that type.
		/// </summary>
		public IWhereClause WhereClauseFromLinkCriteria(LinkCriteria criteria)
		{
			IWhereClause result = null;
			if (criteria is ColumnsEqual)
			{
				result = CreateColumnsEqualCriteria(criteria);
			}
			else if (criteria is ColumnValue)
			{
				result = CreateColumnValueCriteria(criteria);
			}
			else if (criteria is Catalog.SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns)
			{
				result = CreateBetweenColumnsCriteria(criteria);
			}
			else if (criteria is IsNull)
			{
				result = CreateIsNullCriteria(criteria);
			}
			else if (criteria is IsBlank)
			{
				result = CreateIsBlankCriteria(criteria);
			}
			else
			{
				throw new NotImplementedException("Join criteria has not been implemented yet: " + criteria.GetType().Name);
			}

			return result;
		}

		/// <summary>
		/// All three columns are checked with Contract.RequiresNotNull before the clause is
		/// created. The sub-factory returns an empty clause, which is filled in afterwards.
		/// </summary>
		IWhereClause CreateBetweenColumnsCriteria(LinkCriteria criteria)
		{
			var nullCriteria = criteria as Catalog.SerializedObjects.Dimensions.DimensionLinks.Between.BetweenColumns;

			Contract.RequiresNotNull(nullCriteria.DatabaseColumn, "DatabaseColumn");
			Contract.RequiresNotNull(nullCriteria.RangeStartDatabaseColumn, "RangeStartDatabaseColumn");
			Contract.RequiresNotNull(nullCriteria.RangeEndDatabaseColumn, "RangeEndDatabaseColumn");

			var clause = Between.BetweenColumns();
			clause.Column = nullCriteria.DatabaseColumn;
			clause.StartColumn = nullCriteria.RangeStartDatabaseColumn;
			clause.EndColumn = nullCriteria.RangeEndDatabaseColumn;

			return clause;
		}

		IWhereClause CreateColumnValueCriteria(LinkCriteria criteria)
		{
			var nullCriteria = criteria as ColumnValue;

			Contract.RequiresNotNull(nullCriteria.DatabaseColumn, "DatabaseColumn");
			// The operator is NotEqual only when the criterion is a ColumnValueNotEqualTo; every
			// other ColumnValue gets Equal.
			WhereOperator whereOperator = criteria is ColumnValueNotEqualTo ? WhereOperator.NotEqual : WhereOperator.Equal;


			var onValue = this.OnValue();
			onValue.Column = nullCriteria.DatabaseColumn;
			onValue.Operator = whereOperator;
			// The stored value is wrapped in a new Variant directly, so this path does not apply
			// the asterisk replacement that the public OnValue overload performs.
			onValue.ColumnValue = new Variant(nullCriteria.Value);
			// Set for either parameter criterion type, whatever operator was chosen above. For
			// example, a ColumnValueEqualToParameter sets this flag to true.
			onValue.ValueIsParameter = criteria is ColumnValueEqualToParameter || criteria is ColumnValueNotEqualToParameter;

			return onValue;
		}

		IWhereClause CreateColumnsEqualCriteria(LinkCriteria criteria)
		{
			var nullCriteria = criteria as ColumnsEqual;

			Contract.RequiresNotNull(nullCriteria.LeftDatabaseColumn, "LeftDatabaseColumn");
			Contract.RequiresNotNull(nullCriteria.RightDatabaseColumn, "RightDatabaseColumn");
			// A ColumnsNotEqual criterion gives NotEqual; any other ColumnsEqual gives Equal. The
			// left and right columns then fill an empty OnColumns clause.
			var operatorType = criteria is ColumnsNotEqual ? WhereOperator.NotEqual : WhereOperator.Equal;

			var whereClause = OnColumns();
			whereClause.Left = nullCriteria.LeftDatabaseColumn;
			whereClause.Operator = operatorType;
			whereClause.Right = nullCriteria.RightDatabaseColumn;

			return whereClause;
		}

		IWhereClause CreateIsNullCriteria(LinkCriteria criteria)
		{
			var nullCriteria = criteria as IsNull;
			Contract.RequiresNotNull(nullCriteria.Column, "Column");

			// An IsNull clause is built first and replaced when the criterion is an IsNotNull, so
			// the sub-factory is called twice for negated criteria.
			var clause = Nulls.IsNull(nullCriteria.Column);
			if (criteria is IsNotNull)
			{
				clause = Nulls.IsNotNull(nullCriteria.Column);
			}

			return clause;
		}

		IWhereClause CreateIsBlankCriteria(LinkCriteria criteria)
		{
			var blankCriteria = criteria as IsBlank;
			Contract.RequiresNotNull(blankCriteria.Column, "Column");

			// Follows the same pattern as the null case: an IsBlank clause is built first, and
			// IsNotBlank is used instead when the criterion is an IsNotBlank.
			var clause = Blanks.IsBlank(blankCriteria.Column);
			if(criteria is IsNotBlank)
			{
				clause = Blanks.IsNotBlank(blankCriteria.Column);
			}

			return clause;
		}

		/// <summary>
		/// Returns an empty Not; the public Not(IWhereClause) overload fills in its clause.
		/// </summary>
		public abstract Not Not();

		public abstract OnColumns OnColumns();

		public abstract OnMultipleValues OnMultipleValues(Column column, WhereOperator whereOperator, System.Collections.Generic.IEnumerable<Member> values);

		/// <summary>
		/// Returns an empty OnValue; the virtual overload and CreateColumnValueCriteria fill in its
		/// column, value and operator.
		/// </summary>
		public abstract OnValue OnValue();

		/// <summary>
		/// Gives the query text that a subclass uses for the given WhereOperator.
		/// </summary>
		public abstract string WhereOperatorToQuery(WhereOperator op);
	}
}
