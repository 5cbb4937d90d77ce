/*
 * Writes all selected report results from earlier workflow tasks into a single file in the
 * directory named by a server setting. That directory is read at run time, and the Endpoint string
 * is used as the generated file's name. Saving goes through the worker-service API with the
 * default file naming strategy.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.RepositoryObjects;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks.Files;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Tasks.Endpoint
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PublishEndpointTask : PackageItemsWorkflowTask
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private GenerationFileType fileType;
        /// <summary>
        /// Passed to CreateFile as the file name, not used as a path; the directory comes from the
        /// server setting.
        /// </summary>
        [JsonProperty] string endpoint;

        public GenerationFileType FileType{
	        get => this.fileType;
	        set => this.fileType = value;
        }

        public string Endpoint {
            get => this.endpoint;
            set => this.endpoint = value;
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            var reports = this.GetReportResultsToProcess(runArgs.WorkflowResult.TaskRunResults, this.fileType);

            var settings = new QuasaRiaServerSettingsApi(runArgs.ApiConnection);
            // Read on every run, so changing the server setting takes effect without editing the
            // task.
            var targetDirectory = this.GetResponseOrThrowError(settings.PublishedReportEndpointSetting());
            
            // With no results nothing is written and the task still succeeds; GenerateFileTask
            // throws in the same case.
            this.SaveFileForAllResults(reports, runArgs.ApiConnection, targetDirectory);
               
            return new EmptyTaskResult();
        }

        private  bool SaveFileForAllResults(IEnumerable<QuasaRia.Core.Reports.Olap.Results.ReportResults> reportAndResultPairs, QuasaRiaServerApiConnection apiConnection, string targetDirectory)
        {
            var any = false;
            if (reportAndResultPairs.Any())
            {
                any = true;
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPairs, fileType, Endpoint);
                this.SaveFile(apiConnection, generatedFile, targetDirectory);
            }

            return any;
        }

        private void SaveFile(QuasaRiaServerApiConnection apiConnection, GeneratedFile generatedFile, string targetDirectory)
        {
            var saveFileApi = new WorkerServiceApi(apiConnection);
            // default(FileNamingStrategy) is the enum's zero value, whichever member that is.
            var apiResult = saveFileApi.SaveFileToDisk(generatedFile, targetDirectory, default(FileNamingStrategy));
            this.GetResponseOrThrowError<NullApiResult>(apiResult);
        }
    }
}
