/*
 * Declares storage of planning scenarios: listing them, saving one with optional comments, and
 * deleting one with a bool result.
 */
using System.Collections.Generic;
using QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;

namespace QuasaRia.Core.Olap.Planning
{
    public interface IPlanningSettingsProvider
    {
        IEnumerable<PlanningScenario> RetrievePlanningScenarios();

        void SavePlanningScenario(PlanningScenario scenario, string comments = null);

        bool DeletePlanningScenario(PlanningScenario scenario);
    }
}
