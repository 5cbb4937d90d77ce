using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Contracts;
using Standard.Licensing;
using Standard.Licensing.Validation;

namespace QuasaRia.Core.Helpers.Licencing
{
    /// <summary>
    /// A little wrapper class for returning the result of the a Licence key Validation.
    /// </summary>
    public class LicenceKeyValidatorResult
    {
        #region Public properties 

        /// <summary>
        /// True - the licence key was found to be valid and a valid License object was created.
        /// False - the licence was not valid (use GenerateUserMessage to determine why.
        /// </summary> 
        public bool IsValid => License != null;

        /// <summary>
        /// The license object generated from the key, if found to be valid.
        /// </summary>
        public License License { get; }

        /// <summary>
        /// The validation failures found (assuming there were some). 
        /// </summary>
        public IEnumerable<IValidationFailure> ValidationFailures { get; } = Enumerable.Empty<IValidationFailure>();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor - sets up error validation failures.
        /// </summary>
        /// <param name="validationFailures">The validation failures found.</param> 
        public LicenceKeyValidatorResult(IEnumerable<IValidationFailure> validationFailures)
        {
            // IsValid depends only on License being null, so a failure result must carry at least
            // one failure. An empty sequence throws here.
            Contract.Requires(validationFailures.Any(), $"There should be at least 1 validation failure.");
            ValidationFailures = validationFailures;
            License = null;
        }

        /// <summary>
        /// Constructor - used where there IS a valid license.
        /// </summary>
        /// <param name="license">Wraps up a valid license object.</param> 
        public LicenceKeyValidatorResult(License license)
        {
            // Rejecting null here guarantees that this constructor always produces IsValid true.
            Contract.RequiresNotNull(license, nameof(license));
            License = license;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Generates a user-friendly message stating if the key was valid / invalid.
        /// If the key was invalid, then a message will be generated for troubleshooting the problem.
        /// </summary>
        public string GenerateUserMessage()
        {
            if (IsValid)
            {
                return $"The licence key is valid.";
            }

            // ValidationFailures may be any sequence the caller supplied. An exception while
            // enumerating it or reading Message is returned as text.
            try
            {
                // Messages are joined with single spaces. For example, failures "A." and "B." give
                // "The licence key is invalid: A. B.".
                var info = string.Join(" ", ValidationFailures.Select(x => x.Message));

                return $"The licence key is invalid: {info}";
            }
            catch (Exception e)
            {
                return $"Unable to validate the licence key: {e.Message}";
            }
        }

        #endregion
    }
}
