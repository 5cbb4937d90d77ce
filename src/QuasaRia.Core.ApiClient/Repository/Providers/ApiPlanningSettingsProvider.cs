/*
 * Reads planning scenarios from the server's repository objects. It looks up stored objects by the
 * PlanningScenario type name, then deserializes each one locally into a scenario instance. Lookup
 * failures come back through ApiProvider.Execute as ApiRepositoryException.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Planning;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;

namespace QuasaRia.Core.ApiClient.Repository.Providers
{
    public class ApiPlanningSettingsProvider : ApiProvider, IPlanningSettingsProvider
    {
        private readonly QuasaRiaServerRepositoryObjectsApi objectsApi;

        public ApiPlanningSettingsProvider(QuasaRiaServerRepositoryObjectsApi objectsApi)
        {
            this.objectsApi = objectsApi;
        }

        public IEnumerable<PlanningScenario> RetrievePlanningScenarios()
        {
            // The type key is the full CLR name of PlanningScenario. The true flag asks the server
            // to include each object's serialized text, which the loop below needs in order to
            // rebuild the scenario.
            var objects = Execute(() => objectsApi.FindRepositoryObjectsByType(typeof(PlanningScenario).FullName, true), "PlanningSettings.RetrievePlanningScenarios");

            var scenarios = new List<PlanningScenario>();

            foreach (var o in objects)
            {
                // Deserialization runs directly on the API object, outside Execute. The object's
                // Id string goes in the path position, the same way
                // ApiRepositoryObjectProvider.Get does it.
                PlanningScenario scenario = objectsApi.Deserialize<PlanningScenario>(o.Id.ToString(), o.Name, o.SerializedObject, out var validationMessages);
                scenarios.Add(scenario);
            }

            return scenarios;
        }

        public void SavePlanningScenario(PlanningScenario scenario, string comments = null)
        {
            throw new NotImplementedException("SavePlanningScenario should only be used by QuasaRia Server.");
        }

        public bool DeletePlanningScenario(PlanningScenario scenario)
        {
            throw new NotImplementedException("DeletePlanningScenario should only be used by QuasaRia Server.");
        }
    }
}
