using System;
using System.Linq;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.Security.Claims;

namespace QuasaRia.UI.WPF.Application.Helpers
{
    /// <summary>
    /// Contains methods for configuring the ApplicationInfo state singleton
    /// </summary>
    internal class ApplicationInfoHelper
    {
        /// <summary>
        /// Sets the app-wide info once at startup; reader mode is the default unless the command
        /// line says otherwise.
        /// </summary>
        internal static void ConfigureApplicationInfo()
        {
            ApplicationInfo applicationInfo;

            if (DetermineIfReaderFromCommandLineArgs())
            {
                applicationInfo = CreateApplicationInfoForDesktopReaderApp();
            }
            else
            {
                applicationInfo = CreateApplicationInfoForDesignerApp();
            }
         
            Core.CommonInterfaces.Application.ApplicationInfo.SetApplicationInfo(applicationInfo);   
        }
        
        /// <summary>
        /// Configures the application info object for the QuasaRia design app.
        /// </summary>
        private static ApplicationInfo CreateApplicationInfoForDesignerApp()
        {
            // The designer gets the claim set with everything granted; the reader gets its own
            // claim set.
            var claimSet = new ClaimSetBuilder().BuildAllGrantedClaimSet();
            
            var applicationInfo = new ApplicationInfo(
                QuasaRiaApplication.Designer,
                "QuasaRia Designer",
                "QuasaRia Designer",
                isReader: false,
                "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Images/logo.jpg",
                claimSet);

            return applicationInfo;
        }
        
        /// <summary>
        /// Configures the application info object for the QuasaRia desktop reader app.
        /// </summary>
        private static ApplicationInfo CreateApplicationInfoForDesktopReaderApp()
        {
            var claimSet = new ClaimSetBuilder().BuildQuasaRiaDesktopReaderAppClaimSet();
            
            var applicationInfo = new ApplicationInfo(QuasaRiaApplication.Reader, 
                "QuasaRia Reader",
                "QuasaRia Reader",
                isReader: true,
                "pack://application:,,,/QuasaRia.UI.WPF;component/Resources/Images/logo.jpg",
                claimSet);

            return applicationInfo;
        }

        /// <summary>
        /// Determines the app from the command line arguments. If the /reader switch is found with a value, that value is returned. Default is true.
        /// <remarks>The only valid values is for /reader are true or false.</remarks>
        /// </summary>
        /// <returns></returns>
        private static bool DetermineIfReaderFromCommandLineArgs()
        {
            // Reader is the default: no switch, a switch with no "=value", or a value that is not
            // a boolean all give true.
            bool isReader = true;

            // Search for /reader switch
            var switchArg = Environment.GetCommandLineArgs().FirstOrDefault(a => a.ToLower().Trim().StartsWith("/reader"));

            if (switchArg != null)
            {
                // Only "/reader=value" with a single "=" gives two parts; e.g. "/reader=false"
                // gives ["/reader","false"], which selects the designer.
                var parts = switchArg.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 2)
                {
                    if (!bool.TryParse(parts[1], out bool appMode))
                    {
                        isReader = true;
                    }
                    else
                    {
                        isReader = appMode;
                    }
                }
            }

            return isReader;
        }

    }
}
