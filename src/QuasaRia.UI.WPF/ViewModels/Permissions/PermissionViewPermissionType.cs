/*
 * Permission levels ordered by numeric value, from Denied at 0 to FullControl at 4. Mixed sits
 * apart at 100 with an empty description.
 */
using System.ComponentModel;


namespace QuasaRia.UI.WPF.ViewModels.Permissions
{
    public enum PermissionViewPermissionType
    {
        [Description("Inherit")]
        Denied = 0,

        [Description("Read")]
        Read,

        [Description("Create Modify")]
        CreateModify,

        [Description("Change Permisions")]
        ChangePermissions,

        [Description("Full Control")]
        FullControl,

        [Description("")]
        Mixed = 100

    }

}
