/*
 * Answers anonymous requests to the root path with a health response, showing the service is
 * reachable.
 */
using QuasaRia.Web.Core.Middleware;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace QuasaRia.WorkerService.Controllers;

[Route("")]
[AllowAnonymous]
public class HomeController : ControllerBase
{
    [HttpGet("")]
    public IActionResult Index()
    {
        return Ok(new HealthCheckResponse());
    }
}
