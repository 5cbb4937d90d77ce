/*
 * Lists the authentication choices for sending email; the two SMTP options carry display names.
 */
using System.ComponentModel.DataAnnotations;

namespace QuasaRia.Core.Repository.Email
{
    public enum SendEmailAuthType
    {
        None,
        [Display(Name = "SMTP Basic Auth")]
        SMTPBasicAuth,
        [Display(Name = "SMTP OAuth 2.0")]
        SMTPOAuth20

    }
}
