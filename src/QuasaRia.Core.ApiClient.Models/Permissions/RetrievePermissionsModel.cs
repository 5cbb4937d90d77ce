/*
 * Bundles a user id with a permission entry for each user or group, plus separate Users and Groups
 * collections.
 */
using QuasaRia.Core.ApiClient.Models.Security.UserGroups;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.ApiClient.Models.Permissions
{
    public class RetrievePermissionsModel
    {
        public Guid UserId { get; set; }
        /// <summary>
        /// The setter is private, so callers fill this list in place instead of replacing it.
        /// </summary>
        public List<UserGroupPermissionsModel> UserGroupPermissions { get; private set; } = new List<UserGroupPermissionsModel>();
        public IEnumerable<UserGroupModel> Users { get; set; }
        public IEnumerable<UserGroupModel> Groups { get; set; }
    }
}
