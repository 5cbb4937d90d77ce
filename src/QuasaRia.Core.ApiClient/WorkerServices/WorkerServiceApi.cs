/*
 * Client for the calls a worker process makes back to the server while running scheduled
 * workflows: a ping, status changes, marking a run finished, recording task results and posting a
 * generated file for saving. PingAsync is the only asynchronous call. The other methods post their
 * models through the base class's synchronous ApiPost and return the wrapped result, with
 * NullApiResult as the payload type.
 */
using System;
using System.Threading.Tasks;

using QuasaRia.Core.ApiClient.Models.Scheduler;
using QuasaRia.Core.ApiClient.Models.SaveFiles;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.ApiClient.WorkerServices
{
    public class WorkerServiceApi : QuasaRiaServerControllerApi
    {
        private const string PingUrl = "Api/SchedulerService/Ping";
        private const string SetWorkflowStatusUrl = "Api/SchedulerService/SetWorkflowStatus";
        private const string MarkScheduledWorkflowFinishedUrl = "Api/SchedulerService/MarkScheduledWorkflowFinished";
        private const string CreateTaskResultEntryUrl = "Api/SchedulerService/CreateWorkflowTaskResult";
        private const string SaveFileToDiskUrl = "Api/SaveFile/SaveFileToDisk";

        public WorkerServiceApi(QuasaRiaServerApiConnection apiConnection) : base(apiConnection)
        {
        }

        /// <summary>
        /// With a NullApiResult payload only the status matters; ResultOk on the returned result
        /// tells whether the server answered successfully.
        /// </summary>
        public async Task<QuasaRiaServerApiResult<NullApiResult>> PingAsync()
        {
            return await ApiGetAsync<NullApiResult>(PingUrl);
        }

        public QuasaRiaServerApiResult<NullApiResult> ChangeWorkflowStatus(WorkflowResultStatusChangedApiModel workflowResultApiModel)
        {
            return ApiPost<NullApiResult>(SetWorkflowStatusUrl, workflowResultApiModel);
        }

        /// <summary>
        /// Packs the three arguments into one finish model, which is sent as a single POST body.
        /// </summary>
        public QuasaRiaServerApiResult<NullApiResult> MarkScheduledWorkflowRunFinished(Guid workflowRunResultId, DateTime dateFinished, WorkflowStatus runStatus)
        {
            var apiModel = new WorkflowResultFinishedApiModel
            {
                WorkflowResultId = workflowRunResultId,
                DateFinished = dateFinished,
                Status = runStatus
            };

            return ApiPost<NullApiResult>(MarkScheduledWorkflowFinishedUrl, apiModel);
        }

        public QuasaRiaServerApiResult<NullApiResult> CreateTaskRunResultEntry(WorkflowTaskResultApiModel taskRunResultApiModel)
        {
            return ApiPost<NullApiResult>(CreateTaskResultEntryUrl, taskRunResultApiModel);
        }

        /// <summary>
        /// Copies the data, name and type out of the generated file, together with the target
        /// directory and naming strategy; the GeneratedFile object itself is not sent.
        /// </summary>
        public QuasaRiaServerApiResult<NullApiResult> SaveFileToDisk(GeneratedFile generatedFile, string targetDirectory, FileNamingStrategy namingStrategy)
        {
            var apiModel = new SaveFileApiModel
            {
                FileData = generatedFile.FileData,
                FileName = generatedFile.FileName,
                FileType = generatedFile.FileType,
                NamingStrategy = namingStrategy,
                TargetDirectory = targetDirectory
            };

            return ApiPost<NullApiResult>(SaveFileToDiskUrl, apiModel);
        }
    }
}
