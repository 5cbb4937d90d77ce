/*
 * Adds the Connections/ segment to the data claim namespace and defines the edit-connections claim
 * type under it.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Data.Connections
{
	[Description("Connections")]
	public class ConnectionsClaimTypes : DataClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Connections/";

		public string EditConnections => BaseNamespace + "EditConnections";
	}
}
