/*
 * Marker subclass distinguishing ERP groups from users; adds no members.
 */
namespace QuasaRia.Core.ERP.Security.UserGroups
{
    public class ErpGroup : ErpUserGroup
    {
    }
}
