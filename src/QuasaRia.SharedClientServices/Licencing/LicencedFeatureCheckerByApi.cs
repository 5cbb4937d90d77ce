using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Licencing;
using Microsoft.Extensions.Caching.Memory;
using System;

namespace QuasaRia.SharedClientServices.Licencing
{
    public class LicencedFeatureCheckerByApi : ILicencedFeatureChecker
    {
        /// <summary>
        /// Each cache hit restarts the 30-minute window. A feature that is checked often can stay
        /// cached and not see changes on the server.
        /// </summary>
        const int LicencedFeatureCacheSlidingExpiryMinutes = 30;

        private readonly LicencingApi licencingApi;
        private readonly IMemoryCache licencedFeatureCache;

        public LicencedFeatureCheckerByApi(LicencingApi licencingApi, IMemoryCache memoryCache)
        {
            this.licencingApi = licencingApi;

            // null is acceptable because, if for example we personalise an Excel file after editing results,
            // then this instance may be destroyed by the REST API host and re-constructed whilst personalising.
            // That's probably not the normal use case but since this class is really intended as a service
            // it's probably advised to use caching only as an optimisation in this specific scenario.
            // IOW, don't rely on caching to work, but it provides a benefit when it does.
            if (ApplicationInfo.Instance.IsSingleClientApp)
            {
                licencedFeatureCache = memoryCache;
            }
        }

        public bool CheckLicencedFeatureAssigned(LicencedFeature feature, string userId)
        {
            return CheckLicencedFeature(feature, userId);
        }

        public bool CheckLicencedFeatureExists(LicencedFeature feature)
        {
            // A null user id asks whether the feature exists at all, not whether it is assigned.
            return CheckLicencedFeature(feature, null);
        }

        private bool CheckLicencedFeature(LicencedFeature feature, string userId)
        {
            string featureName = feature.ToDescription();
            // The user id is part of the key, so per-user results stay apart. For example, feature
            // "X" and user "u1" give "LicencedFeatureCheckerByApi:X:u1".
            string cacheKey = $"{nameof(LicencedFeatureCheckerByApi)}:{featureName}:{(userId ?? "NULL")}";

            if ((licencedFeatureCache == null) || !licencedFeatureCache.TryGetValue(cacheKey, out bool result))
            {
                var restResult = licencingApi.LicencedFeature(userId, featureName);
                // A failed call throws before anything is cached, so the next call tries the
                // server again.
                restResult.EnsureSuccess();
                result = restResult.Result;
                TryCacheResult(cacheKey, result);
            }
            return result;
        }

        private void TryCacheResult(string cacheKey, bool result)
        {
            if (licencedFeatureCache != null)
            {
                // The entry goes into the cache when it is disposed, so its value and expiry must
                // be set inside this block.
                using (var entry = licencedFeatureCache.CreateEntry(cacheKey))
                {
                    entry.Value = result;
                    entry.SlidingExpiration = TimeSpan.FromMinutes(LicencedFeatureCacheSlidingExpiryMinutes);
                }
            }
        }
    }
}
