/*
 * Error-page model; ShowRequestId is false for a null or empty request id.
 */
namespace QuasaRia.GatewayService.Models;

public class ErrorViewModel
{
    public string? RequestId { get; set; }
    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
