/*
 * Collects the dimension security items that apply to a user. It gathers the user's own id plus
 * every group id reached by walking the group tree, then loads those users and groups. It drops
 * the Everyone and Administrators groups by name and flattens the remaining DimensionSecurity
 * lists.
 */
using System.Linq;
using System.Collections.Generic;

using QuasaRia.Core.CommonInterfaces.Security;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.UserGroups;

namespace QuasaRia.Core.Repository.Database.Providers
{
    /// <summary>
    /// Provides dimension security items from the repository
    /// </summary>
    public class DatabaseRepositoryDimensionSecurityProvider : IRepositoryDimensionSecurityProvider
    {
        /// <summary>
        /// Set the repository
        /// </summary>
        /// <param name="repository"></param>
        public DatabaseRepositoryDimensionSecurityProvider(DatabaseRepository repository)
        {
            Contract.RequiresNotNull(repository, "repository");

            this.repository = repository;
        }

        /// <summary>
        /// The repository
        /// </summary>
        protected DatabaseRepository repository;

        #region Implementation of IRepositoryDimensionSecurityProvider

        public IEnumerable<IDimensionSecurityItem> GetDimensionSecurityItems(System.Guid userId)
        {
            var securityProvider = repository.RepositorySecurityProvider();
            // The user's own id is added first, so the user's direct items are included alongside
            // those of their groups.
            var ids = new QuasaRia.Core.Collections.UniqueList<System.Guid>();
            ids.Add(userId);
            // The callback records each visited group id and always returns Continue, so the whole
            // group tree is walked.
            System.Func<System.Guid, GroupVisitor.Traversal> callback = (guid) => { ids.Add(guid); return GroupVisitor.Traversal.Continue; };
            new GroupVisitor().VisitGroupTree(userId, callback, securityProvider);

            var groups = securityProvider.GetUsersAndGroupsById(ids, new SystemUser());
            // Groups with these exact names are excluded by case-sensitive comparison and
            // contribute no items.
            var nonSecurableUserGroups = new string[] {
                "Everyone",
                "Administrators",
                "Administrator"
            };

            // ToList evaluates the query immediately, so the returned list does not depend on the
            // provider afterwards.
            return groups.
                            Where(ug => !nonSecurableUserGroups.Contains(ug.Name)).
                            SelectMany(ug => ug.DimensionSecurity).
                            ToList<IDimensionSecurityItem>();
        }

        #endregion
    }
}
