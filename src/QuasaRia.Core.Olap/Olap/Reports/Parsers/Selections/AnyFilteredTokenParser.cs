/*
 * Parses a token that evaluates to the list of report dimensions that currently carry a filter. It
 * consumes the token and an optional empty "()" pair, then walks the candidate dimensions and
 * keeps each one whose single-dimension selection has at least one selected member. The list is
 * built once at parse time and returned as a constant expression. Subclasses can narrow the
 * candidates by overriding DimensionList.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Selections
{
	public class AnyFilteredTokenParser<T> : ITokenParser<T>
		where T : Enum
	{		
		private T openParenthesisToken;
		private T closeParenthesisToken;
		protected OlapReport report;

		public AnyFilteredTokenParser(T openParenthesisToken, T closeParenthesisToken, OlapReport report)
		{
			this.openParenthesisToken = openParenthesisToken;
			this.closeParenthesisToken = closeParenthesisToken;
			this.report = report;
		}

		public virtual Expression Parse(DslParser<T> parser)
		{
			// Discard current ANYFILTERED token.
			parser.DiscardToken();
			
			// An opening parenthesis is optional, but if present it must be closed straight away,
			// because the token takes no arguments.
			if(parser.LookaheadFirst.Token.Equals(openParenthesisToken))
			{
				parser.DiscardToken(); // Discard (
				parser.DiscardToken(closeParenthesisToken, false); // Discard ) (throw an exception if token is not closing parenthesis)
			}

			List<Dimension> result = new List<Dimension>();
			foreach (Dimension d in DimensionList())
			{
				SingleDimensionSelection s = report.Selections.GetSelection(d) as SingleDimensionSelection;
				// A dimension is left out when its selection is not a SingleDimensionSelection or
				// selects nothing. The members are copied into a list only to count them.
				if (s != null && new List<Member>(s.SelectedMembers).Count > 0)
				{
					result.Add(d);
				}
			}

			// The list is captured now, so later selection changes do not alter an expression that
			// has already been parsed.
			return Expression.Constant(result);
		}
		
		protected virtual IEnumerable<Dimension> DimensionList()
		{
			// Candidates come from every selection tied to exactly one dimension, in the order
			// SelectionsInOrder yields them.
			return report.Selections.SelectionsInOrder().OfType<ISelectionHasSingleDimension>().Select(s => s.Dimension);
		}  
	}
}
