/*
 * Contract for reading ERP users and groups, either listing all of them or fetching one by its id.
 */
using QuasaRia.Core.ERP.Security.UserGroups;
using System.Collections.Generic;

namespace QuasaRia.Core.ERP.Security
{
  public interface IErpSecurityProvider
  {
    IEnumerable<ErpUser> Users();
    ErpUser User(string id);

    IEnumerable<ErpGroup> Groups();
    ErpGroup Group(string id);
  }
}
