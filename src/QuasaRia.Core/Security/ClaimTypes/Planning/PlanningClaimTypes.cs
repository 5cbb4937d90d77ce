/*
 * Defines the single planning claim type, Submit, whose value ends in "Planning/Submit" after the
 * inherited namespace prefix.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Planning
{
	[Description("Planning")]
	public class PlanningClaimTypes : ClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Planning/";

		[Description("Submit")]
		public string Submit => BaseNamespace + "Submit";
	}
}
