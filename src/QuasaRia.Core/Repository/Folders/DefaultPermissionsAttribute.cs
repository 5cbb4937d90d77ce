/*
 * Attribute holding one PermissionType; FolderTypeExtensions.DefaultPermission reads it from a
 * FolderType value and falls back to Read when it is absent.
 */
using QuasaRia.Core.Security.Permissions;
using System;

namespace QuasaRia.Core.Repository.Folders
{
        public class DefaultPermissionsAttribute : Attribute
        {
            public PermissionType Permission { get; private set; }
            /// <summary>
            /// The permission is set only here, since the private setter keeps it fixed afterwards.
            /// </summary>
            public DefaultPermissionsAttribute(PermissionType permissionType)
            {
                Permission = permissionType;
        }
        }
}
