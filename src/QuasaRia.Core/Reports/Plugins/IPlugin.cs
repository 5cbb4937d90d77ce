using System;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;

namespace QuasaRia.Core.Reports.Plugins
{
    /// <summary>
    /// A report plugin, held by the report's <see cref="PluginManager"/>.
    /// </summary>
    public interface IPlugin : IDisposable
    {
        /// <summary>
        /// The report this plugin belongs to.
        /// </summary>
        Report Report { get; }

        /// <summary>
        /// Attaches the plugin to its report and security info.
        /// </summary>
        void Initialize(Report report, ISecurityInfo securityInfo);

        /// <summary>
        /// Resets non-persistable properties after deserialization.
        /// </summary>
        bool ResetNonPersistables(ResetNonPersistablesEventArgs args);

        /// <summary>
        /// False keeps the plugin out of the saved report.
        /// </summary>
        bool IncludeInSerialization();
    }
}
