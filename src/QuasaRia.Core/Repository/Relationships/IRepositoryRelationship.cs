/*
 * Read-only view of one link between a primary and a foreign repository object, carrying a version
 * number plus modification and deletion audit fields.
 */
using System;

namespace QuasaRia.Core.Repository.Relationships
{
    public interface IRepositoryRelationship
    {
        Guid Id { get; }
        Guid PrimaryRepositoryObjectId { get; }
        Guid ForeignRepositoryObjectId { get; }
        RelationshipType RelationshipType { get; }
        int Version { get; }
        string ModifiedBy { get; }
        DateTime DateModified { get; }
        bool Deleted { get; }
        string DeletedBy { get; }
        DateTime DateDeleted { get; }
        string Comments { get; }
    }
}
