/*
 * Holds a server login outcome flag and an optional error message.
 */
namespace QuasaRia.GatewayService.Models;

public class QuasaRiaServerLoginResult
{
    public bool LoggedIn { get; set; }
    public string? ErrorMessage { get; set; }
}
