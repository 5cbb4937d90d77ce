/*
 * Runs one queued workflow inside the dependency scope the manager creates for it. RunAsync
 * validates the request's credentials against the shared server connection, deserializes the
 * workflow, fetches claims from the server and places them on securityInfo. It then refreshes the
 * data providers and hands everything to ScheduledWorkflowEngine. An exception anywhere in that
 * sequence is logged and reported back to the server as an Error run instead of propagating to the
 * manager.
 */
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Login;
using QuasaRia.Core.ApiClient.Models.Security.Authentication;
using QuasaRia.Core.ApiClient.WorkerServices;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.QuasaRiaServerApi;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Scheduler;
using QuasaRia.Core.Scheduler.Models;
using QuasaRia.Core.Security;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Serialization;
using QuasaRia.Core.Threading;
using QuasaRia.Core.Validation;
using Microsoft.Extensions.Logging;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace QuasaRia.WorkerService.Services;

public class RunWorkflowService
{
    private readonly IDataProviderCollection dataProviderCollection;
    private readonly QuasaRiaServerApiConnection apiConnection;
    private readonly ISecurityInfo securityInfo;
    private readonly IQuasaRiaRepository quasaRiaRepository;
    private readonly ScheduledWorkflowEngine scheduledWorkflowEngine;
    private readonly ILogger<RunWorkflowService> logger;

    public RunWorkflowService(ISecurityInfo securityInfo,
                              IDataProviderCollection dataProviderCollection,
                              QuasaRiaServerApiConnection apiConnection,
                              IQuasaRiaRepository quasaRiaRepository,
                              ScheduledWorkflowEngine scheduledWorkflowEngine,
                              ILogger<RunWorkflowService> logger)
    {
        this.dataProviderCollection = dataProviderCollection;
        this.apiConnection = apiConnection;
        this.securityInfo = securityInfo;
        this.quasaRiaRepository = quasaRiaRepository;
        this.scheduledWorkflowEngine = scheduledWorkflowEngine;
        this.logger = logger;
    }

    /// <summary>
    /// The cancellation token comes from RunningWorkflowManager, which can cancel it while the
    /// engine runs; here it is only passed into the run arguments.
    /// </summary>
    public async Task RunAsync(RunWorkflowModel model, ThreadCancellationToken runningWorkflowCancellationToken)
    {
        try
        {
            // Credentials are checked first, so the claims request and every later server call use
            // a connection whose login has just been validated.
            await ConfigureQuasaRiaServerApiConnection(model);

            var repositorySecurityProvider = quasaRiaRepository.RepositorySecurityProvider();

            var serializer = new GenericJsonSerializer<ScheduledWorkflow>();

            var workflow = serializer.Deserialize(model.SerializedWorkflow, out var validationMessages);

            var claimsApi = new LoginApi(apiConnection);

            var claims = await claimsApi.GetMyClaims();
            claims.EnsureSuccess();

            var claimsPrincipal = ClaimsResponseModel.CreateFromModel(claims.Result);

            // securityInfo is the same instance passed into the run arguments below, so the
            // workflow run receives the principal built from the claims the server returned.
            securityInfo.ClaimsPrincipal = claimsPrincipal;

            logger.LogDebug("Loading data providers.");

            // Data providers are reloaded for every run, after the principal is set.
            RefreshDataProviderCollection();

            var workflowRunArgs = WorkflowRunArgs.Build(
                                                        scheduledWorkflow: workflow,
                                                        workflowRunResultId: model.WorkflowResultId,
                                                        schedulerService: model.SchedulerService,
                                                        scheduledStartTime: model.DateScheduled,
                                                        runNow: model.RunNow,
                                                        apiConnection: apiConnection,
                                                        securityInfo: securityInfo,
                                                        threadCancellationToken: runningWorkflowCancellationToken);

            logger.LogDebug("Starting workflow.");

            scheduledWorkflowEngine.RunWorkflow(workflowRunArgs);

            logger.LogDebug("Finished workflow successfully.");
        }
        catch (Exception ex)
        {
            // The exception is not rethrown. Instead the result identified by WorkflowResultId is
            // marked finished with status Error at the current UTC time, and the manager sees the
            // call complete normally.
            logger.LogError(ex, "An error occurred while running the workflow.");

            var workerServiceApi = new WorkerServiceApi(apiConnection);
            workerServiceApi.MarkScheduledWorkflowRunFinished(
                                                              model.WorkflowResultId,
                                                              DateTime.UtcNow,
                                                              WorkflowStatus.Error);
        }
    }

    /// <summary>
    /// Validates model.Credentials with QuasaRiaServerAccessChecker against the shared
    /// apiConnection and requires success. The checker's error message goes into the contract text,
    /// so the logged failure shows why the credentials were refused.
    /// </summary>
    private async Task ConfigureQuasaRiaServerApiConnection(RunWorkflowModel model)
    {
        logger.LogDebug("Validating the Worker Service user into QuasaRia Server.");
        var validateConnectionResult = await QuasaRiaServerAccessChecker.Validate(model.Credentials, apiConnection);
        Contract.Requires(validateConnectionResult.IsSuccess, $"The supplied credentials were not valid: {validateConnectionResult.ErrorMessage}");
    }

    /// <summary>
    /// Requires the refresh to report Loaded before the engine is started.
    /// </summary>
    private void RefreshDataProviderCollection()
    {
        var loadResult = dataProviderCollection.Refresh();
        Contract.Requires(loadResult.Loaded, "Failed to load the Data Providers");
    }
}
