using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports.Serialization;

namespace QuasaRia.Core.Repository.Scripts
{
    public class ScriptProvider
    {
        /// <summary>
        /// Get the script for a certain database provider.
        /// </summary>
        /// <param name="providerName">The database provider name.</param>
        /// <param name="scriptFilename">The name of the script file.</param>
        /// <returns>The contents of the script file as a string.</returns>
        public string RepositoryScript(string providerName, string scriptFilename)
        {
            Contract.RequiresNotNullOrEmpty(providerName, "providerName");
            Contract.RequiresNotNullOrEmpty(scriptFilename, "scriptFilename");

            string platformSpecificFolder = null;

            // Matching is exact and case-sensitive; only these two provider names are supported
            // and any other throws.
            switch (providerName)
            {
                case "System.Data.SqlClient":
                    platformSpecificFolder = "SqlServer";
                    break;
                case "System.Data.SQLite":
                    platformSpecificFolder = "SQLite";
                    break;
                default:
                    throw new NotImplementedException(scriptFilename + " has not been implemented for database type: " + providerName);
            }

            // The resource name is this class's namespace plus the platform folder plus the file
            // name, e.g. "QuasaRia.Core.Repository.Scripts.SqlServer.x.sql". Moving the class to
            // another namespace breaks the lookup.
            string resourceFullName = this.GetType().Namespace + "." + platformSpecificFolder + "." + scriptFilename;

            return GetType().Assembly.EmbeddedResourceAsString(resourceFullName);
        }
    }
}
