/*
 * Lists the states a data source connection check can report, each with display text taken from
 * its Description attribute.
 */
using System.ComponentModel;

namespace QuasaRia.Core.Data.Connections.DataSources
{
    public enum DataSourceStatus
    {
        /// <summary>
        /// Unknown is the default value, so a status that has not been set yet shows as
        /// "Checking...".
        /// </summary>
        [Description("Checking...")]
        Unknown,
        [Description("OK")]
        OK,
        [Description("Unable to Connect")]
        CouldNotConnect,
        [Description("Authentication Failed")]
        CouldNotLogin,
        [Description("Not Initialized")]
        NotInitialized,
        [Description("Unable to Query")]
        CouldNotQuery,
        [Description("Needs Upgrade")]
        NeedsUpgrade,
        [Description("Unsupported Version")]
        UnsupportedVersion,
        /// <summary>
        /// Empty text, so nothing is shown when a source cannot be tested.
        /// </summary>
        [Description("")]
        CannotTest
    }
}
