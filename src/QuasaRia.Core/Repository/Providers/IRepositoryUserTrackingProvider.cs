/*
 * Defines storage that records which devices and app features each user, keyed by Guid, has used.
 * It also reports how many devices are tracked and how many users a feature has. Device records
 * are further scoped by DeviceTrackingAppType.
 */
using QuasaRia.Core.Licencing;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Repository.Providers
{
    public interface IRepositoryUserTrackingProvider
    {
        int GetNumberOfTrackedDevices();

        string GetTrackedDeviceForUser(Guid userId, DeviceTrackingAppType appType);

        void InsertDeviceTracking(Guid userId, string deviceName, DeviceTrackingAppType appType);

        void RemoveDeviceTracking(Guid userId, string deviceName, DeviceTrackingAppType appType);

        int GetNumberOfUsersForAppFeature(string appFeatureName);

        IEnumerable<string> GetTrackedAppsFeaturesForUser(Guid userId);

        IDictionary<Guid, string> GetAllAppFeatureTracking();

        void InsertAppFeatureTracking(Guid userId, string appFeatureName);

        void ClearAllTrackingForUser(Guid userId);
    }
}
