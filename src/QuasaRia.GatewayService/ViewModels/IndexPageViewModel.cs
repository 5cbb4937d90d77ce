/*
 * State shown on the index page. LoggingLevel has no setter and reads the global log level switch
 * on each access, so it always shows the current level.
 */
using QuasaRia.SharedClientServices.Logging;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.GatewayService.ViewModels;

public class IndexPageViewModel
{
    public bool AppConfigured { get; set; }

    public string ErrorMessage { get; set; }

    [Display(Name = "Logging Level")]
    public LogLevel LoggingLevel => LoggingLevelSwitches.QuasaRiaLogLevel;

    public GatewayServiceConfigurationViewModel AppConfiguration { get; set; }
}
