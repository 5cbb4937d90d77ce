/*
 * Maps a QuasaRiaApplication value to the pair of licence short codes used for per-seat and
 * per-application checks. It also reports whether an application is in the fixed set that needs a
 * device check. The two methods share nothing but the static array, and neither keeps any state
 * between calls.
 */
using System;
using System.Linq;
using QuasaRia.Core.Applications;

namespace QuasaRia.Core.Helpers.Licencing
{
    public static class LicencedAppCodeMapper
    {
        private static readonly QuasaRiaApplication[] applicationsRequiringDeviceCheck = { QuasaRiaApplication.Rambler, QuasaRiaApplication.RamblerWeb, QuasaRiaApplication.ProWriter };
        
        public static LicenceCode MapApplicationCodeToLicenceCode(QuasaRiaApplication application)
        {
            LicenceCode code;

            switch (application)
            {
                case QuasaRiaApplication.Rambler:
                    {
                        code = new LicenceCode() { PerSeatCode = "RD", PerAppCode = "RD" };
                        break;
                    }
                case QuasaRiaApplication.RamblerWeb:
                    {
                        // RamblerWeb shares the per-seat code "RD" with Rambler but has its own
                        // per-app code "RWA". Each of the other three mapped applications uses one
                        // code for both.
                        code = new LicenceCode() { PerSeatCode = "RD", PerAppCode = "RWA" };
                        break;
                    }
                case QuasaRiaApplication.ProWriter:
                    {
                        code = new LicenceCode() { PerSeatCode = "PW", PerAppCode = "PW"};
                        break;
                    }
                case QuasaRiaApplication.Excelerator:
                    {
                        code = new LicenceCode() { PerSeatCode = "XL", PerAppCode = "XL"};
                        break;
                    }
                default:
                    {
                        // Any other enum value throws, including members added to
                        // QuasaRiaApplication later.
                        throw new Exception($"Unrecognised application code: '{application}'");
                    }
            }

            return code;
        }
        
        public static bool RequiresLicenceCheck(QuasaRiaApplication application)
        {
            // Excelerator is mapped above but is not in the array, so it returns false here. Any
            // value missing from the array returns false rather than throwing as the mapper does.
            return applicationsRequiringDeviceCheck.Any(a => a == application);
        }

        public class LicenceCode
        {
            public string PerSeatCode { get; set; }
            public string PerAppCode { get; set; }
        }
    }
}
