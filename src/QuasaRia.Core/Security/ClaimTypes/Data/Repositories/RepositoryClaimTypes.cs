/*
 * Defines repository claim types as strings built from the inherited namespace plus
 * Data/Repositories/ and a fixed suffix. For example, EditRepositories ends in
 * "Data/Repositories/EditRepositories". The Description attributes give the display text.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Data.Repositories
{
	[Description("Repositories")]
	public class RepositoryClaimTypes : DataClaimTypes
	{
		protected override string BaseNamespace => base.BaseNamespace + "Repositories/";

		/// <summary>
		/// Each property builds a new string on every read. ClaimSetBuilder collects every public
		/// property here by reflection, so any new one must return a string.
		/// </summary>
		[Description("Edit Repositories")] public string EditRepositories => BaseNamespace + "EditRepositories";
		[Description("Save Repository Connections")] public string SaveRepositoryConnections => BaseNamespace + "SaveRepositoryConnections";
		[Description("Add New Repository")] public string AddNewRepository => BaseNamespace + "AddNewRepository";
		[Description("Delete Repository")] public string DeleteRepository => BaseNamespace + "DeleteRepository";
		[Description("Upgrade Repository")] public string UpgradeRepository => BaseNamespace + "UpgradeRepository";

		[Description("Select Repository Config File Location")]
		public string SelectRepositoryConfigFileLocation => BaseNamespace + "SelectRepositoryConfigFileLocation";
	}
}
