/*
 * Asks the server's licencing API whether a feature is licenced, either for a given user or with
 * no user id. Both public checks go through one private method. That method treats only an OK
 * result of false as a denial and throws LicenceNotFoundException for it. Failed results and
 * exceptions are logged and count as licenced, so the public methods return true or throw, never
 * false.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Licencing;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Scheduler.Helpers;

public class WorkerServiceLicencedFeatureChecker : ILicencedFeatureChecker
{
    private readonly LicencingApi licencingApi;
    private readonly ILogger<WorkerServiceLicencedFeatureChecker> logger;

    public WorkerServiceLicencedFeatureChecker(
        LicencingApi licencingApi,
        ILogger<WorkerServiceLicencedFeatureChecker> logger)
    {
        this.licencingApi = licencingApi;
        this.logger = logger;
    }

    public bool CheckLicencedFeatureAssigned(LicencedFeature feature, string userId)
    {
        return CheckLicencedFeature(feature, userId);
    }

    public bool CheckLicencedFeatureExists(LicencedFeature feature)
    {
        return CheckLicencedFeature(feature, null);
    }

    private bool CheckLicencedFeature(LicencedFeature feature, string userId)
    {
        // Starts as true, so any path that does not get an OK result from the API leaves the
        // feature licenced.
        var licenced = true;
        var featureString = feature.ToDescription();
        var logErrorMsg = $@"An unexpected error occurred while checking whether {feature} is licenced.";

        try
        {
            var apiResult = licencingApi.LicencedFeature(userId, featureString);

            if (apiResult.ResultOk)
                licenced = apiResult.Result;
            else if (apiResult.HasErrors)
                logger.LogError(apiResult.Errors);
        }
        catch (QuasaRiaServerCommunicationException<bool> ex)
        {
            logger.LogError(ex, logErrorMsg);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, logErrorMsg);
        }

        if (!licenced)
            throw new LicenceNotFoundException($"The feature {feature} ({featureString}) is not licenced.");

        return licenced;
    }
}
