// Stand-in for Standard.Licensing.Validation: the validation chain and its failures.
using System;
using System.Collections.Generic;

namespace Standard.Licensing.Validation
{
    /// <summary>
    /// Start of a validation chain or of a link after And(): adds one check.
    /// </summary>
    public interface IStartValidationChain
    {
        /// <summary>
        /// Fails unless the licence's signature verifies with the public key.
        /// </summary>
        IValidationChain Signature(string publicKey);

        /// <summary>
        /// Fails when the licence has expired at systemDateTime.
        /// </summary>
        IValidationChain ExpirationDate(DateTime systemDateTime);
    }

    public interface IValidationChain
    {
        IStartValidationChain And();

        /// <summary>
        /// Runs the checks (lazily) and yields the failures; none when the licence is valid.
        /// </summary>
        IEnumerable<IValidationFailure> AssertValidLicense();
    }

    public interface IValidationFailure
    {
        string Message { get; }

        string HowToResolve { get; }
    }

    public class GeneralValidationFailure : IValidationFailure
    {
        public string Message { get; set; }

        public string HowToResolve { get; set; }
    }

    internal class ValidationChain : IStartValidationChain, IValidationChain
    {
        private readonly License license;
        private readonly List<Func<License, IValidationFailure>> checks = new List<Func<License, IValidationFailure>>();

        internal ValidationChain(License license)
        {
            this.license = license;
        }

        public IValidationChain Signature(string publicKey)
        {
            this.checks.Add(l => l.VerifySignature(publicKey) ? null : new GeneralValidationFailure
            {
                Message = "The licence signature is not valid.",
                HowToResolve = "The licence was changed or not issued for this product; ask for a new licence."
            });
            return this;
        }

        public IValidationChain ExpirationDate(DateTime systemDateTime)
        {
            this.checks.Add(l => l.Expiration > systemDateTime ? null : new GeneralValidationFailure
            {
                Message = $"The licence expired on {l.Expiration:yyyy-MM-dd}.",
                HowToResolve = "Ask for a new licence."
            });
            return this;
        }

        public IStartValidationChain And()
        {
            return this;
        }

        public IEnumerable<IValidationFailure> AssertValidLicense()
        {
            foreach (var check in this.checks)
            {
                var failure = check(this.license);
                if (failure != null)
                {
                    yield return failure;
                }
            }
        }
    }
}
