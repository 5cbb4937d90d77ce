/*
 * Defines selection claim types under Selections/. The Can-prefixed properties drop "Can" from
 * their strings, so CanRemoveSelection ends in "Selections/RemoveSelection".
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Selections
{
	[Description("Selections")]
	public class SelectionsClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Selections/";

		[Description("Manage Selections")]
		public string ManageSelections => BaseNamespace + "ManageSelections";

		[Description("Remove Selection")]
		public string CanRemoveSelection => BaseNamespace + "RemoveSelection";

		[Description("Hide Selection")]
		public string CanHideSelection => BaseNamespace + "HideSelection";
	}
}
