/*
 * Defines storage of typed links between a primary and a foreign repository object, both
 * identified by Guid. Create and Delete accept an optional DbConnection and DbTransaction, so a
 * caller can enlist these writes in a transaction it already holds. Lookups can start from either
 * end of a link, can be narrowed by RelationshipType, and leave deleted links out unless
 * includedDeleted is true.
 */
using QuasaRia.Core.Repository.Relationships;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace QuasaRia.Core.Repository.Providers
{
    public interface IRepositoryObjectRelationshipProvider
    {
        void Create(IRepositoryRelationship relationship, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null);

        void Delete(Guid relationshipId, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null);

        IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, bool includedDeleted = false);
        IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, bool includedDeleted = false);

        IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false);
        IEnumerable<IRepositoryRelationship> GetRelationships(RelationshipType relationshipType, bool includedDeleted = false);

        IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false);
    }
}
