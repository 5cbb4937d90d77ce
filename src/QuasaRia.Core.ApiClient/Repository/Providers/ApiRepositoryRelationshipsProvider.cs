/*
 * Adapts the relationships API client to IRepositoryObjectRelationshipProvider. Each read method
 * passes the matching client call to Execute, inherited from ApiProvider, as a lambda together
 * with a label naming the operation. The sequence that comes back is then cast to
 * IRepositoryRelationship. The injected client is the only state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using QuasaRia.Core.ApiClient.Relationships;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.Repository.Relationships;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiRepositoryRelationshipsProvider : ApiProvider, IRepositoryObjectRelationshipProvider
    {
        /// <summary>
        /// Every relationship read goes through this client; the constructor stores it as given,
        /// with no null check.
        /// </summary>
        private readonly QuasaRiaServerRelationshipsApi relationshipsApi;
        
        public ApiRepositoryRelationshipsProvider(QuasaRiaServerRelationshipsApi relationshipsApi)
        {
            this.relationshipsApi = relationshipsApi;
        }

        public void Create(IRepositoryRelationship relationship, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            throw new NotImplementedException();
        }

        public void Delete(Guid relationshipId, IRepositoryUser user, string comments = null, DbConnection connection = null, DbTransaction transaction = null)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, bool includedDeleted = false)
        {
            // Cast is lazy, so an element that is not an IRepositoryRelationship only throws
            // InvalidCastException when the sequence is enumerated. All three GetRelationships
            // overloads pass the same label, so the label does not tell them apart.
            return Execute(() => relationshipsApi.GetRelationships(primaryRepositoryObjectId, includedDeleted), "Relationships.GetRelationships").Cast<IRepositoryRelationship>();
        }

        public IEnumerable<IRepositoryRelationship> GetRelationships(Guid primaryRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            // Forwards the primary id, the type and the deleted flag in the same order as the
            // client overload.
            return Execute(() => relationshipsApi.GetRelationships(primaryRepositoryObjectId, relationshipType, includedDeleted), "Relationships.GetRelationships").Cast<IRepositoryRelationship>();
        }
        
        public IEnumerable<IRepositoryRelationship> GetRelationships(RelationshipType relationshipType, bool includedDeleted = false)
        {
            // Binds to the client overload that filters by relationship type alone.
            return Execute(() => relationshipsApi.GetRelationships(relationshipType, includedDeleted), "Relationships.GetRelationships").Cast<IRepositoryRelationship>();
        }
        
        public IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, bool includedDeleted = false)
        {
            // The foreign-object overloads share their own label, distinct from the primary-object
            // ones.
            return Execute(() => relationshipsApi.GetRelationshipsForForeignObject(foreignRepositoryObjectId, includedDeleted), "Relationships.GetRelationshipsForForeignObject").Cast<IRepositoryRelationship>();
        }

        public IEnumerable<IRepositoryRelationship> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            return Execute(() => relationshipsApi.GetRelationshipsForForeignObject(foreignRepositoryObjectId, relationshipType, includedDeleted), "Relationships.GetRelationshipsForForeignObject").Cast<IRepositoryRelationship>();
        }
    }
}
