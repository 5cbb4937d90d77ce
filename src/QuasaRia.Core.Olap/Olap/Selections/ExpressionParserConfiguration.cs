namespace QuasaRia.Core.Olap.Selections
{
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Reports.Olap.Plugins;
    using Schema;

    /// <summary>
    /// Configuration info needed by the <see cref="ExpressionParser"/> while parsing text expressions.
    /// </summary>
    public class ExpressionParserConfiguration
    {
        /// <summary>
        /// Pulls cube name, schema and optional plugins from the report; plugins may be null when
        /// not registered, turning those lookups off.
        /// </summary>
        public static ExpressionParserConfiguration CreateFromReport(OlapReport report, bool addMissingMembers = false, bool retrieveMembersFromDatabase = true, bool allowEmptyExpression = true)
        {
            return new ExpressionParserConfiguration
            {
                ReportCubeUniqueName = report.CubeUniqueName,
                SchemaProvider = report.Schema,
                CalculationPlugin = report.PluginManager.GetIfExists<CalculationPlugin>(),
                VariablesPlugin = report.PluginManager.GetIfExists<VariablesPlugin>(),
                AddMissingMembers = addMissingMembers,
                RetrieveMembersFromDatabase = retrieveMembersFromDatabase,
                AllowEmptyExpression = allowEmptyExpression
            };
        }

        /// <summary>
        /// Gets or sets the report cube unique name.
        /// </summary>
        /// <value>The report cube unique name.</value>
        public string ReportCubeUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the schema provider.
        /// </summary>
        /// <value>The schema provider.</value>
        public ISchemaProvider SchemaProvider { get; set; }

        /// <summary>
        /// Gets or sets the calculation plugin, if null, no calculated members are consulted when
        /// evaluating the filter string.
        /// </summary>
        public CalculationPlugin CalculationPlugin { get; set; }

        /// <summary>
        /// Gets or sets the variables plugin, if null, no variable members are consulted when
        /// evaluating the filter string.
        /// </summary>
        public VariablesPlugin VariablesPlugin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether members which don't exist, should be added to the results of the parsing.
        /// </summary>
        public bool AddMissingMembers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether members are retrieved from the database.
        /// </summary>
        public bool RetrieveMembersFromDatabase { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there can be a zero set of members in the result.
        /// </summary>
        public bool AllowEmptyExpression { get; set; }
    }
}
