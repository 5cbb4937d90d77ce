/*
 * Exposes planning scenarios as a readable sequence, with separate calls to add, delete and update
 * one PlanningScenario.
 */
using System.Collections.Generic;
using QuasaRia.Core.Olap.Planning;

namespace QuasaRia.Core.Olap.Schema
{
    public interface IPlanningSchemaProvider
    {
        IEnumerable<PlanningScenario> PlanningScenarios { get; }
        void AddPlanningScenario(PlanningScenario scenario);
        void DeletePlanningScenario(PlanningScenario scenario);
        void UpdatePlanningScenario(PlanningScenario scenario);
    }
}
