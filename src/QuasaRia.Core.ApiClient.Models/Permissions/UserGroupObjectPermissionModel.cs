/*
 * Grants one user or group a permission on one repository object, together with text about
 * inherited permissions.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.GenericModels;
using QuasaRia.Core.Security.Permissions;

namespace QuasaRia.Core.ApiClient.Models.Permissions
{
    public class UserGroupObjectPermissionModel : ICloneable
    {
        public Guid UserGroupId { get; set; }
        public NameAndId RepositoryObject { get; set; }
        public PermissionType Permission { get; set; }
        public string InheritedPermissions { get; set; }

        public object Clone()
        {
            // This is a shallow copy: each field is copied as it stands, so any reference-typed
            // member points to the same object as in the original.
            return this.MemberwiseClone();
        }
    }
}
