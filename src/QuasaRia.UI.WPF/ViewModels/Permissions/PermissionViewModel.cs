/*
 * Plain data row for one user or group in the permissions list. CurrentOption holds the edited
 * choice and OriginalOption the loaded one; PermissionsViewModel compares them when building a
 * save. None of the properties raise change notifications.
 */
using System;

namespace QuasaRia.UI.WPF.ViewModels.Permissions
{
    public class PermissionViewModel : QuasaRiaViewModel
    {
        public Guid UserGroupId { get; set; }
        public string Name { get; set; }
        public bool IsUser { get; set; }
        public string InheritedPermissions { get; set; }
        public PermissionViewPermissionType CurrentOption { get; set; }
        public PermissionViewPermissionType OriginalOption { get; set; }
        public bool IsEnabled { get; set; }
    }
}
