/*
 * Treats two permissions as equal when they grant the same permission type to the same user or
 * group on the same repository object, ignoring Id, version and audit fields. Two nulls count as
 * equal.
 */
using System.Collections.Generic;
using QuasaRia.Core.Repository.Security.Permissions;
using QuasaRia.Core.Utilities;

namespace QuasaRia.Core.Repository.Permissions.Comparers
{
    public class PermissionComparerOnIdsAndType : IEqualityComparer<IRepositoryPermission>
    {
        public bool Equals (IRepositoryPermission x, IRepositoryPermission y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }

            return x.RepositoryObjectId == y.RepositoryObjectId && x.UserGroupId == y.UserGroupId && x.PermissionType == y.PermissionType;
        }

        public int GetHashCode (IRepositoryPermission obj)
        {
            // Hashes the same three fields that Equals compares, so equal permissions get equal
            // hashes; a null argument throws here.
            return HashCodeGenerator.Generate (new object[] { obj.RepositoryObjectId, obj.UserGroupId, obj.PermissionType });
        }
    }
}
