/*
 * Saves report results from earlier workflow tasks as files in a target directory through the
 * server's worker-service API. Execute chooses one combined file or one file per result according
 * to GenerationOption. Each generated file is then saved with the task's TargetDirectory and
 * NamingStrategy. A run that finds no results throws, so an empty workflow fails this task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.Folders;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Helpers.Exporting;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Scheduler.Models.Results;
using QuasaRia.Core.Scheduler.Tasks.TaskResults;
using Newtonsoft.Json;

namespace QuasaRia.Core.Scheduler.Tasks.Files
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GenerateFileTask : PackageItemsWorkflowTask
    {
        /// <summary>
        /// Include stores the zero value explicitly, so the saved JSON always records the option
        /// and file type.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private GenerationOptions generationOption;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private GenerationFileType fileType;
        /// <summary>
        /// Passed unchanged to SaveFileToDisk for every file this task saves.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] private FileNamingStrategy namingStrategy;
        [JsonProperty] private string targetDirectory;
        /// <summary>
        /// Used only in combined mode; in per-result mode CreateFile gets null and names each file
        /// itself.
        /// </summary>
        [JsonProperty] private string generatedFileName;

        public GenerationOptions GenerationOption
        {
            get => this.generationOption;
            set => this.generationOption = value;
        }

        public GenerationFileType FileType
        {
            get => this.fileType;
            set => this.fileType = value;
        }

        public FileNamingStrategy NamingStrategy
        {
            get => this.namingStrategy;
            set => this.namingStrategy = value;
        }

        public string TargetDirectory
        {
            get => this.targetDirectory;
            set => this.targetDirectory = value;
        }

        public string GeneratedFileName
        {
            get => this.generatedFileName;
            set => this.generatedFileName = value;
        }

        public override TaskResult Execute(WorkflowRunArgs runArgs)
        {
            var reports = this.GetReportResultsToProcess(runArgs.WorkflowResult.TaskRunResults, this.fileType);

            var saved = false;
            switch (this.generationOption)
            {
                case GenerationOptions.CombineResultsOneFile:
                    saved = this.SaveFileForAllResults(reports, runArgs.ApiConnection);
                    break;
                case GenerationOptions.FileEachResult:
                    saved = this.SaveFileForEachResult(reports, runArgs.ApiConnection);
                    break;
                default:
                    // Reached for any stored value other than the two handled options.
                    throw new NotImplementedException();
            }

            // saved is false only when no results were selected, since both helpers set it once a
            // file is saved.
            if (!saved)
            {
                throw new Exception("The generate file task did not find any reports to save to disk.");
            }

            return new EmptyTaskResult();
        }

        private bool SaveFileForAllResults(IEnumerable<QuasaRia.Core.Reports.Olap.Results.ReportResults> reportAndResultPairs, QuasaRiaServerApiConnection apiConnection)
        {
            var any = false;
            if (reportAndResultPairs.Any())
            {
                any = true;
                // Builds one file from all results, so only one SaveFileToDisk call is made in
                // this mode.
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPairs, fileType, generatedFileName);
                this.SaveFile(apiConnection, generatedFile);
            }

            return any;
        }

        private bool SaveFileForEachResult(IEnumerable<QuasaRia.Core.Reports.Olap.Results.ReportResults> reportAndResultPairs, QuasaRiaServerApiConnection apiConnection)
        {
            var any = false;
            foreach (var reportAndResultPair in reportAndResultPairs)
            {
                var generatedFile = ReportResultToFileHelper.CreateFile(reportAndResultPair, this.fileType, null);
                // Each file is saved before the next is generated, so an error partway leaves
                // earlier files in place.
                this.SaveFile(apiConnection, generatedFile);
                any = true;
            }

            return any;
        }

        private void SaveFile(QuasaRiaServerApiConnection apiConnection, GeneratedFile generatedFile)
        {
            var saveFileApi = new WorkerServiceApi(apiConnection);
            var apiResult = saveFileApi.SaveFileToDisk(generatedFile, this.targetDirectory, this.namingStrategy);
            // The typed result is discarded; the call is kept for its check of apiResult.
            this.GetResponseOrThrowError<NullApiResult>(apiResult);
        }
    }
}
