/*
 * Holds the three password form fields, each required by data annotations. ClearFields nulls all
 * three in place after a successful change.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.WebReader.Components.Security.Credentials;

public class ChangePasswordViewModel
{
    [Required]
    public string ExistingPassword { get; set; }
    
    [Required]
    public string NewPassword { get; set; }
    
    [Required]
    public string ConfirmNewPassword { get; set; }

    public void ClearFields()
    {
        ExistingPassword = null;
        NewPassword = null;
        ConfirmNewPassword = null;
    }
}
