/*
 * An identity whose AuthenticationType is always "QuasaRia", with a settable id, name and
 * authenticated flag.
 */
using System.Security.Principal;

namespace QuasaRia.GatewayService.Models;

public class QuasaRiaUser : IIdentity
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? AuthenticationType => "QuasaRia";
    public bool IsAuthenticated { get; set; }
}
