/*
 * Holds one user's or group's object permissions and a disabled flag. Clone gives a copy with its
 * own list of cloned entries. ChangeItem points every entry at a single repository object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.GenericModels;

namespace QuasaRia.Core.ApiClient.Models.Permissions
{
    public class UserGroupPermissionsModel : ICloneable
    {
        public Guid UserGroupId { get; set; }
        public bool IsDisabled { get; set; }
        public List<UserGroupObjectPermissionModel> ObjectPermissions { get; set; } = new List<UserGroupObjectPermissionModel>();

        public object Clone()
        {
            // The shallow copy takes UserGroupId and IsDisabled as they are, and for now shares
            // the ObjectPermissions list with the original.
            var clone = (UserGroupPermissionsModel) MemberwiseClone();
            // Replacing the shared list means adding or editing entries in the clone leaves the
            // original untouched. A null list stays null in the clone.
            if (ObjectPermissions != null)
            {
                clone.ObjectPermissions = new List<UserGroupObjectPermissionModel>(
                    ObjectPermissions.Select(op => op.Clone()).Cast<UserGroupObjectPermissionModel>());
            }

            return clone;
        }

        public void ChangeItem(NameAndId nameAndId)
        {
            Contract.RequiresNotNull(nameAndId, nameof(nameAndId));
            // Every entry receives the same NameAndId. If the list is null, nothing happens.
            ObjectPermissions?.ForEach(op => op.RepositoryObject = nameAndId);
        }
    }
}
