/*
 * Marker subclass distinguishing ERP users from groups; adds no members.
 */
namespace QuasaRia.Core.ERP.Security.UserGroups
{
    public class ErpUser : ErpUserGroup
    {
    }
}
