/*
 * Exposes the server's planning endpoints as async POST calls, each sending a scenario, a request
 * object or no body to a fixed relative URI. The only shared state is the static serializer
 * settings, which the constructor hands to the base class so that every request body this class
 * sends carries type metadata. Every method returns the base class's result wrapper. Only
 * ResyncMasterData expects a typed payload; every other call returns NullApiResult.
 */
using System.Net.Http;
using System.Threading.Tasks;
using QuasaRia.Core.ApiClient.Models.Planning;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Olap.Planning;
using Newtonsoft.Json;

namespace QuasaRia.Core.ApiClient.Planning
{
    public class PlanningApi : QuasaRiaServerControllerApi
    {
        // This serializer is needed so that we pass the full PlanningComponent since we don't have a single
        // common ancestor (other than interface)
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.All};
        
        private const string CreateScenarioUri = "Api/Planning/CreateScenario";
        private const string UpdateScenarioUri = "Api/Planning/UpdateScenario";
        private const string DeleteScenarioUri = "Api/Planning/DeleteScenario";
        private const string ClearPlanningDataUri = "Api/Planning/ClearPlanningData";
        private const string ResyncMasterDataUri = "Api/Planning/ResyncMasterData";
        private const string DeleteSubmissionsForScenarioUri = "Api/Planning/DeleteSubmissionsForScenario";
        private const string GenerateAndRunMergeProcedureQueriesUri = "Api/Planning/GenerateAndRunMergeProcedureQueries";
        private const string InsertPlanningHeaderAndFactRecordsUri = "Api/Planning/InsertPlanningHeaderAndFactRecords";

        /// <summary>
        /// The settings object is static, so every PlanningApi instance serializes with the same
        /// settings; with TypeNameHandling.All, Newtonsoft writes a "$type" entry for each
        /// serialized object and collection.
        /// </summary>
        public PlanningApi(QuasaRiaServerApiConnection apiConnection) 
            : base(apiConnection, jsonSerializerSettings)
        {
        }

        /// <summary>
        /// The whole scenario object is the body, so every serialized property of it is sent, not
        /// just an identifier.
        /// </summary>
        public async Task<QuasaRiaServerApiResult<NullApiResult>> CreateScenario(PlanningScenario planningScenario)
        {
            return await ApiPostAsync<NullApiResult>(CreateScenarioUri, planningScenario);
        }
        
        public async Task<QuasaRiaServerApiResult<NullApiResult>> UpdateScenario(PlanningScenario planningScenario)
        {
            return await ApiPostAsync<NullApiResult>(UpdateScenarioUri, planningScenario);
        }

        /// <summary>
        /// Posts the full scenario, like create and update, rather than passing an id in the URL.
        /// </summary>
        public async Task<QuasaRiaServerApiResult<NullApiResult>> DeleteScenario(PlanningScenario planningScenario)
        {
            return await ApiPostAsync<NullApiResult>(DeleteScenarioUri, planningScenario);
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> ClearPlanningData()
        {
            // Called with the URI alone, so no scenario or filter travels with this request.
            return await ApiPostAsync<NullApiResult>(ClearPlanningDataUri);
        }
        
        public async Task<QuasaRiaServerApiResult<ResyncMasterDataResult>> ResyncMasterData()
        {
            // The only call in this class that expects data back, deserialized as
            // ResyncMasterDataResult.
            return await ApiPostAsync<ResyncMasterDataResult>(ResyncMasterDataUri);
        }
        
        public async Task<QuasaRiaServerApiResult<NullApiResult>> DeleteSubmissionsForScenario(PlanningScenario planningScenario)
        {
            // Shares the scenario body with DeleteScenario but targets a separate endpoint.
            return await ApiPostAsync<NullApiResult>(DeleteSubmissionsForScenarioUri, planningScenario);
        }

        public async Task<QuasaRiaServerApiResult<NullApiResult>> GenerateAndRunMergeProcedureQueries(RunMergeProcedureQueriesRequest request)
        {
            return await ApiPostAsync<NullApiResult>(GenerateAndRunMergeProcedureQueriesUri, request);
        }
        
        public async Task<QuasaRiaServerApiResult<NullApiResult>> InsertPlanningHeaderAndFactRecords(InsertPlanningHeaderAndFactRecordsRequest request)
        {
            return await ApiPostAsync<NullApiResult>(InsertPlanningHeaderAndFactRecordsUri, request);
        }
    }
}
