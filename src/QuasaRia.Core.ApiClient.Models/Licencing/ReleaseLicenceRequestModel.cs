/*
 * Asks for the licence held by one device and application to be released. Both members are marked
 * [Required] for data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;
using QuasaRia.Core.Applications;

namespace QuasaRia.Core.ApiClient.Models.Licencing
{
    public class ReleaseLicenceRequestModel
    {
        [Required]
        public string DeviceName { get; set; }
        [Required]
        public QuasaRiaApplication QuasaRiaApplication { get; set; }
    }
}
