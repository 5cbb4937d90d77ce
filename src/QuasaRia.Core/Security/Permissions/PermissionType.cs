/*
 * Permission levels with implicit values, from Denied at 0 to FullControl at 4, each carrying a
 * DescriptionAttribute label.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Security.Permissions
{
    public enum PermissionType
    {
        [Description("Inherit")]
        Denied,
        [Description("Read")]
        Read,
        [Description("Create Modify")]
        CreateModify,
        [Description("Change Permisions")]
        ChangePermissions,
        [Description("Full Control")]
        FullControl
    }
}
