using System.ComponentModel;

using QuasaRia.Core.RepositoryObjects;

namespace QuasaRia.Core.Repository.Database
{
    /// <summary>
	/// The schema to use when persisting object definitions for the repository database.
	/// </summary>
	public enum RepositoryDatabaseSchemaBehavior
	{
		/// <summary>
		/// The object names in the database should be created using the 'dbo' schema qualifer.
		/// </summary>
		[Description("Use 'dbo' Schema (Single-Tenant Database)")]
		UseDbo = 0,

		/// <summary>
		/// The object names in the database should be created using the connection strings default schema.
		/// </summary>
		[Description("Use User's Default Schema (Multi-Tenant Database)")]
		UseDefaultSchema,

		/// <summary>
		/// Not applicable to the type of database that was selected.
		/// </summary>
		[Description("Not Applicable to Database Type")]
		NotApplicable
	}
}
