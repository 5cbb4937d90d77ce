/*
 * Wraps one expression string together with its own replaceable evaluation context. Compile must
 * run with a report spec before Evaluate. For blank text, Evaluate returns Variant.Null, and
 * evaluation failures come back through a CalculationError out parameter.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Reports.Olap;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
	public class CalculationExpression
	{
		private CalculationContext calcContext;
		public CalculationContext Context { get { return calcContext; } set { calcContext = value; } }

		private CalculationEvaluator calculator;
		private readonly string expression;

		public CalculationExpression(string expression)
		{
			calcContext = new CalculationContext();
			this.expression = expression;
		}

		public void Compile(OlapReportSpec reportSpec)
		{
			Contract.RequiresNotNull(reportSpec, "reportSpec");

			// Blank text leaves calculator null; Evaluate skips blank text too, so it never needs
			// one.
			if (!string.IsNullOrWhiteSpace(expression))
			{
				calculator = new CalculationEvaluator(reportSpec);
				calculator.Compile(expression);
			}
		}

		public Variant Evaluate(out CalculationError error)
		{
			Variant variantValue = Variant.Null;
			error = null;

			if (!string.IsNullOrWhiteSpace(expression))
			{
				Contract.RequiresNotNull(calculator, "Call Compile first.");

				variantValue = calculator.Evaluate(calcContext, out var runtimeError);
				// A runtime exception wins; the context's Error is read only when no exception
				// came back.
				if (runtimeError != null)
				{
					error = new CalculationError
					{
						Context = calcContext,
						Expression = this,
						Exception = runtimeError
					};
				}
				else if (calcContext.Error != null)
				{
					error = new CalculationError
					{
						Context = calcContext,
						Expression = this,
						DslError = calcContext.Error
					};
				}

			}
			return variantValue;
		}
	}
}
