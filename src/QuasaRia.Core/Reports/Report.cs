using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.ObjectProperties;
using QuasaRia.Core.Reports.EventArgs;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization.Reports;
using QuasaRia.Core.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.Reports
{
    /// <summary>
    /// A user-generatable, repeatable report.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class Report : INameable, IRepositoryObject, IPersistable
    {
        #region Fields

        /// <summary>
        /// Gets or sets the name of the report. Should be unique within the repository.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description/purpose of the report.
        /// </summary>
        [JsonProperty]
        [Obsolete("Use Properties.Summary instead.")]
        public string Description { get; set; }

        /// <summary>
        /// <see cref="PluginManager"/> for this report.
        /// </summary>
        [JsonProperty]
        public PluginManager PluginManager { get; private set; }

        /// <summary>
        /// Additional properties about this report.
        /// </summary>
        public ReportProperties Properties => properties;

        /// <summary>
        /// Summary of the report, short description.
        /// </summary>
        [RepositoryProperty(ReportRepositoryProperties.Summary)]
        public string Summary => properties.Summary;

        /// <summary>
        /// <see cref="ISecurityInfo"/> for this report.
        /// </summary>
        public ISecurityInfo SecurityInfo => securityInfo;

        /// <summary>
        /// Additional properties about this report.
        /// </summary>
        [JsonProperty]
        protected ReportProperties properties = new ReportProperties();

        /// <summary>
        /// Security info.
        /// </summary>
        protected ISecurityInfo securityInfo;

        #endregion

        /// <summary>
        /// Gets or sets the ID of the report. Should never change between report versions.
        /// </summary>
        [JsonProperty]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Creates a new report.
        /// </summary>
        public Report(ISecurityInfo securityInfo)
        {
            // The parameterless constructor leaves PluginManager and securityInfo unset;
            // ResetNonPersistables after deserialization supplies security info.
            PluginManager = new PluginManager(this, securityInfo);
            this.securityInfo = securityInfo;
        }

        /// <summary>
        /// Creates a new report.
        /// </summary>
        public Report()
        {
        }

        /// <summary>
        /// Fires after a report run.
        /// </summary>
        public event EventHandler<AfterReportRunEventArgs> AfterReportRun;

        /// <summary>
        /// Fires before a report run.
        /// </summary>
        public event EventHandler<BeforeReportRunEventArgs> BeforeReportRun;

        /// <summary>
        /// Resets non persistable properties with their default values after deserialization.
        /// </summary>
        /// <returns>True if all plugins reset their non persistable properties successfully.</returns>
        public virtual bool ResetNonPersistables(ResetNonPersistablesEventArgs args)
        {
#pragma warning disable 612
            // Migrates the obsolete serialized Description into Properties.Summary once; clearing
            // it stops it being written back out.
            if (!String.IsNullOrWhiteSpace(Description))
#pragma warning restore 612
            {
                // copy this report's deserialized old-style description to this report's property summary
#pragma warning disable 612
                properties.Summary = Description;
                Description = null;
#pragma warning restore 612
            }

            // Security info is not serialized, so it must be restored from the args before plugins
            // are reset.
            securityInfo = args.SecurityInfo;

            return PluginManager.ResetNonPersistables(args);
        }

        /// <summary>
        /// Generates a new <see cref="ReportSpec"/> for this report.
        /// </summary>
        /// <returns>A new <see cref="ReportSpec"/> for this report.</returns>
        public ReportSpec GenerateReportSpec() => GenerateReportSpec(out _);

        /// <summary>
        /// Generates a new <see cref="ReportSpec"/> for this report.
        /// </summary>
        /// <param name="validationMessages">Any validation messages occuring in the generation of the report spec or copying the report to the spec.</param>
        /// <returns>A new <see cref="ReportSpec"/> for this report.</returns>
        public ReportSpec GenerateReportSpec(out IEnumerable<ValidationMessage> validationMessages)
        {
            // The subclass creates the args and the spec, the report copies itself into it, and
            // only then do BeforeReportRun handlers see it, so they can amend a fully populated
            // spec and add validation messages.
            var eventArgs = this.CreateBeforeReportRunEventArgs();
            CopyTo(eventArgs.ReportSpec);

            BeforeReportRun?.Invoke(this, eventArgs);
            validationMessages = eventArgs.ValidationMessages;

            return eventArgs.ReportSpec;
        }

        /// <summary>
        /// Invokes <see cref="AfterReportRun"/> events after a run of the report.
        /// </summary>
        /// <param name="queryResult">Result of the report run.</param>
        /// <param name="reportSpec">Specifications for this report run.</param>
        public void InvokeAfterReportRun(IReportResult queryResult, ReportSpec reportSpec)
        {
            AfterReportRun?.Invoke(this, new AfterReportRunEventArgs(queryResult, reportSpec));
        }

        /// <summary>
        /// Copies this report to the given <see cref="ReportSpec"/>.
        /// </summary>
        /// <param name="spec">Spec to which to copy the report.</param>
        protected abstract void CopyTo(ReportSpec spec);

        /// <summary>
        /// Must return args with a non-null ReportSpec, since GenerateReportSpec copies into it
        /// right away.
        /// </summary>
        protected abstract BeforeReportRunEventArgs CreateBeforeReportRunEventArgs();
    }
}
