/*
 * Base for serializable permission groups: each has a Guid identity, a set of claims and a list of
 * dimension security items. Identity drives equality, hashing and sort order. EffectiveClaims
 * walks the group tree through GroupVisitor, loading every visited group from the object provider
 * and merging its claims into the group's own. The dimension security list is only exposed as
 * clones, and changed through the add, remove and set members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.CommonInterfaces.Claims;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.Claims;
using QuasaRia.Core.Utilities;
using Newtonsoft.Json;

namespace QuasaRia.Core.Repository.UserGroups
{
    /// <summary>
    /// A set of permissions that can be grouped together and assigned to a user.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [DebuggerDisplay("{Name}")]
    public abstract class UserGroup : IRepositoryObject, IHasId, INameable, IComparable
    {

        /// <summary>
        /// Serialized directly as a private field; Name is not marked JsonProperty, so it is not
        /// written by this class.
        /// </summary>
        [JsonProperty] 
        private List<DimensionSecurityItem> dimensionSecurity = new List<DimensionSecurityItem>();

        /// <summary>
        /// A Guid to uniquely identify this group.
        /// </summary>
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The claims for this group.
        /// </summary>
        [JsonProperty]
        public ClaimSet Claims { get; private set; } = new ClaimSet();

        /// <summary>
        /// A friendly name that describes the usergroup.
        /// </summary>
        public string Name { get; set; }

        public IEnumerable<DimensionSecurityItem> DimensionSecurity
        {
            get
            {
                // Each enumeration clones the items again, so changing a yielded item does not
                // change the group.
                return dimensionSecurity.Select(s => (DimensionSecurityItem)s.Clone());
            }
            set
            {
                Contract.RequiresNotNull(value, "value");
                // Copies the given sequence into a new list, so later changes to the caller's
                // collection do not reach the group; null is rejected.
                dimensionSecurity = new List<DimensionSecurityItem>(value);
            }
        }

        public abstract string UserGroupType { get; }

        public virtual int CompareTo(object obj)
        {
            UserGroup otherUserGroup = obj as UserGroup;

            // Null or non-UserGroup values sort before this group (1 means this one is greater);
            // groups themselves order by Guid.
            if (otherUserGroup == null) { return 1; }

            return Id.CompareTo(otherUserGroup.Id);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so two different subclasses with the same Id
            // are never equal.
            if (obj == null || GetType() != obj.GetType()) { return false; }
            
            UserGroup otherUserGroup = obj as UserGroup;

            return Id.Equals(otherUserGroup.Id);
        }

        public override int GetHashCode()
        {
            // Uses only Id, matching Equals.
            return HashCodeGenerator.Generate(new object[] { Id }, 1);
        }

        /// <summary>
        /// A union of this group's claims, and any claims inherited from parent groups
        /// </summary>
        public ClaimSet EffectiveClaims(IRepositoryObjectProvider repositoryObjectProvider, RepositorySecurityProvider repositorySecurityProvider)
        {
            Contract.RequiresNotNull(repositoryObjectProvider, "repositoryObjectProvider");
            Contract.RequiresNotNull(repositorySecurityProvider, "repositorySecurityProvider");

            ClaimSet claimSet = new ClaimSet();

            claimSet.Merge(Claims);

            SystemUser user = new SystemUser();
            // Called for each group id the visitor reaches; ids that are not a Group type are
            // skipped, and it always returns Continue, so the whole tree is walked.
            Func<Guid, GroupVisitor.Traversal> traversalDelegate =
                (userGroupId) =>
                {
                    // Looks the group up by its id string used as the path, with the serialized
                    // object included so it can be deserialized.
                    RepositoryObjectDescriptor roi = repositoryObjectProvider.GetRepositoryObjectDescriptor(userGroupId.ToString(), true);
                    if (roi.IsType(typeof (Group)))
                    {
                        // Validation messages from deserializing are discarded.
                        Group group = repositoryObjectProvider.Deserialize<Group>(roi.Id.ToString(), roi.Name, roi.SerializedObject, out _);

                        claimSet.Merge(group.Claims);
                    }

                    return GroupVisitor.Traversal.Continue;
                };

            GroupVisitor groupVisitor = new GroupVisitor();

            groupVisitor.VisitGroupTree(Id, traversalDelegate, repositorySecurityProvider);

            return claimSet;
        }

        public void AddDimensionSecurityItem(DimensionSecurityItem item)
        {
            Contract.RequiresNotNull(item, "item");

            // No duplicate check, so the same item or id can be added twice.
            dimensionSecurity.Add(item);
        }

        public bool RemoveDimensionSecurityItem(DimensionSecurityItem item)
        {
            // List.Remove removes only the first match, found by the item's Equals.
            return dimensionSecurity.Remove(item);
        }

        public bool RemoveDimensionSecurityItem(Guid id)
        {
            bool removedItem = false;

            // Returns false when no item has the id.
            DimensionSecurityItem dsi = GetDimensionSecurityItem(id);
            if (dsi != null)
            {
                removedItem = RemoveDimensionSecurityItem(dsi);
            }

            return removedItem;
        }

        public DimensionSecurityItem GetDimensionSecurityItem(Guid id)
        {
            // SingleOrDefault throws if two items share the id, which AddDimensionSecurityItem
            // allows.
            return dimensionSecurity.SingleOrDefault(ds => ds.Id == id);
        }

    }
}
