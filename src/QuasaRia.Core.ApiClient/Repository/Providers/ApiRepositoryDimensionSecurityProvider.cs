/*
 * Fetches a user's dimension security items from the server's dimension-security API. The call
 * goes through ApiProvider.Execute, and the result is exposed as the repository's item interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Repository.Providers;
using QuasaRia.Core.ApiClient.DimensionSecurity;
using QuasaRia.Core.Validation;
using QuasaRia.Core.CommonInterfaces.Security;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Olap.DimensionSecurity;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiRepositoryDimensionSecurityProvider : ApiProvider, IRepositoryDimensionSecurityProvider
    {
        private readonly DimensionSecurityApi dimensionSecurityApi;

        public ApiRepositoryDimensionSecurityProvider(DimensionSecurityApi dimensionSecurityApi)
        {
            this.dimensionSecurityApi = dimensionSecurityApi;
        }

        public IEnumerable<IDimensionSecurityItem> GetDimensionSecurityItems(Guid userId)
        {
            // Cast is deferred. An element that does not implement IDimensionSecurityItem throws
            // InvalidCastException only when the caller enumerates the result, not inside Execute.
            return Execute(() => dimensionSecurityApi.DimensionSecurityForUser(userId), "DimensionSecurity.GetDimensionSecurityItems").Cast<IDimensionSecurityItem>();
        }
    }
}
