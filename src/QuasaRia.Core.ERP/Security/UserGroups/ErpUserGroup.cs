/*
 * Common base for ERP users and groups: an id, a name and a Groups list that starts empty and
 * cannot be reassigned.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace QuasaRia.Core.ERP.Security.UserGroups
{
    [DebuggerDisplay("{Id} - {Name}, Groups: {Groups.Count}")]
    public class ErpUserGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public List<ErpGroup> Groups { get; } = new List<ErpGroup>();
    }
}
