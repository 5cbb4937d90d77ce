/*
 * Defines the pivot-dimensions claim type under Pivot/, with the suffix taken from the property
 * name via nameof.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Pivot
{
	[Description("Columns")]
	public class PivotClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Pivot/";

		[Description("Pivot Dimensions")]
		public string PivotDimensions => BaseNamespace + nameof(PivotDimensions);
	}
}
