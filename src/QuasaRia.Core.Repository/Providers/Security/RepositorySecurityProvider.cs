using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Repository.Folders;
using QuasaRia.Core.Repository.Relationships;
using QuasaRia.Core.Repository.UserGroups;
using QuasaRia.Core.Repository.UserGroups.BuiltInGroups;
using QuasaRia.Core.Security.Permissions;

namespace QuasaRia.Core.Repository.Providers.Security
{
    /// <summary>
    /// Answers who belongs to which group and what a user may do with an object, from the users
    /// and groups stored in the repository, their Member relationships (group to member) and the
    /// permissions on an object and the folders above it.
    /// </summary>
    public class RepositorySecurityProvider
    {
        private readonly IQuasaRiaRepository repository;
        private readonly RepositorySecurityProviderCache cache;
        private static readonly Guid SystemUserId = new SystemUser().Id;

        public RepositorySecurityProvider(IQuasaRiaRepository repository)
        {
            this.repository = repository;
            this.cache = new RepositorySecurityProviderCache(repository);
        }

        /// <summary>
        /// The ids of the groups that memberId belongs to directly.
        /// </summary>
        public IEnumerable<Guid> GetGroupIds(Guid memberId)
        {
            var relationships = this.cache.GetForeignRelationshipsFromCache(memberId);
            if (relationships == null)
            {
                relationships = this.repository.Relationships.GetRelationshipsForForeignObject(memberId, RelationshipType.Member).ToList();
                this.cache.AddForeignRelationshipToCache(memberId, relationships);
            }
            return relationships.Select(r => r.PrimaryRepositoryObjectId).ToList();
        }

        /// <summary>
        /// True when memberId belongs to groupId directly.
        /// </summary>
        public bool IsAMemberOfGroup(Guid memberId, Guid groupId)
        {
            return this.GetGroupIds(memberId).Contains(groupId);
        }

        /// <summary>
        /// The highest permission the user, or a group above it, holds on the object; an object
        /// with no grant for them takes the one of its folder, and so on up. The system user
        /// holds full control everywhere.
        /// </summary>
        public PermissionType ObjectPermission(Guid objectId, Guid userId)
        {
            if (userId == SystemUserId)
            {
                return PermissionType.FullControl;
            }
            var ids = new HashSet<Guid> { userId };
            new GroupVisitor().VisitGroupTree(userId, g => { ids.Add(g); return GroupVisitor.Traversal.Continue; }, this);

            var seen = new HashSet<Guid>();
            Guid? current = objectId;
            while (current.HasValue && seen.Add(current.Value))
            {
                var granted = this.repository.Permissions.GetPermissions(current.Value)
                    .Where(p => ids.Contains(p.UserGroupId) && p.PermissionType != PermissionType.Denied)
                    .Select(p => p.PermissionType)
                    .ToList();
                if (granted.Any())
                {
                    return granted.Max();
                }
                current = this.ParentOf(current.Value);
            }
            return PermissionType.Denied;
        }

        public bool HasPermission(IRepositoryUser user, Guid id, PermissionType permissionType)
        {
            return user is SystemUser || this.ObjectPermission(id, user.Id) >= permissionType;
        }

        /// <summary>
        /// The ids among ids on which the user holds at least permissionType.
        /// </summary>
        public IEnumerable<Guid> HasPermission(IRepositoryUser user, IEnumerable<Guid> ids, PermissionType permissionType)
        {
            return ids.Where(id => this.HasPermission(user, id, permissionType)).ToList();
        }

        public User GetUserById(Guid userId, IRepositoryUser user)
        {
            var cached = this.cache.GetUserFromCache(userId);
            return cached ?? this.GetUsersAndGroupsById(new[] { userId }, user).OfType<User>().FirstOrDefault();
        }

        /// <summary>
        /// The stored, undeleted users and groups among ids; other ids are passed over.
        /// </summary>
        public IEnumerable<UserGroup> GetUsersAndGroupsById(IEnumerable<Guid> ids, IRepositoryUser user)
        {
            var descriptors = this.repository.RepositoryObjects.GetRepositoryObjectDescriptors(ids.Select(id => id.ToString()).ToList(), true);
            return descriptors.Select(this.ToUserGroup).Where(ug => ug != null).ToList();
        }

        /// <summary>
        /// Every group with its direct members.
        /// </summary>
        public Dictionary<Group, List<UserGroup>> GetAllUsersAndGroups()
        {
            var systemUser = new SystemUser();
            var all = new[] { FolderType.SecurityGroups, FolderType.SecurityUsers }
                .SelectMany(f => this.repository.Folders.ListContents(this.repository.Folders.GetSpecialFolder(f).Id.ToString(), systemUser, null, null, true).RepositoryObjects)
                .Select(this.ToUserGroup)
                .Where(ug => ug != null)
                .ToList();
            var groups = all.OfType<Group>().ToDictionary(g => g, g => new List<UserGroup>());
            foreach (var member in all)
            {
                foreach (var group in groups.Keys.Where(g => this.IsAMemberOfGroup(member.Id, g.Id)))
                {
                    groups[group].Add(member);
                }
            }
            return groups;
        }

        /// <summary>
        /// Users and groups may have been rewritten by the upgrade: drop everything cached.
        /// </summary>
        public void Upgrade()
        {
            this.cache.ClearRelationshipCache();
        }

        private UserGroup ToUserGroup(RepositoryObjectDescriptor descriptor)
        {
            if (descriptor == null || !descriptor.Exists || descriptor.Deleted)
            {
                return null;
            }
            string id = descriptor.Id.ToString();
            if (descriptor.IsType(typeof(User)))
            {
                var user = this.repository.RepositoryObjects.Deserialize<User>(id, descriptor.Name, descriptor.SerializedObject, out _);
                user.Name = descriptor.Name;
                this.cache.AddUserToCache(user);
                return user;
            }
            if (descriptor.IsType(typeof(Group)) || descriptor.IsType(typeof(EveryoneGroup)))
            {
                var group = this.repository.RepositoryObjects.Deserialize<Group>(id, descriptor.Name, descriptor.SerializedObject, out _);
                group.Name = descriptor.Name;
                this.cache.AddGroupToCache(group);
                return group;
            }
            return null;
        }

        private Guid? ParentOf(Guid id)
        {
            var descriptor = this.repository.RepositoryObjects.GetRepositoryObjectDescriptor(id.ToString(), false);
            if (descriptor != null && descriptor.Exists)
            {
                return descriptor.FolderId;
            }
            var folder = this.repository.Folders.Get(id.ToString(), new SystemUser());
            return folder?.ParentId;
        }
    }
}
