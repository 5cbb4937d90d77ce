namespace QuasaRia.Core.Data.Connections.DataSources.DatabaseConnections.Planning
{
	/// <summary>
	/// Matches up with the records that gets returned by a standard scenario listing query
	/// </summary>
    public class PlanningScenarioRecord
    {
        /// <summary>
        /// Property names must match the column names of the scenario listing query, since records
        /// are filled by automatic serialization.
        /// </summary>
        public string Code { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string CubeName { get; set; }

        // Parameterless constructor only here for automatic serialization
        public PlanningScenarioRecord() { }
    }
}
