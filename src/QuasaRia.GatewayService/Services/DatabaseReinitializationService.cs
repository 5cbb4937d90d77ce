/*
 * Rebuilds a working database from an external gateway integration. It records an initial job
 * state under the working database name, obtains a table manager for the command's provider,
 * prepares the database and runs the reinitialisation. Failures are logged and written into the
 * job state instead of being rethrown, so the returned task completes normally either way.
 */
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Gateway.Models;
using QuasaRia.Core.Gateway.Helpers;
using QuasaRia.Core.Gateway.Integrations;
using QuasaRia.Core.Gateway.Models;
using QuasaRia.Web.Core.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace QuasaRia.GatewayService.Services;

public class DatabaseReinitializationService
{
    private readonly ProcessingStateManager processingStateManager;
    private readonly IocContainerProvider iocContainerProvider;
    private readonly ILogger<DatabaseReinitializationService> logger;

    public DatabaseReinitializationService(ProcessingStateManager processingStateManager, IocContainerProvider iocContainerProvider, ILogger<DatabaseReinitializationService> logger)
    {
        this.processingStateManager = processingStateManager;
        this.iocContainerProvider = iocContainerProvider;
        this.logger = logger;
    }

    public async Task ProcessAsync(GatewayInitialisationCommandModel model)
    {
        logger.LogInformation("Starting reinitialization of database. Job Id (WorkingDatabaseName) is {WorkingDatabaseName}",
                              model.WorkingDatabaseName);

        // Opens an IoC scope for this context; the finally block clears it on success and on
        // failure alike.
        iocContainerProvider.InjectScopeForCurrentContext();
        
        try
        {
            // create new job and save it initially
            var jobStateData = processingStateManager.SetInitialState(model.WorkingDatabaseName);
            
            // The state object from SetInitialState is passed to Reinitialise, so progress is
            // recorded against the same job.
            var tableManager = await GatewayLocalTableManagerHelper.GetIntegratedTableManager(model);
            
            logger.LogInformation("Preparing Database");
            tableManager.PrepareWorkingDatabase();
            
            logger.LogInformation("Reinitalise starting now ... ");
            await tableManager.Reinitialise(model, jobStateData);
        }
        catch (System.Exception exception)
        {
            // The job is looked up by WorkingDatabaseName and marked Error with the exception
            // message, so anyone reading that job's state sees the failure.
            logger.LogError(exception, "Failed to initialise working db from ERP.");
            // get job and stop it in case it was running before returning error
            var jobStateData1 = processingStateManager.ReadState(model.WorkingDatabaseName);

            jobStateData1.Update(ProcessingState.Error, $"Error: {exception.Message}");
        }
        finally
        {
            iocContainerProvider.ClearScopeForCurrentContext();
        }
    }
}
