/*
 * Login form; both fields are required, and Password renders as a masked input.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.GatewayService.ViewModels;

public class LoginViewModel
{
    [Required]
    public string Username { get; set; }

    [Required]
    [DataType(DataType.Password)]
    public string Password { get; set; }
}
