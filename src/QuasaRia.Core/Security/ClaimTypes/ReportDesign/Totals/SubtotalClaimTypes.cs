/*
 * Defines the edit-subtotals claim type. Its segment is Totals/, not Subtotals/, so the value ends
 * in "Totals/EditSubtotals".
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Totals
{
	[Description("Subtotals")]
	public class SubtotalClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Totals/";

		[Description("Edit Subtotals")]
		public string EditSubtotals => BaseNamespace + nameof(EditSubtotals);
	}
}
