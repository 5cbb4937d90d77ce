/*
 * Exposes an anonymous POST endpoint that takes a signed payload, unpacks it into a gateway
 * configuration model through SignedPayloadHelper, and gives the model to the configuration
 * manager to save. It replies 200 with no body.
 */
using QuasaRia.Core.ApiClient.Models.GatewayService;
using QuasaRia.Core.Helpers;
using QuasaRia.Core.Serialization;
using QuasaRia.GatewayService.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.GatewayService.Controllers.Api;

[AllowAnonymous]
[ApiController]
[Route("[controller]/[action]")]
public class ConfigurationController : ControllerBase
{
    private readonly GatewayServiceConfigurationManager configurationManager;

    public ConfigurationController(GatewayServiceConfigurationManager configurationManager)
    {
        this.configurationManager = configurationManager;
    }

    [HttpPost]
    public IActionResult Set([FromBody] SignedPayload signedPayload)
    {
        // Exceptions from unpacking or saving are not caught here, so they go to the framework's
        // error handling instead of producing the Ok result.
        var model = SignedPayloadHelper.DeserializeFromSignedPayload<GatewayServiceConfigurationModel>(signedPayload);
        configurationManager.SaveAppConfiguration(model);
        return Ok();
    }
}
