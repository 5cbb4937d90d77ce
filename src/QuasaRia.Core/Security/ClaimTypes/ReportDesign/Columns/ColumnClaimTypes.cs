/*
 * Defines column claim types under the report design namespace plus Columns/. Each suffix comes
 * from nameof, so renaming a property changes its claim string; AddColumn, for example, ends in
 * "Columns/AddColumn".
 */
using System.ComponentModel;


namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Columns
{
	[Description("Columns")]
	public class ColumnClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Columns/";

		[Description("Edit Columns")]
		public string EditColumns => BaseNamespace + nameof(EditColumns);

		[Description("Remove Column")]
		public string RemoveColumn => BaseNamespace + nameof(RemoveColumn);

		[Description("Hide Column")]
		public string HideColumn => BaseNamespace + nameof(HideColumn);

		[Description("Unhide Column")]
		public string UnhideColumn => BaseNamespace + nameof(UnhideColumn);

		[Description("Add Column")]
		public string AddColumn => BaseNamespace + nameof(AddColumn);
	}
}
