/*
 * Loads a report by id from the server repository and checks that it exists, is not deleted and
 * that its module is licensed. It then runs the report synchronously and returns the result for
 * later tasks. While it runs, the report id and name are set in an optional event property store
 * and cleared in a finally block whatever the outcome. If a title plugin is present, it gets a
 * handler that resolves the ReportName token to the report's folder path.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Folders;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Reports;
using QuasaRia.Core.Olap.Reports.Plugins;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Reports.ReportProgress;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Scheduler.Tasks.Reports
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RunReportTask : WorkflowTask
    {
        [JsonProperty]
        private Guid reportId;

        public Guid ReportId
        {
            get => this.reportId;
            set
            {
                // Only this setter checks the value; Json.NET writes the private field directly,
                // so a deserialized task skips this check.
                Contract.RequiresNotEmpty(value, nameof(value));
                this.reportId = value;
            }
        }

        public RunReportTask()
        {
            this.Description = "Run a report";
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            logger.LogDebug("Attempting to run report with Id: {ReportId}", this.ReportId);

            // The store may be absent from the container, which is why every use below is
            // null-conditional.
            IocContainer.Instance.TryGetService<IEventPropertyStore>(out var eventPropertyStore);
            try
            {
                eventPropertyStore?.SetProperty("ReportId", this.ReportId);

                var reportObjectDescriptorApiResult = new QuasaRiaServerRepositoryObjectsApi(runArgs.ApiConnection).GetRepositoryObjectDescriptor(this.ReportId.ToString(), true);

                var reportObjectDescriptor = this.GetResponseOrThrowError<RepositoryObjectDescriptorModel>(reportObjectDescriptorApiResult);


                // Exists and Deleted are checked separately so the failure message says whether
                // the report is missing or deleted.
                if (!reportObjectDescriptor.Exists)
                {
                    throw new InvalidOperationException("The report could not be found in the repository.");
                }

                if (reportObjectDescriptor.Deleted)
                {
                    throw new InvalidOperationException("The report has been deleted from the repository.");
                }

                var olapReportSerializer = new OlapReportSerializer();
                // Type references that name mscorlib in the serialized report are mapped to
                // System.Private.CoreLib so they resolve on the current runtime.
                olapReportSerializer.ObsoleteTypeMap["mscorlib"] = "System.Private.CoreLib";

                var report = SerializedObject.Deserialize(
                    reportObjectDescriptor.Id.ToString(),
                    reportObjectDescriptor.Name,
                    reportObjectDescriptor.SerializedObject,
                    serializer: olapReportSerializer,
                    securityInfo: runArgs.SecurityInfo,
                    out var validationMessages);

                var folderApi = new QuasaRiaServerFolderApi(runArgs.ApiConnection);

                var licenceChecker = runArgs.LicenceChecker;
                // Checked after deserialization because the module short code comes from the
                // loaded report.
                if (!licenceChecker.IsLicenced(report.Module.ShortCode))
                {
                    throw new InvalidOperationException($"The module {report.Module.ShortCode} for report {report.Name} is not licenced.");
                }

                logger.LogDebug("Running report " + report.Name + " for workflow " + runArgs.WorkflowResult.ScheduledWorkflow.Name);
                eventPropertyStore?.SetProperty("ReportName", report.Name);
                // Guarded so the extra folder lookup runs only when Information logging is on; a
                // failed lookup leaves the type as "Unknown".
                if (logger.IsEnabled(LogLevel.Information))
                {
                    var reportType = "Unknown";
                    var folderApiResult = folderApi.Get(reportObjectDescriptor.FolderId.ToString());
                    if (folderApiResult.ResultOk)
                    {
                        reportType = folderApiResult.Result.GetReportType().ToDescription();
                    }

                    logger.LogInformation("Opened report '" + report.Name + "'. ReportType=" + reportType);
                }

                var titlePlugin = report.PluginManager.GetIfExists<ReportTitlePlugin>();
                if (titlePlugin != null)
                {
                    // Runs each time the token is resolved and calls the folder API at that point.
                    // Example: FullPath "Sales/Monthly" and report "Q1" give "\Sales\Monthly\Q1".
                    Func<string> reportNameTokenHandler = () =>
                    {
                        var folderResult = folderApi.Get(reportObjectDescriptor.FolderId.ToString());
                        return "\\" + folderResult.Result.FullPath().Replace("/", "\\") + "\\" + report.Name;
                    };

                    titlePlugin.AddExternalTokenHandler(Olap.Reports.Title.TitleToken.ReportName, reportNameTokenHandler);
                }

                var reportRunner = IocContainer.Instance
                    .Get<OlapReportRunner>();

                // Blocks until the run finishes; progress reports are discarded, and cancellation
                // comes from the workflow's thread token.
                var result = reportRunner.RunSync(report, new NullNotifyProgress(), runArgs.ThreadCancellationToken);
                // Keeps the report together with its result in the task result handed to later
                // tasks.
                return new RunReportTaskResult(report, result);
            }
            finally
            {
                // Both keys are cleared even when an exception was thrown before ReportName was
                // set.
                eventPropertyStore?.ClearProperty("ReportId");
                eventPropertyStore?.ClearProperty("ReportName");
            }
        }
    }
}
