/*
 * Client-side front for the planning API. Each scenario change is sent to the server first. Only
 * when the server succeeds is the same change applied to the schema of every data provider that
 * has a planning data provider, so the locally held scenarios follow the server. A server failure
 * becomes an EmptyResult error with a fixed user message, and local schemas stay untouched.
 * ClearPlanningData and DeleteSubmissionsForScenario only call the server, and ResyncMasterData
 * passes the server's result through or builds one that carries a single error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuasaRia.Core.Engine.Schema;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.ApiClient.Planning;
using QuasaRia.Core.ApiClient.Models.Planning;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.GenericClasses;

namespace QuasaRia.UI.WPF.Services
{
    public class PlanningClientService
    {
        private readonly IDataProviderCollection dataProviderCollection;
        private readonly ILicencedFeatureChecker licencedFeatureChecker;
        private readonly PlanningApi planningApi;

        public PlanningClientService(IDataProviderCollection dataProviderCollection, ILicencedFeatureChecker licencedFeatureChecker, PlanningApi planningApi)
        {
            this.dataProviderCollection = dataProviderCollection;
            this.licencedFeatureChecker = licencedFeatureChecker;
            this.planningApi = planningApi;
        }

        /// <summary>
        /// Needs both at least one provider with planning support and a licence for the planning
        /// feature; an empty provider collection gives false.
        /// </summary>
        public bool IsPlanningConfigured()
        {
            return this.dataProviderCollection.GetAll().Any(dp => dp.PlanningDataProvider != null)
                    && this.licencedFeatureChecker.CheckLicencedFeatureExists(Core.Licencing.LicencedFeature.PlanningAnalysisFunctions);
        }

        /// <summary>
        /// A null or empty cube name gives false without looking at any provider.
        /// </summary>
        public bool AreScenariosAvailable(OlapReport report)
        {
            if (string.IsNullOrEmpty(report.CubeUniqueName))
            {
                return false;
            }

            // The casts need every planning provider's Schema to be a PlanningSchemaProvider,
            // since any other type throws InvalidCastException; the result is true when any of
            // them reports the report's cube as active.
            return this.dataProviderCollection.GetAll()
                    .Where(dp => dp.PlanningDataProvider != null)
                    .Select(dp => dp.PlanningDataProvider.Schema)
                    .Select(dp => (PlanningSchemaProvider)dp)
                    .Any(planningSchemaProvider => planningSchemaProvider.IsActive(report.CubeUniqueName));
        }

        public async Task<EmptyResult> CreateScenario(PlanningScenario planningScenario)
        {
            var apiResult = await this.planningApi.CreateScenario(planningScenario);
            // Returning here, before the loop below, keeps local schemas unchanged when the server
            // rejects the scenario.
            if (apiResult.ResultOrError.IsError)
            {
                return EmptyResult.Error("Failed to create a scenario. Please see your Administrator or view the logs for more information.");
            }

            // Each planning schema gets the new scenario only after the server accepted it;
            // providers without planning support are skipped.
            foreach (var planningDataProvider in this.dataProviderCollection.GetAll().Where(dp => dp.PlanningDataProvider != null).Select(dp => dp.PlanningDataProvider))
            {
                var planningSchemaProvider = (PlanningSchemaProvider)planningDataProvider.Schema;
                planningSchemaProvider.AddPlanningScenario(planningScenario);
            }

            return EmptyResult.Success();
        }

        public async Task<EmptyResult> UpdateScenario(PlanningScenario planningScenario)
        {
            var apiResult = await this.planningApi.UpdateScenario(planningScenario);
            if (apiResult.ResultOrError.IsError)
            {
                return EmptyResult.Error("Failed to update the scenario. Please see your Administrator or view the logs for more information.");
            }

            // Local scenarios are updated only after the server update succeeded, as in
            // CreateScenario.
            foreach (var planningDataProvider in this.dataProviderCollection.GetAll().Where(dp => dp.PlanningDataProvider != null).Select(dp => dp.PlanningDataProvider))
            {
                var planningSchemaProvider = (PlanningSchemaProvider)planningDataProvider.Schema;
                planningSchemaProvider.UpdatePlanningScenario(planningScenario);
            }

            return EmptyResult.Success();
        }

        public async Task<EmptyResult> DeleteScenario(PlanningScenario planningScenario)
        {
            var apiResult = await this.planningApi.DeleteScenario(planningScenario);
            if (apiResult.ResultOrError.IsError)
            {
                return EmptyResult.Error("Failed to delete the scenario. Please see your Administrator or view the logs for more information.");
            }

            // Local scenarios are removed only after the server delete succeeded.
            foreach (var planningDataProvider in this.dataProviderCollection.GetAll().Where(dp => dp.PlanningDataProvider != null).Select(dp => dp.PlanningDataProvider))
            {
                var planningSchemaProvider = (PlanningSchemaProvider)planningDataProvider.Schema;
                planningSchemaProvider.DeletePlanningScenario(planningScenario);
            }

            return EmptyResult.Success();
        }

        public async Task<EmptyResult> ClearPlanningData()
        {
            // No local schema holds this data, so only the server result matters.
            var apiResult = await this.planningApi.ClearPlanningData();
            if (apiResult.ResultOrError.IsError)
            {
                return EmptyResult.Error("Failed to clear planning data. Please see your Administrator or view the logs for more information.");
            }

            return EmptyResult.Success();
        }

        public async Task<EmptyResult> DeleteSubmissionsForScenario(PlanningScenario planningScenario)
        {
            // Only the server is called; the scenario itself stays in the local schemas.
            var apiResult = await this.planningApi.DeleteSubmissionsForScenario(planningScenario);
            if (apiResult.ResultOrError.IsError)
            {
                return EmptyResult.Error("Failed to delete planning submission data. Please see your Administrator or view the logs for more information.");
            }

            return EmptyResult.Success();
        }

        public async Task<ResyncMasterDataResult> ResyncMasterData()
        {
            var apiResult = await this.planningApi.ResyncMasterData();
            var result = apiResult.ResultOrError;
            if (result.IsSuccess)
            {
                return result.Value;
            }
            else
            {
                // Failure is reported inside a fresh result's Errors list rather than as an error
                // result, so callers always get a ResyncMasterDataResult to inspect.
                var errResult =  new ResyncMasterDataResult();
                errResult.Errors.Add("Failed to resynchronize the planning master data. Please see your Administrator or view the logs for more information.");
                return errResult;
            }
        }
    }
}
