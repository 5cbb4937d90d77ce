/*
 * Adds the "Repository/" segment and defines no claims of its own; nested groups such as Objects
 * build on it.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.ClaimTypes.Repository
{
    [Description("Repository")]
    public class RepositoryClaimTypes : ClaimTypes
    {
        protected override string BaseNamespace
        {
            get { return base.BaseNamespace + "Repository/"; }
        }
    }
}
