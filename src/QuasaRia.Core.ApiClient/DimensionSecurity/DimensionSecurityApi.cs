/*
 * Fetches all dimension security items of one user from the server; unlike most clients here it
 * hands default serializer settings to the base constructor.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Serialization;

namespace QuasaRia.Core.ApiClient.DimensionSecurity
{
    public class DimensionSecurityApi : QuasaRiaServerControllerApi
    {
        private const string DimensionSecurityForUserUrl = "Api/DimensionSecurity/All?userId={{userId}}";
        
        public DimensionSecurityApi(QuasaRiaServerApiConnection apiConnection)
            : base(apiConnection, Serializer<object>.CreateDefaultSettings())
        {
        }

        public QuasaRiaServerApiResult<IEnumerable<DimensionSecurityItem>> DimensionSecurityForUser(Guid userId)
        {
            // The constant is a plain string, so "{{userId}}" is literal text that Replace swaps
            // for the GUID in "D" form: 32 hex digits in hyphenated groups.
            string url = DimensionSecurityForUserUrl.Replace("{{userId}}", userId.ToString("D"));
            return ApiGet<IEnumerable<DimensionSecurityItem>>(url);
        }
    }
}
