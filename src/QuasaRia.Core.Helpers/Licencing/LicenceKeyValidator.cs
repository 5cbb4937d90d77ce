using System;
using System.Linq;
using QuasaRia.Core.Contracts;
using Standard.Licensing;
using Standard.Licensing.Validation;

namespace QuasaRia.Core.Helpers.Licencing
{
    /// <summary>
    /// Contains a method for validating licence keys using the Standard.Licensing.Unofficial Nuget Package.
    ///
    /// The keys are base64-encoded strings with a header and footer that indicate what they are.
    /// </summary>
    public static class LicenceKeyValidator
    {
        #region Constants

        // Sensitive data
        private const string PublicKey = "YOUR_LICENCE_PUBLIC_KEY";

        #endregion

        #region Public methods

        /// <summary>
        /// Validates the specified licence key.
        /// </summary>
        /// <param name="licenceKey">The key to validate.</param>
        /// <param name="validateExpiry">If true, the expiry date will also be validated.</param>
        /// <param name="systemDateTime">(Optional) If specified then validateExpiry will use the system date time for checking the expiration date
        /// - otherwise the current date time on the machine is used. </param>
        /// <returns>A wrapper for the License, primed for use by the user.</returns>
        public static LicenceKeyValidatorResult Validate(string licenceKey, bool validateExpiry, DateTime systemDateTime = default)
        {
            // default(DateTime) means "not supplied" and is replaced by the current UTC time. A
            // caller therefore cannot validate against DateTime.MinValue itself.
            systemDateTime = systemDateTime == default ? DateTime.UtcNow : systemDateTime;

            // Any exception, including the contract failure for a null or empty key and load
            // errors, becomes a single GeneralValidationFailure. Callers always get a result
            // rather than an exception.
            try
            {
                Contract.RequiresNotNullOrEmpty(licenceKey, "Licence key is missing or empty.");

                License license = License.Load(licenceKey);

                // The signature check always runs. The expiry rule is added to the same chain only
                // when requested.
                IValidationChain validation = license
                    .Validate()
                    .Signature(PublicKey);

                if (validateExpiry)
                {
                    validation = validation
                        .And()
                        .ExpirationDate(systemDateTime);
                }

                // AssertValidLicense yields only failures, so an empty list means every check
                // passed. ToList runs the lazy checks inside the try block.
                var validationResults = validation.AssertValidLicense().ToList();
                if (validationResults.Any())
                {
                    return new LicenceKeyValidatorResult(validationResults);
                }

                return new LicenceKeyValidatorResult(license);
            }
            catch (Exception e)
            {
                GeneralValidationFailure validationFailure = new GeneralValidationFailure
                {
                    Message = $"Unexpected error: {e.Message}",
                    HowToResolve = string.Empty
                };

                return new LicenceKeyValidatorResult(new[] { validationFailure });
            }
        }

        #endregion
    }
}
