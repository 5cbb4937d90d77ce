/*
 * Data record for a typed link from one repository object (primary) to another (foreign), carrying
 * version, modification and deletion audit fields and its own Id.
 */
using System;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Repository.Relationships
{
    public class Relationship : IRepositoryRelationship
    {
        

        public Guid PrimaryRepositoryObjectId { get; set; }
        public Guid ForeignRepositoryObjectId { get; set; }
        public RelationshipType RelationshipType { get; set; }

        public int Version { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime DateModified { get; set; }
        public bool Deleted { get; set; }
        public string DeletedBy { get; set; }
        public DateTime DateDeleted { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Every new instance, whichever constructor runs, starts with a freshly generated Id.
        /// </summary>
        public Guid Id { get; set; } = System.Guid.NewGuid();

        /// <summary>
        /// Skips the id checks, leaving both object ids as Guid.Empty until they are set.
        /// </summary>
        public Relationship(){}
        
        public Relationship(Guid primaryRepositoryObjectId, Guid foreignRepositoryObjectId, RelationshipType relationshipType)
        {
            // Both ends must be non-empty Guids; the relationship type is taken as given.
            Contract.RequiresNotEmpty(primaryRepositoryObjectId, "primaryRepositoryObjectId");
            Contract.RequiresNotEmpty(foreignRepositoryObjectId, "foreignRepositoryObjectId");

            this.PrimaryRepositoryObjectId = primaryRepositoryObjectId;
            this.ForeignRepositoryObjectId = foreignRepositoryObjectId;
            this.RelationshipType = relationshipType;
        }
    }
}
