/*
 * Builds the checkbox tree of all users and groups. The constructor fetches the group-to-members
 * map from the repository's security provider and builds view models from the Everyone group
 * downwards. It then indexes every node by id; this must come last, because the index is filled by
 * walking the finished tree. UpdateIsChecked and UserGroupForId work through that index, and
 * CheckedUserGroups delegates to the root group.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Repository.UserGroups.BuiltInGroups;

namespace QuasaRia.UI.WPF.ViewModels.Generic.UserGroups
{
    public class UserGroupHierarchy
    {
        private Dictionary<Group, List<UserGroup>> membersByGroup;
        private GroupViewModel rootGroupViewModel;
        /// <summary>
        /// A user listed under several groups has one view model per listing but only one entry
        /// here, the last one visited. Checking that entry relies on SynchronizeSameUser to update
        /// the other copies.
        /// </summary>
        private Dictionary<System.Guid, UserGroupViewModel> userGroupById;

        public GroupViewModel RootGroup => rootGroupViewModel;

        /// <summary>
        /// Materialised with ToList, so it is a snapshot that later checkbox edits do not change.
        /// </summary>
        public IEnumerable<UserGroupViewModel> CheckedUserGroups => RootGroup.CheckedUserGroups().ToList();

        public UserGroupHierarchy()
        {
            var repository = IocContainer.Instance.Get<IQuasaRiaRepository>();

            membersByGroup = repository.RepositorySecurityProvider().GetAllUsersAndGroups();

            rootGroupViewModel = CreateHierarchy(membersByGroup);

            userGroupById = new Dictionary<System.Guid, UserGroupViewModel>();

            RecursivelyMapUserGroupIds(rootGroupViewModel, userGroupById);
        }

        public void UpdateIsChecked(IEnumerable<System.Guid> userGroupIds)
        {
            // Every node is cleared first, so the given ids become the complete checked set; ids
            // not in the tree are ignored.
            userGroupById.Values.ForEach(ug => ug.IsChecked = false);

            foreach (var userGroupId in userGroupIds)
            {
                if (userGroupById.TryGetValue(userGroupId, out UserGroupViewModel userGroup))
                {
                    userGroup.IsChecked = true;
                }
            }
        }

        public UserGroupViewModel UserGroupForId(System.Guid id)
        {
            // Returns null for an unknown id.
            userGroupById.TryGetValue(id, out UserGroupViewModel result);

            return result;
        }

        private static GroupViewModel CreateHierarchy(Dictionary<Group, List<UserGroup>> membersByGroup)
        {
            // First throws when the map has no Everyone group, so that group must be present.
            Group topLevelGroup = membersByGroup.Keys.First(g => g.Id == EveryoneGroup.EveryoneGroupId);

            var result = new GroupViewModel(topLevelGroup);

            RecursivelyAddMembers(result, topLevelGroup, membersByGroup);

            result.IsExpanded = true;

            return result;
        }

        private static void RecursivelyAddMembers(GroupViewModel groupModel, Group group, Dictionary<Group, List<UserGroup>> membersByGroup)
        {
            if (membersByGroup.TryGetValue(group, out var users))
            {
                // Sorting happens in place, reordering the lists held in the shared map so that
                // groups come ahead of users.
                users.Sort(CompareUserGroups);

                foreach (var user in users)
                {
                    switch (user)
                    {
                        case Group userGroup:
                            {
                                var userModel = new GroupViewModel(userGroup);

                                userModel.ParentGroup = groupModel;

                                groupModel.Members.Add(userModel);

                                RecursivelyAddMembers(userModel, userGroup, membersByGroup);
                                break;
                            }

                        case User memberUser:
                            {
                                var userModel = new UserViewModel(memberUser);

                                userModel.ParentGroup = groupModel;

                                groupModel.Members.Add(userModel);
                                break;
                            }
                    }
                }
            }
            else
            {
                // Every group reached, nested ones included, needs its own entry in the map, even
                // an empty one.
                throw new System.ArgumentException($"No key found in dictionary for group {@group?.Name} with ID {@group?.Id}.");
            }
        }

        /// <summary>
        /// Groups sort before users, and items of the same kind sort by name, ignoring case, in the
        /// current culture. For example, a group named Zeta comes before a user named Adam.
        /// </summary>
        private static int CompareUserGroups(UserGroup x, UserGroup y)
        {
            if (x is Group && y is User)
            {
                return -1;
            }

            if (x is User && y is Group)
            {
                return 1;
            }

            return string.Compare(x.Name, y.Name, System.StringComparison.CurrentCultureIgnoreCase);
        }

        private void RecursivelyMapUserGroupIds(GroupViewModel group, Dictionary<System.Guid, UserGroupViewModel> userGroupById)
        {
            // The indexer overwrites earlier entries, so for a repeated id the last node visited
            // wins.
            userGroupById[group.Id] = group;

            group.Members.OfType<UserViewModel>().ForEach(u => userGroupById[u.Id] = u);
            group.Members.OfType<GroupViewModel>().ForEach(g => RecursivelyMapUserGroupIds(g, userGroupById));
        }
    }
}
