/*
 * Groups a set of licence keys with a current time value and a SecureDate flag.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.ApiClient.Models.Licencing
{
    public class QuasaRiaLicencingModel
    {
        public IEnumerable<string> LicenceKeys { get; set; }
        public DateTime TimeNow { get; set; }
        public bool SecureDate { get; set; }
    }
}
