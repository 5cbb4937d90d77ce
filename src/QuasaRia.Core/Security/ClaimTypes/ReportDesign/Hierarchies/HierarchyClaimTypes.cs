/*
 * Defines hierarchy claim types under the report design namespace plus Hierarchies/, for editing,
 * deleting, adding and importing hierarchies. The suffixes are literals matching the property
 * names.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.ReportDesign.Hierarchies
{
	[Description("Hierarchies")]
	public class HierarchyClaimTypes : ReportDesignClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Hierarchies/";

		[Description("Edit Hierarchies")]
		public string EditHierarchies => BaseNamespace + "EditHierarchies";

		[Description("Delete Hierarchy")]
		public string DeleteHierarchy => BaseNamespace + "DeleteHierarchy";

		[Description("Add Hierarchy")]
		public string AddHierarchy => BaseNamespace + "AddHierarchy";

		[Description("Import Hierarchy")]
		public string ImportHierarchy => BaseNamespace + "ImportHierarchy";
	}
}
