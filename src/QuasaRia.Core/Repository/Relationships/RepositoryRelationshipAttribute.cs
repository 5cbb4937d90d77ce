using System;
using System.Reflection;

namespace QuasaRia.Core.Repository.Relationships
{
    /// <summary>
    /// An attribute that indicates a QuasaRia repository object property is a singular many-to-one relationship.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class RepositoryRelationshipAttribute : Attribute
    {
        /// <summary>
        /// Create a new repository relationship attribute.
        /// </summary>
        /// <param name="relationshipType">Type of the relationship</param>
        public RepositoryRelationshipAttribute(RelationshipType relationshipType)
        {
            // Set only here, so the relationship type cannot change after construction.
            RelationshipType = relationshipType;
        }

        /// <summary>
        /// Type of this relationship.
        /// </summary>
        public RelationshipType RelationshipType { get; private set; }

        /// <summary>
        /// Gets the <see cref="RepositoryRelationshipAttribute"/> attribute for the given member, null if not present.
        /// </summary>
        /// <param name="memberInfo">Member information with which to get the <see cref="RepositoryRelationshipAttribute"/> attribute from.</param>
        /// <returns><see cref="RepositoryRelationshipAttribute"/> attribute for the given member, null if not present.</returns>
        public static RepositoryRelationshipAttribute GetAttribute(MemberInfo memberInfo) =>
            memberInfo.GetCustomAttribute<RepositoryRelationshipAttribute>();
    }
}
