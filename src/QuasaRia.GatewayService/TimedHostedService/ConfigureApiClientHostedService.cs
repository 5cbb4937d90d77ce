/*
 * Loads the gateway configuration file once when the host starts, synchronously inside StartAsync;
 * stopping does nothing. The manager is resolved once for the lifetime of this hosted service.
 */
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.GatewayService.Services;
using Microsoft.Extensions.Hosting;

namespace QuasaRia.GatewayService.TimedHostedService;

public class ConfigureApiClientHostedService : IHostedService
{
    private readonly GatewayServiceConfigurationManager appConfigurationManager;

    public ConfigureApiClientHostedService(GatewayServiceConfigurationManager appConfigurationManager)
    {
        this.appConfigurationManager = appConfigurationManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Read errors are absorbed inside ConfigureFromFile, so a bad file does not stop the host
        // from starting.
        appConfigurationManager.ConfigureFromFile();

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
