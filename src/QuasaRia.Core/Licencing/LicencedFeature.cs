namespace QuasaRia.Core.Licencing
{
    /// <summary>
    /// A feature that needs a licence.
    /// </summary>
    public enum LicencedFeature
    {
        Planning,
        PlanningAnalysisFunctions,
        AccessPlanning,
        MultipleDatabaseProfiles,
        MultiConnectionQueries,
        DimensionSecurity
    }
}
