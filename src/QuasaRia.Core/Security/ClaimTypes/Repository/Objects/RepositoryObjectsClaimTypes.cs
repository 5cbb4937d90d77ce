/*
 * Claim types for operations on repository objects. They are nested two levels below the root, so
 * each identifier is the root, then "Repository/", then "Objects/", then the claim name.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Repository.Objects
{
    [Description("Objects")]
    public class RepositoryObjectsClaimTypes : RepositoryClaimTypes
    {
        protected override string BaseNamespace
        {
            // base.BaseNamespace is RepositoryClaimTypes' override, so Delete resolves to the root
            // plus "Repository/Objects/Delete".
            get { return base.BaseNamespace + "Objects/"; }
        }

        [Description("Delete")]
        public string Delete
        {
            get { return BaseNamespace + "Delete"; }
        }

        [Description("Create Folder")]
        public string CreateFolder
        {
            get { return BaseNamespace + "CreateFolder"; }
        }

        [Description("Import Items")]
        public string ImportItems
        {
            get { return BaseNamespace + "ImportItems"; }
        }

        [Description("Export Items")]
        public string ExportItems
        {
            get { return BaseNamespace + "ExportItems"; }
        }

        [Description("Change Permissions")]
        public string ChangePermissions
        {
            get { return BaseNamespace + "ChangePermissions"; }
        }
    }
}
