/*
 * Keeps a report's settings keyed by the full name of the type used at each call, persists them
 * through opt-in Json fields, and copies them into the spec whenever the report raises
 * BeforeReportRun. Initialize subscribes to that event and Dispose unsubscribes once. A legacy
 * dictionary keyed by Type is folded into the name-keyed one when ResetNonPersistables runs, which
 * also creates that dictionary if the parameterless constructor left it null.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Plugins;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Plugins.Settings
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ReportSettingsPlugin : IPlugin, IPersistable
    {
        protected bool disposed;
        protected ISecurityInfo securityInfo;

        /// <summary>
        /// Read only by MigrateSettings, which empties it into reportSettingsByTypeName.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use reportSettingsByTypeName instead.")]
        protected Dictionary<Type, IReportSetting> reportSettingsByType;

        [JsonProperty]
        protected Dictionary<string, IReportSetting> reportSettingsByTypeName;

        public Report Report { get; private set; }

        /// <summary>
        /// Creates the name-keyed store before Initialize so Add and Get work immediately.
        /// </summary>
        public ReportSettingsPlugin(Report report, ISecurityInfo securityInfo)
        {
            reportSettingsByTypeName = new Dictionary<string, IReportSetting>();
            Initialize(report, securityInfo);
        }

        /// <summary>
        /// Leaves both dictionaries and Report null until the fields are populated and Initialize
        /// runs.
        /// </summary>
        public ReportSettingsPlugin()
        {
        }

        public T Get<T>() where T : IReportSetting
        {
            // The key is typeof(T).FullName at the call site, not the stored object's runtime
            // type: a setting added as Add<IFoo> is found by Get<IFoo> but not by Get of its
            // concrete class. A missing key yields null for a reference T.
            reportSettingsByTypeName.TryGetValue(GenerateKey<T>(), out IReportSetting value);
            return (T)value;
        }

        public void Add<T>(T setting) where T : IReportSetting
        {
            Contract.RequiresNotNull(setting, nameof(setting));
            // The indexer overwrites any setting already stored under the same key.
            reportSettingsByTypeName[GenerateKey<T>()] = setting;
        }

        public void Remove<T>() where T : IReportSetting
        {
            reportSettingsByTypeName.Remove(GenerateKey<T>());
        }

        /// <summary>
        /// Returns true after migrating; the event args are not read.
        /// </summary>
        public bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
            MigrateSettings();

            return true;
        }

        public void Initialize(Report report, ISecurityInfo securityInfo)
        {
            Contract.RequiresNotNull(report, nameof(report));
            Contract.RequiresNotNull(securityInfo, nameof(securityInfo));

            Report = report;
            this.securityInfo = securityInfo;

            // Each call adds another handler, and Dispose removes one.
            report.BeforeReportRun += BeforeReportRun;
        }

        /// <summary>
        /// Requires Initialize to have run, since it dereferences Report; the disposed flag keeps
        /// repeated calls to a single unsubscribe.
        /// </summary>
        public virtual void Dispose()
        {
            if (!disposed)
            {
                Report.BeforeReportRun -= BeforeReportRun;
                disposed = true;
            }
        }

        public bool IncludeInSerialization() => true;

        private void BeforeReportRun(object sender, BeforeReportRunEventArgs e)
        {
            // Each run appends the current values to whatever settings the spec already holds.
            e.ReportSpec.ReportSettings.AddRange(reportSettingsByTypeName.Values);
        }

        /// <summary>
        /// FullName includes assembly-qualified type arguments for generic types, so settings of
        /// generic types are keyed by the exact constructed type.
        /// </summary>
        private string GenerateKey<T>() => typeof(T).FullName;

        /// <summary>
        /// Safe to call repeatedly: once the legacy field is cleared, later calls only ensure the
        /// name-keyed store exists.
        /// </summary>
        private void MigrateSettings()
        {
            if (reportSettingsByTypeName == null)
            {
                reportSettingsByTypeName = new Dictionary<string, IReportSetting>();
            }  

            if (reportSettingsByType != null)
            {
                foreach (var keyValue in reportSettingsByType)
                {
                    if (keyValue.Value != null)
                    {
                        // Each legacy entry is re-keyed by its Type's full name, the same string
                        // GenerateKey gives for that type, overwriting any name-keyed entry with
                        // that name; null values are dropped.
                        var type = keyValue.Key ?? keyValue.Value.GetType();
                        reportSettingsByTypeName[type.FullName] = keyValue.Value;
                    }           
                }

                // Clearing the legacy field stops migration from repeating, so the obsolete field
                // holds no data from here on.
                reportSettingsByType = null;
            }         
        }
    }
}        
