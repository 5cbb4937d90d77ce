/*
 * Records one failed evaluation: the expression, its context, and the runtime exception or DSL
 * error.
 */
using QuasaRia.Core.DSLs;
using System;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
	public class CalculationError
	{
		public CalculationExpression Expression { get; set; }
		public CalculationContext Context { get; set; }
		public Exception Exception { get; set; }
		public DslError DslError { get; set; }
	}
}
