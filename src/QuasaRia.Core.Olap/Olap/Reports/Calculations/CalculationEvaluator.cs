/*
 * Specializes the generic DSL evaluator for calculation expressions that produce Variant values.
 * Each constructor rejects a null report, spec or collection, then pairs a new
 * CalculationTokenizer with a CalculationParser built from whichever source was passed. Compiling
 * and evaluating are left to the base class.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Reports.Olap;

using System.Collections.Generic;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
	public class CalculationEvaluator : DslEvaluator<CalculationToken, CalculationContext, Variant>
	{
		public CalculationEvaluator(OlapReport report)
		{
			Contract.RequiresNotNull(report, "Parameter report cannot be null.");

			tokenizer = new CalculationTokenizer();
			parser = new CalculationParser(report);
		}

		public CalculationEvaluator(OlapReport report, IEnumerable<CalculatedMember> calculatedMembers)
		{
			Contract.RequiresNotNull(report, "Parameter report cannot be null.");
			Contract.RequiresNotNull(calculatedMembers, "Parameter calculatedMembers cannot be null.");

			tokenizer = new CalculationTokenizer();
			parser = new CalculationParser(report, calculatedMembers);
		}

		/// <summary>
		/// Only this overload sets AllowOnlyDimensionReferences on its parser; the others leave it
		/// at its default.
		/// </summary>
		public CalculationEvaluator(OlapReport report, IEnumerable<CalculatedDimension> calculatedDimensions)
		{
			Contract.RequiresNotNull(report, "Parameter report cannot be null.");
			Contract.RequiresNotNull(calculatedDimensions, "Parameter calculatedDimensions cannot be null.");

			tokenizer = new CalculationTokenizer();
			parser = new CalculationParser(report, calculatedDimensions) { AllowOnlyDimensionReferences = true };
		}

		/// <summary>
		/// CalculationExpression.Compile uses this overload and builds a new evaluator on every
		/// call.
		/// </summary>
		public CalculationEvaluator(OlapReportSpec reportSpec)
		{
			Contract.RequiresNotNull(reportSpec, "Parameter reportSpec cannot be null.");

			tokenizer = new CalculationTokenizer();
			parser = new CalculationParser(reportSpec);
		}
	}
}
