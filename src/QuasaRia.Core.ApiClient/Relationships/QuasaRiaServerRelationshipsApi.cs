/*
 * Queries repository relationships from the server with synchronous GET calls. Each overload
 * assembles its own query string from the filters it takes and picks the endpoint that matches
 * that combination: primary object, relationship type, both, foreign object, or foreign object and
 * type. Every overload also sends includedDeleted, which defaults to false. The query parts are
 * joined with "&" and appended after "?" to the chosen relative URI.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Relationships;

namespace QuasaRia.Core.ApiClient.Relationships
{
    public class QuasaRiaServerRelationshipsApi : QuasaRiaServerControllerApi
    {
        private const string BaseUri = "Api/Relationships/";
        private const string PrimaryUri = "Api/Relationships/Primary";
        private const string ByTypeUri = "Api/Relationships/ByType";
        private const string PrimaryByTypeUri = "Api/Relationships/PrimaryByType";
        private const string ForeignUri = "Api/Relationships/Foreign";
        private const string ForeignByTypeUri = "Api/Relationships/ForeignByType";
        
        public QuasaRiaServerRelationshipsApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }
        
        public QuasaRiaServerApiResult<IEnumerable<IRepositoryRelationship>> GetRelationships(Guid primaryRepositoryObjectId, bool includedDeleted = false)
        {
            var urlParameters = new string[]
            {
                "primaryRepositoryObjectId=" + Uri.EscapeDataString(primaryRepositoryObjectId.ToString()),
                "includedDeleted=" + includedDeleted
            };
            
            // With defaults the URL reads
            // "Api/Relationships/Primary?primaryRepositoryObjectId=<guid>&includedDeleted=False".
            return ApiGet<IEnumerable<IRepositoryRelationship>>(PrimaryUri + "?" + string.Join("&", urlParameters));
        }
        
        public QuasaRiaServerApiResult<IEnumerable<IRepositoryRelationship>> GetRelationships(RelationshipType relationshipType, bool includedDeleted = false)
        {
            var urlParameters = new string[]
            {
                "relationshipType=" + relationshipType,
                "includedDeleted=" + includedDeleted
            };
            
            return ApiGet<IEnumerable<IRepositoryRelationship>>(ByTypeUri + "?" + string.Join("&", urlParameters));
        }

        /// <summary>
        /// Sends both filters at once to a separate endpoint instead of filtering on this side.
        /// </summary>
        public QuasaRiaServerApiResult<IEnumerable<IRepositoryRelationship>> GetRelationships(Guid primaryRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            var urlParameters = new string[]
            {
                "primaryRepositoryObjectId=" + Uri.EscapeDataString(primaryRepositoryObjectId.ToString()),
                "relationshipType=" + relationshipType,
                "includedDeleted=" + includedDeleted
            };
            
            // Example:
            // "Api/Relationships/PrimaryByType?primaryRepositoryObjectId=<guid>&relationshipType=<name>&includedDeleted=False".
            return ApiGet<IEnumerable<IRepositoryRelationship>>(PrimaryByTypeUri + "?" + string.Join("&", urlParameters));
        }
        
        /// <summary>
        /// Uses the foreignRepositoryObjectId parameter and the Foreign endpoint, so it matches
        /// relationships from the other end rather than the primary end.
        /// </summary>
        public QuasaRiaServerApiResult<IEnumerable<IRepositoryRelationship>> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, bool includedDeleted = false)
        {
            var urlParameters = new string[]
            {
                "foreignRepositoryObjectId=" + Uri.EscapeDataString(foreignRepositoryObjectId.ToString()),
                "includedDeleted=" + includedDeleted
            };
            
            return ApiGet<IEnumerable<IRepositoryRelationship>>(ForeignUri + "?" + string.Join("&", urlParameters));
        }

        public QuasaRiaServerApiResult<IEnumerable<IRepositoryRelationship>> GetRelationshipsForForeignObject(Guid foreignRepositoryObjectId, RelationshipType relationshipType, bool includedDeleted = false)
        {
            var urlParameters = new string[]
            {
                "foreignRepositoryObjectId=" + Uri.EscapeDataString(foreignRepositoryObjectId.ToString()),
                "relationshipType=" + relationshipType,
                "includedDeleted=" + includedDeleted
            };
            
            // Adds the type filter to the foreign-object query.
            return ApiGet<IEnumerable<IRepositoryRelationship>>(ForeignByTypeUri + "?" + string.Join("&", urlParameters));
        }
    }
}
