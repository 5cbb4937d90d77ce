/*
 * Plain data holder for a list of licence keys, a time value and a SecureDate flag, with no logic
 * of its own.
 */
using System;
using System.Collections.Generic;

namespace QuasaRia.UI.WPF.Helpers.QuasaRiaServer
{
    public class QuasaRiaLicencing
    {
        #region Constructors

        public QuasaRiaLicencing()
        {
        }

        #endregion

        #region Properties

        public List<string> LicenceKeys { get; set; }
            
        public DateTime TimeNow { get; set; }
                
        public bool SecureDate { get; set; }
                      
        #endregion
    }
}
