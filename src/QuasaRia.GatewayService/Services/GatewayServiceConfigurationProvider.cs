/*
 * Shared holder for the gateway configuration; a null Config means the service is not configured.
 */
using QuasaRia.Core.ApiClient.Models.GatewayService;

namespace QuasaRia.GatewayService.Services;

public class GatewayServiceConfigurationProvider
{
    public GatewayServiceConfigurationModel Config { get; set; }
    public bool IsAppConfigured => Config != null;
}
