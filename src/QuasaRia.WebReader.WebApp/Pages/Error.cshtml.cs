/*
 * Razor Pages model for the error page. On GET it records a request identifier, taken from the
 * current diagnostic Activity when one exists and from the HTTP trace identifier otherwise.
 * ShowRequestId tells the view whether there is an identifier to display.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace QuasaRia.WebReader.WebApp.Pages
{
    /// <summary>
    /// Responses are marked no-store, so neither browsers nor proxies keep a copy of an error page.
    /// </summary>
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    [IgnoreAntiforgeryToken]
    public class ErrorModel : PageModel
    {
        // This file should not contain any application logic
        
        public string? RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
        private readonly ILogger<ErrorModel> _logger;

        public ErrorModel(ILogger<ErrorModel> logger)
        {
            _logger = logger;
        }

        public void OnGet()
        {
            RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier;
        }
    }
}
