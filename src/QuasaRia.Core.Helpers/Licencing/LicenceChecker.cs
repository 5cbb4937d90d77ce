using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Licencing;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.Providers.Security;
using QuasaRia.Core.Repository.UserGroups;
using SystemSettings = QuasaRia.Core.Repository.SystemSettings;
using Microsoft.Extensions.Logging;
using Standard.Licensing;
using Standard.Licensing.Validation;

namespace QuasaRia.Core.Helpers.Licencing
{
    /// <summary>
    /// Checks the specified licence keys (that are valid) to determine what apps, features and users are specified by the
    /// licence keys.
    /// </summary>
    public class LicenceChecker
    {
        #region Constants

        /// <summary>
        /// Built with nameof, this gives "QuasaRia.Core.Repository.SystemSettings.LicenceKey".
        /// Renaming any of those namespaces or types changes the value.
        /// </summary>
        public static string LicenceKeyType = $"{nameof(QuasaRia)}.{nameof(QuasaRia.Core)}.{nameof(QuasaRia.Core.Repository)}.{nameof(QuasaRia.Core.Repository.SystemSettings)}.{nameof(QuasaRia.Core.Repository.SystemSettings.LicenceKey)}";

        #endregion

        #region Public properties

        /// <summary>
        /// Total number of named users specified by all of the licences (0 if the licences are per seat, int.MaxValue if unlimited).
        /// Trial licences will supply a value of 0.
        /// </summary>
        public int NamedUsers { get; }

        /// <summary>
        /// True - found at least one valid licence key.
        /// False - did not find at least one valid licence key.
        /// </summary>
        public bool ValidLicence { get; }

        /// <summary>
        /// The date of the closest expiring licence (DateTime.MaxValue if there weren't any licences).
        /// </summary>
        public DateTime ClosestExpiryDate { get; } = DateTime.MaxValue;

        /// <summary>
        /// The date of the furthest expiring licence (DateTime.MinValue if there weren't any licences).
        /// </summary>
        public DateTime FurthestExpiryDate { get; } = DateTime.MinValue;

        /// <summary>
        /// Keys are returned in the order supplied. A valid key that was supplied twice appears
        /// twice.
        /// </summary>
        public IEnumerable<string> GetValidLicenceKeyStrings()
        {
            return validLicenceKeys;
        }

        /// <summary>
        /// The closest expiry licence.
        /// </summary>
        public License ClosestExpiringLicence { get; }

        /// <summary>
        /// True - the closest expiring licence is a trial one.
        /// False - the closest expiring licence is a paid one.
        /// Note: if the closest expiring licence is a trial one, there may be a non-trial licence configured in the system anyway.
        /// </summary>
        public bool IsTrialLicence { get; }

        #endregion

        #region Private fields

        /// <summary>
        /// The dictionary of all licensed products (and their values).
        /// </summary>
        private Dictionary<string, int> productFeatures = new Dictionary<string, int>();

        /// <summary>
        /// A list of the valid Licence key strings.
        /// </summary>
        private List<string> validLicenceKeys = new List<string>();

        #endregion

        #region Constructors

        /// <summary>
        /// Determines what apps features are supplied by the keys.
        /// </summary>
        /// <param name="keys">The supplied keys.</param>
        /// <param name="nowUtc">The current UTC time.</param>
        public LicenceChecker(IEnumerable<string> keys, DateTime nowUtc)
        {
            // Keys that are invalid or expired at nowUtc are skipped without error. With no valid
            // key, every property keeps its default: ValidLicence is false, NamedUsers is 0,
            // ClosestExpiryDate is MaxValue and ClosestExpiringLicence is null. A null keys
            // sequence throws.
            foreach (string licenceKey in keys)
            {
                LicenceKeyValidatorResult validationResult = LicenceKeyValidator.Validate(licenceKey, validateExpiry: true, systemDateTime: nowUtc);
                if (validationResult.IsValid)
                {
                    validLicenceKeys.Add(licenceKey);
                    ValidLicence = true;

                    // Calculate the named users on the licence.
                    // Notes: a value of 0 = infinite named users (but 0 for trial licences).
                    NamedUsers += validationResult.License.Quantity;

                    // The comparison is strict. When two licences expire at the same moment, the
                    // first one supplied stays ClosestExpiringLicence and decides IsTrialLicence.
                    if (validationResult.License.Expiration < ClosestExpiryDate)
                    {
                        ClosestExpiringLicence = validationResult.License;
                        ClosestExpiryDate = validationResult.License.Expiration;
                        IsTrialLicence = validationResult.License.Type == LicenseType.Trial;
                    }

                    if (validationResult.License.Expiration > FurthestExpiryDate)
                    {
                        FurthestExpiryDate = validationResult.License.Expiration;
                    }

                    // Add the app features from the licence to the dictionary.
                    foreach (KeyValuePair<string, string> feature in validationResult.License.ProductFeatures.GetAll())
                    {
                        // A feature key is recorded even when its value does not parse as an int.
                        // It then counts as licensed with a count of 0.
                        if (!productFeatures.ContainsKey(feature.Key))
                        {
                            productFeatures[feature.Key] = 0;
                        }

                        // Parsed values are summed across licences. For example, "XL" = 5 on one
                        // licence and "XL" = 3 on another gives 8.
                        if (int.TryParse(feature.Value, out int parsedValue))
                        {
                            productFeatures[feature.Key] += parsedValue;
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true if the supplied shortCode corresponds to an app code or featurecode that is licenced (according
        /// to the supplied licence keys), false otherwise.
        /// </summary>
        public bool IsLicenced(string shortCode)
        {
            // Only presence is checked, so a feature with a count of 0 still counts as licensed.
            return productFeatures.ContainsKey(shortCode);
        }

        /// <summary>
        /// Returns true if (according to this.productFeatures), the application or feature product code for the supplied short code
        /// is licensed for the supplied user, false otherwise.
        /// </summary>
        /// <param name="userId">The id of the user to check against</param>
        /// <param name="shortCode">The short code of the application or feature to check.</param>
        public bool IsLicenced(string userId, string shortCode)
        {
            var isLicenced = false;
            LicencedFeature permission = default;
            // The short code is resolved to a LicencedFeature through GetValueFromDescription. If
            // that fails, the code is logged and false is returned instead of throwing.
            if (EnumExtensions.GetValueFromDescription<LicencedFeature>(shortCode, out permission))
            {
                var attribute = permission.GetAttribute<LicencingModelAttribute>();
                // A feature with no LicencingModelAttribute is treated as PerApplication.
                var licencingModel = attribute == null ? LicencingModel.PerApplication : attribute.LicencingModel;
                if (licencingModel == LicencingModel.PerApplication)
                {
                    isLicenced = productFeatures.ContainsKey(shortCode);
                }
                else if (licencingModel == LicencingModel.PerSeat)
                {
                    // PerSeat may assign a free seat to the user as a side effect.
                    // SeatsFixedOnAssign only accepts a seat that is already assigned.
                    isLicenced = IsLicencedForUser(userId, shortCode, true);
                }
                else if (licencingModel == LicencingModel.SeatsFixedOnAssign)
                {
                    isLicenced = IsLicencedForUser(userId, shortCode, false);
                }

                else
                {
                    throw new InvalidOperationException($"Licencing model '{licencingModel}' not supported.");
                }
            }
            else
            {
                // The doubled braces leave a {ShortCode} placeholder in the template, so the
                // logger records the code as a structured property.
                IocContainer.Instance.Get<ILogger<LicenceChecker>>().LogWarning($"{nameof(IsLicenced)}: App or feature short code '{{ShortCode}}' not recognized.", shortCode);
            }

            return isLicenced;
        }

        /// <summary>
        /// Returns the number of licenced users for the supplied short code (assuming it exists).
        /// </summary>
        /// <param name="shortCode">The short code to check against.</param>
        /// <returns>Generally..the value will be zero (trial), MaxInt (unlimited) or a real value.</returns>
        public int CurrentNumberOfLicencedUsers(string shortCode)
        {
            // Unknown short codes return 0. A summed count of 0 is mapped to int.MaxValue, so the
            // seat limit in IsLicencedForUser is effectively not reached.
            int currentNumberOfLicencedUsers = 0;

            if (IsLicenced(shortCode))
            {
                currentNumberOfLicencedUsers = productFeatures[shortCode];
                if (currentNumberOfLicencedUsers == 0)
                {
                    // This is a special case where the Licence key has an unlimited number of licences in it (or this is a trial one).
                    currentNumberOfLicencedUsers = int.MaxValue; // Set to a beyond that is highly unlikely to be reached.
                }
            }

            return currentNumberOfLicencedUsers;
        }

        /// <summary>
        /// Generate a user-message displaying when the licence will expire.
        /// </summary>
        /// <param name="thresholdDays">If the closest expiry date is less than this number of days away, generate the message.  0 indicates
        /// to always return the message.</param>
        /// <param name="nowUtc">Access to the utc now.</param>
        /// <returns>The message.</returns>
        public string GenerateLicencingMessage(int thresholdDays, DateTime nowUtc)
        {
            string returnMessage = string.Empty;
            
            // The message is produced only when less than thresholdDays remains before the closest
            // expiry. For example, a threshold of 30 and an expiry 10 days away qualifies. With no
            // valid licences ClosestExpiryDate is MaxValue, so for any realistic threshold the
            // no-licence branch is taken instead.
            if (ClosestExpiryDate - nowUtc < TimeSpan.FromDays(thresholdDays))
            {
                string licenceType = StringExtensions.JoinNonNullOrWhitespace(ClosestExpiringLicence.ProductFeatures.GetAll().Keys, ", ");

                // The close expiring licence is either a Trial or a just a standard licence.
                if (IsTrialLicence)
                {
                    // ToShortDateString uses the current culture's date pattern.
                    returnMessage = $"Your QuasaRia Trial will expire on {ClosestExpiryDate.ToShortDateString()} (for modules: {licenceType}). ";
                }
                else
                {
                    returnMessage = $"A QuasaRia Licence will expire on {ClosestExpiryDate.ToShortDateString()} (for modules: {licenceType}). ";
                }
            }
            else if (!ValidLicence)
            {
                returnMessage = $"There are currently no valid QuasaRia Licences. ";
            }

            return returnMessage;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// False is returned without touching tracking unless userId parses as a Guid and names an
        /// existing user.
        /// </summary>
        private bool IsLicencedForUser(string userId, string shortCode, bool autoAssign)
        {
            bool isLicenced = false;

            if (Guid.TryParse(userId, out Guid userIdGuid))
            {
                IQuasaRiaRepository rep = IocContainer.Instance.Get<IQuasaRiaRepository>();

                User user = rep.RepositorySecurityProvider().GetUserById(userIdGuid, new SystemUser());

                if (user != null)
                {
                    var userTrackingProvider = rep.UserTracking;
                    // A user already tracked for shortCode is licensed regardless of the current
                    // seat count.
                    isLicenced = userTrackingProvider.GetTrackedAppsFeaturesForUser(user.Id).Contains(shortCode);

                    if (!isLicenced && autoAssign)
                    {
                        int currentNumberOfLicencedUsers = CurrentNumberOfLicencedUsers(shortCode);
                        // A seat is granted only while assigned users are strictly fewer than the
                        // limit. For example, a limit of 5 with 4 assigned grants a fifth seat and
                        // refuses a sixth user.
                        if (userTrackingProvider.GetNumberOfUsersForAppFeature(shortCode) < currentNumberOfLicencedUsers)
                        {
                            userTrackingProvider.InsertAppFeatureTracking(user.Id, shortCode);
                            isLicenced = true;
                        }
                    }
                }
            }

            return isLicenced;
        }

        #endregion
    }
}
