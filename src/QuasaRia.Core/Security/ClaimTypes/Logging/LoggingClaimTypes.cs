/*
 * Defines log viewing and clearing claim types under Logging/. nameof keeps each suffix equal to
 * its property name, so ViewLog ends in "Logging/ViewLog".
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Logging
{
	public class LoggingClaimTypes : ClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Logging/";

		[Description("View Log")]	public string ViewLog => BaseNamespace + nameof(ViewLog);
		[Description("Clear Log")]	public string ClearLog => BaseNamespace + nameof(ClearLog);
	}
}
