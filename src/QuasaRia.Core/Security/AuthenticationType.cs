/*
 * Ways a user can authenticate, with fixed values 0 to 3 and DisplayAttribute names for
 * presentation.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Security;

public enum AuthenticationType
{
    [Display(Name = "Username and Password")]
    QuasaRia = 0,

    [Display(Name = "Windows Authentication")]
    Windows = 1,

    [Display(Name = "Pritenex")]
    PritenexTokens = 2,

    [Display(Name = "External OIDC Provider")]
    OIDC = 3
}
