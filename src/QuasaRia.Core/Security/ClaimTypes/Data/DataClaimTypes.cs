/*
 * Appends Data/ to the root claim namespace, for data-related claim groups to extend.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Data
{
	[Description("Data")]
	public class DataClaimTypes : ClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Data/";
	}
}
