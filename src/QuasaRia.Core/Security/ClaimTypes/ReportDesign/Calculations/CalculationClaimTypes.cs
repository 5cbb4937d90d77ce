/*
 * Defines calculation claim types under the report design namespace plus Calculations/. They cover
 * editing, deleting and adding plain or conditional calculations, and each suffix is a literal
 * equal to its property name.
 */
using System.ComponentModel;


namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations
{
	[Description("Calculations")]
	public class CalculationClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Calculations/";

		[Description("Edit Calculations")]
		public string EditCalculations => BaseNamespace + "EditCalculations";

		[Description("Delete Calculation")]
		public string DeleteCalculation => BaseNamespace + "DeleteCalculation";

		[Description("Add Calculation")]
		public string AddCalculation => BaseNamespace + "AddCalculation";

		[Description("Add Conditional Calculation")]
		public string AddConditionalCalculation => BaseNamespace + "AddConditionalCalculation";
	}
}
