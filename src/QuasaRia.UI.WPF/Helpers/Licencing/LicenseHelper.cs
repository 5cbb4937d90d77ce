/*
 * Enforces server licensing on the client and reports messages through the callback given at
 * construction. CheckLicence refreshes the licence result, records any expiry warning and whether
 * the licence still holds. A timer started only by SetNextCheckTime repeats that check, and it
 * stops after a failed check. CheckUserDevice asks the server whether this device may be used, at
 * most once per five minutes. EnforceAllLicencing combines both results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Licencing;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Helpers.Licencing;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Security;
using QuasaRia.SharedClientServices.Licencing;
using QuasaRia.UI.WPF.Models;

namespace QuasaRia.UI.WPF.Helpers.Licencing
{
    public class LicenseHelper
    {
        /// <summary>
        /// Minutes between server device checks in CheckUserDevice.
        /// </summary>
        private const int LicenceCheckInterval = 5;
        private static readonly Random random = new Random();
        private System.Timers.Timer licenceCheckTimer;
        private int failedLicenseChecks;

        // Time of the last user device check, used to limit how often the check runs.
        private DateTime lastDeviceCheck = DateTime.MinValue;
        private System.Action<string, bool> displayCallback;

        public string ServerWarning { get; internal set; }

        /// <summary>
        /// Starts true; this class only ever sets it to false, so it stays false after one failed
        /// CheckLicence.
        /// </summary>
        public bool IsLicensed { get; internal set; } = true;

        public LicenseHelper(System.Action<string, bool> displayCallback)
        {
            Contract.RequiresNotNull(displayCallback, nameof(displayCallback));
            this.displayCallback = displayCallback;

            // The timer starts disabled, and SetNextCheckTime replaces this one-second interval
            // before first enabling it.
            this.licenceCheckTimer = new System.Timers.Timer(TimeSpan.FromSeconds(1).TotalMilliseconds);
            this.licenceCheckTimer.Elapsed += (sender, e) =>
            {
                // Disabling during the check stops another tick firing while a slow check runs;
                // the timer is re-enabled only when the licence still holds.
                this.licenceCheckTimer.Enabled = false;
                if (this.CheckLicence())
                {
                    this.licenceCheckTimer.Enabled = true;
                }
            };
            this.licenceCheckTimer.Enabled = false;
        }

        public bool CheckLicence()
        {
            bool isLicenced = false;

            LicenceCheckerProvider licenceCheckerProvider = IocContainer.Instance.Get<LicenceCheckerProvider>();
            licenceCheckerProvider.Refresh();
            LicenceCheckerRefreshResult licenceCheckerReulst = licenceCheckerProvider.GetLicenceCheckerRefreshResult();

            if (licenceCheckerReulst.NoLicencingErrors)
            {
                LicenceChecker licenceChecker = licenceCheckerReulst.LicenceChecker;

                isLicenced = true;
                // Any non-empty message built from 14 and the server time is kept as ServerWarning
                // with the renewal request appended.
                string licencingMessage = licenceChecker.GenerateLicencingMessage(14, licenceCheckerReulst.TimeNowFromServer);
                if (!string.IsNullOrEmpty(licencingMessage))
                {
                    this.ServerWarning = licencingMessage + "Please contact your QuasaRia Administrator to renew and ensure continuity of service.";
                }

                // A result without licensing errors still fails once the server time is past the
                // furthest expiry date.
                if (licenceCheckerReulst.TimeNowFromServer > licenceChecker.FurthestExpiryDate)
                {
                    isLicenced = false;
                }
            }

            if (isLicenced)
            {
                this.SetNextCheckTime(licenceCheckerReulst.SecureDate);
            }
            else
            {
                // An existing expiry warning is kept rather than replaced by the no-licence
                // message.
                if (string.IsNullOrEmpty(this.ServerWarning))
                {
                    this.ServerWarning = "The QuasaRia Server does not have a licence installed. Please contact your QuasaRia Administrator.";
                }

                this.IsLicensed = false;
            }

            // The warning is shown on every check while it is set, with isLicenced telling the
            // callback whether the licence still holds.
            if (!string.IsNullOrEmpty(this.ServerWarning))
            {
                this.displayCallback.Invoke(this.ServerWarning, isLicenced);
            }

            return isLicenced;
        }

        public void SetNextCheckTime(bool secureDate)
        {
            TimeSpan nextCheckDue;

            if (secureDate)
            {
                // Random.Next excludes its upper bound, so a secure date gives 420 to 539 minutes
                // and otherwise 10 to 29 seconds before the next check.
                nextCheckDue = TimeSpan.FromMinutes(random.Next(420, 540));

                this.failedLicenseChecks = 0;
            }
            else
            {
                nextCheckDue = TimeSpan.FromSeconds(random.Next(10, 30));
                this.failedLicenseChecks++;
            }

            // Enabling here also starts the timer the first time CheckLicence succeeds.
            this.licenceCheckTimer.Interval = nextCheckDue.TotalMilliseconds;
            this.licenceCheckTimer.Enabled = true;
        }

        public bool CheckUserDevice()
        {
            bool isValidDevice = false;
            // Any authentication type other than QuasaRia counts as federated and skips the device
            // check entirely.
            bool isFederatedAuthenticationMode = IocContainer.Instance.Get<QuasaRia.SharedClientServices.RepositoryServerProvider.IRepositoryServerProvider>().ServerInfo.ServerAuthenticationType != AuthenticationType.QuasaRia;
            if (isFederatedAuthenticationMode)
            {
                return true; // no licencing check to do
            }

            // For example, a call three minutes after the last server check returns true without
            // contacting the server, while a call six minutes after it does contact the server.
            if (DateTime.UtcNow > this.lastDeviceCheck.AddMinutes(LicenseHelper.LicenceCheckInterval))
            {
                using (new QuasaRiaWaitCursor())
                {
                    LicencingApi licencingApi = IocContainer.Instance.Get<LicencingApi>();
                    var result = licencingApi.DeviceCheck();
                    // The time is stored before the result is examined, so failed checks are also
                    // not repeated for five minutes.
                    this.lastDeviceCheck = DateTime.UtcNow;

                    if (result.ResultOk)
                    {
                        isValidDevice = true;
                    }
                    else
                    {
                        if (result.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            // The user isn't in the repository. Let the user know.
                            string username = IocContainer.Instance.Get<QuasaRia.Core.Security.SecurityInfo.ISecurityInfo>().Username;
                            this.displayCallback.Invoke($"Unable to find user '{username}' in the repository, please contact your QuasaRia administrator.", false);

                            return false;
                        }

                        // On a bad request, the server's error text is shown with backslashes and
                        // double quotes stripped.
                        if (result.HttpStatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            // The user device might already be connected to another user.
                            this.displayCallback.Invoke(result.Errors.Replace("\\", string.Empty).Replace("\"", string.Empty), false);

                            return false;
                        }
                        else
                        {
                            // Something isn't right here. 
                            IOldLogger logger = IocContainer.Instance.Get<IOldLogger>();
                            // Other failures are only logged and the device is treated as valid,
                            // so the user is not blocked.
                            string errorMessage = result.GetCommunicationException("Could not perform the machine check.").Message;
                            logger.Error<LicenseHelper>(errorMessage);
                            isValidDevice = true;
                        }
                    }
                }
            }
            else
            {
                isValidDevice = true;
            }

            return isValidDevice;
        }

        public bool EnforceAllLicencing()
        {
            // The device check runs even when the licence has already failed, so its messages can
            // be shown as well.
            bool isValidDevice = this.CheckUserDevice();
            if (!this.IsLicensed)
            {
                this.displayCallback.Invoke("Your QuasaRia licence has expired. Please contact your Administrator.", false);
            }

            // IsLicensed reflects the last CheckLicence call; no licence check is made here.
            return this.IsLicensed && isValidDevice;
        }

        public static IEnumerable<CubeModel> GetLicencedCubes(ISchemaProvider schemaProvider)
        {
            var applyForManualCubes = new System.Collections.Generic.List<CubeModel>();
            MultiValueDictionary<Module, NameAndCaption> cubesByModule = schemaProvider.GetCubesByModule();

            // Uses the provider's current result without calling Refresh, unlike CheckLicence.
            LicenceChecker licenceChecker = IocContainer.Instance.Get<LicenceCheckerProvider>().GetLicenceCheckerRefreshResult().LicenceChecker;
            foreach (Module module in cubesByModule.Keys)
            {
                if (licenceChecker.IsLicenced(module.ShortCode))
                {
                    foreach (NameAndCaption cube in cubesByModule[module])
                    {
                        var cubeModel = new CubeModel(cube, module);
                        applyForManualCubes.Add(cubeModel);
                    }
                }
            }

            // Only cubes of licensed modules are returned, ordered by module ordinal and then by
            // cube caption.
            return applyForManualCubes.OrderBy(c => c.ModuleOrdinal).ThenBy(c => c.CubeCaption);
        }

    }
}
