/*
 * Collects the text of every Error-level message and throws one plain Exception that joins them
 * with ". ". Warnings and info never throw, and an empty sequence does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Validation
{
    public static class ValidationMessageExtensions
    {
        public static void ThrowExceptionOnError(this IEnumerable<ValidationMessage> validationMessages)
        {
            var criticalErrors = validationMessages.Where(x => x.Level == ValidationLevel.Error).Select(x => x.Message).ToList();

            if (criticalErrors.Any())
            {
                throw new Exception("Validation Errors: " + string.Join(". ", criticalErrors));
            }
        }
    }
}
