/*
 * Fetches licence state from the server and caches the latest outcome. The first read triggers a
 * fetch, and later reads return the same object until Refresh replaces it. Each outcome records
 * server time, the secure-date flag, a licence checker when keys exist, and an error text when
 * licensing cannot be confirmed.
 */
using System;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.Validation;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.Licencing;

namespace QuasaRia.SharedClientServices.Licencing
{
    public class LicenceCheckerProvider
    {
        public const string DefaultLicenceError = "The QuasaRia Server does not have a licence installed. Please contact your QuasaRia Administrator.";

        private readonly LicencingApi licencingApi;

        /// <summary>
        /// Null until the first fetch; Refresh swaps in a new object rather than changing this one.
        /// </summary>
        private LicenceCheckerRefreshResult latestRefreshResult;

        public LicenceCheckerProvider(LicencingApi licencingApi)
        {
            this.licencingApi = licencingApi;
        }

        public LicenceCheckerRefreshResult GetLicenceCheckerRefreshResult()
        {
            if (latestRefreshResult == null)
            {
                Refresh();
            }

            return latestRefreshResult;
        }

        public void Refresh()
        {
            latestRefreshResult = Create();
        }

        private LicenceCheckerRefreshResult Create()
        {
            // The local clock is a fallback, kept only if the server call fails.
            var status = new LicenceCheckerRefreshResult
            {
                TimeNowFromServer = DateTime.Now,
            };

            // One call to the licencing API supplies keys, server time and the secure-date flag.
            var licencingApiResult = licencingApi.Licencing();
            if (licencingApiResult.ResultOk)
            {
                var model = licencingApiResult.Result;
                status.TimeNowFromServer = model.TimeNow;
                status.SecureDate = model.SecureDate;
                if (model.LicenceKeys.Count() > 0)
                {
                    // When every key has expired the checker is still kept, but the error text set
                    // below makes NoLicencingErrors false.
                    status.LicenceChecker = new LicenceChecker(model.LicenceKeys, model.TimeNow);
                    if (!status.LicenceChecker.ValidLicence)
                    {
                        status.LicencingErrors = "All QuasaRia Licences have expired. Please contact your QuasaRia Administrator.";
                    }
                }
                else
                {
                    status.LicencingErrors = DefaultLicenceError;
                }
            }
            else if (!String.IsNullOrEmpty(licencingApiResult.Errors))
            {
                // The server's own error text is preferred; a failed call without one gets the
                // default message below.
                status.LicencingErrors = licencingApiResult.Errors;
            }
            else
            {
                status.LicencingErrors = DefaultLicenceError;
            }

            return status;
        }
    }

    public class LicenceCheckerRefreshResult
    {
        /// <summary>
        /// Null when the call failed or the server returned no keys.
        /// </summary>
        public LicenceChecker LicenceChecker { get; set; }

        public DateTime TimeNowFromServer { get; set; }

        public bool SecureDate { get; set; }

        /// <summary>
        /// Null if no error occurred
        /// </summary>
        public string LicencingErrors { get; set; }

        /// <summary>
        /// This is about more than just the licence key checks.
        /// No errors occurred and a <see cref="LicenceChecker"/> has been established and returned from the server.
        /// </summary>
        public bool NoLicencingErrors => String.IsNullOrEmpty(LicencingErrors) && (LicenceChecker != null);
    }
}
