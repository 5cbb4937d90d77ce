/*
 * Checks a candidate password against a QuasaRiaPasswordPolicyModel and a UserModel, and turns a
 * policy into readable sentences. Validate runs every rule and collects all failures rather than
 * stopping at the first, then joins them into one message. The common-password rule reads an
 * embedded text resource into a case-insensitive set that is cached in static fields and shared by
 * all callers under a lock. The cache is rebuilt only when a policy with a different minimum
 * length or exclusion count asks for it. GeneratePasswordPolicyDescription reads the same policy
 * fields without touching the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using QuasaRia.Core.ApiClient.Models.Security.UserGroups;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.ApiClient.Models.Security {
    /// <summary>
    /// Encapsulates the logic for validating a given password against a given <see cref="QuasaRiaPasswordPolicyModel"/>.
    /// </summary>
    public static class PasswordValidator {
        /// <summary>
        /// Filled on first use and shared by all calls; reloaded when a policy with a different
        /// minimum length or count needs it.
        /// </summary>
        private static HashSet<string> commonPasswords;

        /// <summary>
        /// Minimum length the cached set was filtered by; compared with the policy to decide
        /// whether the cache still fits.
        /// </summary>
        private static int commonPasswordsMinLength;
        /// <summary>
        /// Number of entries the cached set was built from; a policy with a different count forces
        /// a reload.
        /// </summary>
        private static int commonPasswordsCount;
        /// <summary>
        /// Guards the three cache fields so a reload and a read on another thread do not see a set
        /// paired with the wrong length or count.
        /// </summary>
        private static readonly object commonPasswordsLock = new object();

        /// <summary>
        /// Performs a validation check against a given password and an optional password policy, returning <c>true</c>
        /// if the password satisfies all of the password policy requirements.
        /// </summary>
        /// <param name="user">User who's password is being validated.</param>
        /// <param name="password">The password to validate.</param>
        /// <param name="policy">The policy to validate against.</param>
        /// <param name="errorMsg">Provides the error message from validation that failed.</param>
        /// <returns><c>true</c> if the password passes validation and <c>false</c> otherwise.</returns>
        public static bool Validate(UserModel user, string password, QuasaRiaPasswordPolicyModel policy, out string errorMsg) {
            // Only user and password are checked here; an empty password fails before any policy
            // rule runs.
            Contract.RequiresNotNull(user, "user");
            Contract.RequiresNotNullOrEmpty(password, "password");

            // Each failed rule adds its own sentence here, so the caller sees every problem at
            // once.
            var errorMsgs = new List<string>();

            // Stays null when the policy excludes no common passwords; the later lookup runs under
            // the same condition, so it is never read while null.
            HashSet<string> passwordList = null;
            if (policy.CommonPasswordsExclusionCount > 0) {
                lock (commonPasswordsLock) {
                    // Example: after a policy with length 8 and count 1000 loads the set, a policy
                    // with length 10 and count 1000 reloads it, while a second call with 8 and
                    // 1000 reuses it.
                    if (commonPasswords == null || commonPasswordsMinLength != policy.MinimumLength || commonPasswordsCount != policy.CommonPasswordsExclusionCount) {
                        commonPasswords = LoadPasswordList(policy.MinimumLength, policy.CommonPasswordsExclusionCount);
                        commonPasswordsMinLength = policy.MinimumLength;
                        commonPasswordsCount = policy.CommonPasswordsExclusionCount;
                    }
                    // Copying the reference inside the lock keeps this call on one consistent set
                    // even if another thread swaps in a new one afterwards.
                    passwordList = commonPasswords;
                }
            }

            // Length counts UTF-16 characters, so a character outside the basic plane counts as
            // two.
            if (password.Length < policy.MinimumLength)
                errorMsgs.Add($"The password needs to be a minimum of {policy.MinimumLength} characters long.");

            // Each character-class rule is checked only when the policy asks for it, using the
            // char classification of the current Unicode data.
            if (policy.RequireUppercaseCharacters) {
                if (!password.Any(c => char.IsUpper(c)))
                    errorMsgs.Add("The password is required to contain at least one uppercase character.");
            }

            if (policy.RequireLowercaseCharacters) {
                if (!password.Any(c => char.IsLower(c)))
                    errorMsgs.Add("The password is required to contain at least one lowercase character.");
            }

            if (policy.RequireDigits) {
                if (!password.Any(c => char.IsDigit(c)))
                    errorMsgs.Add("The password is required to contain at least one numeric digit.");
            }

            if (policy.RequireSymbols) {
                // Symbols and punctuation both satisfy this rule, so "!" (punctuation) and "+"
                // (symbol) each pass.
                if (!password.Any(c => char.IsSymbol(c) || char.IsPunctuation(c)))
                    errorMsgs.Add("The password is required to contain at least one symbol or punctuation character.");
            }

            // Each character is its own key, so the count is of distinct characters: "aaaa" gives
            // 1 and "aAb1" gives 4, because case differs.
            if (password.ToUniqueDictionary(c => c).Count < policy.MinimumUniqueCharacters)
                errorMsgs.Add($"The password is required to contain at least {policy.MinimumUniqueCharacters} different characters.");

            if (policy.CommonPasswordsExclusionCount > 0) {
                // The set ignores case, so "PASSWORD" is rejected if "password" is in the loaded
                // list.
                if (passwordList.Contains(password))
                    errorMsgs.Add("The password is one that is too commonly used.");
            }

            if (policy.NumberOfPreviousPasswordsToExclude > 0) {
                // UserModel compares the password against the first N stored hashes, where N is
                // this policy value.
                if (user.IsAPreviousPassword(password, policy.NumberOfPreviousPasswordsToExclude))
                    errorMsgs.Add("The password has been used previously.");
            }

            // The minimum age is skipped when the user is forced to change the password, so a
            // required change is never blocked. Example: last change on day D with a 3-day minimum
            // refuses changes before D plus 3 days.
            if (policy.MinimumPasswordAgeInDays > 0 && !user.MustChangePasswordOnNextLogin) {
                var nextAllowedChangeDate = user.LastPasswordChangeDate.AddDays(policy.MinimumPasswordAgeInDays);
                if (DateTime.Now < nextAllowedChangeDate)
                    errorMsgs.Add($"The previous password cannot be changed until {nextAllowedChangeDate:D}.");
            }

            if (policy.MustNotMatchUser) {
                var shouldNotContain = new[] {
                    user.Name,
                    user.FirstName,
                    user.LastName,
                    user.Email
                };

                // A whole-string match that ignores case; a null name never matches, and a
                // password that only contains the name still passes.
                if (shouldNotContain.Any(n => string.Compare(n, password, true) == 0))
                    errorMsgs.Add("The password must not match your username, first name, last name or email address.");
            }

            var result = true;
            // On success errorMsg stays null; on failure it holds the messages separated by
            // newlines.
            errorMsg = null;
            if (errorMsgs.Any()) {
                errorMsg = errorMsgs.JoinNonNullOrWhitespace(Environment.NewLine);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Generates a human readable sentence that describes how a password policy would evaluate
        /// passwords.
        /// </summary>
        /// <param name="policy">The password policy object to describe.</param>
        /// <returns>The description.</returns>
        public static string GeneratePasswordPolicyDescription(QuasaRiaPasswordPolicyModel policy) {
            // Each rule adds at most one line, and a rule that places no limit is left out.
            Contract.RequiresNotNull(policy, "policy");

            var sb = new StringBuilder();

            // A minimum of 0 or 1 places no real limit, so it is not described; the same holds for
            // unique characters below.
            if (policy.MinimumLength > 1)
                sb.AppendLine($"The password must be at least {policy.MinimumLength} characters in length.");

            if (policy.MinimumUniqueCharacters > 1)
                sb.AppendLine($"It must contain at least {policy.MinimumUniqueCharacters} different characters.");

            // When both cases are required, one combined sentence replaces the two separate ones.
            if (policy.RequireUppercaseCharacters && policy.RequireLowercaseCharacters)
                sb.AppendLine("It must contain a mix of uppercase and lowercase characters.");
            else if (policy.RequireUppercaseCharacters)
                sb.AppendLine("It must contain at least one uppercase character.");
            else if (policy.RequireLowercaseCharacters)
                sb.AppendLine("It must contain at least one lowercase character.");

            if (policy.RequireDigits)
                sb.AppendLine("It must contain at least one digit (0 to 9).");

            if (policy.RequireSymbols)
                sb.AppendLine("It must contain at least one symbol or punctuation character.");

            if (policy.CommonPasswordsExclusionCount > 0)
                sb.AppendLine("Some of the most commonly used, vulnerable passwords will be rejected.");

            if (policy.NumberOfPreviousPasswordsToExclude > 0)
                sb.AppendLine($"The previous {policy.NumberOfPreviousPasswordsToExclude} passwords set cannot be reused.");

            if (policy.MinimumPasswordAgeInDays > 0)
                sb.AppendLine($"Once changed, the password cannot be changed again for {policy.MinimumPasswordAgeInDays} day(s).");

            // Validate does not read this value; it appears only in the description.
            if (policy.MaximumPasswordAgeInDays > 0)
                sb.AppendLine($"Passwords expire and must be changed after {policy.MaximumPasswordAgeInDays} day(s).");

            if (policy.MustNotMatchUser)
                sb.AppendLine("The password must not match your username, first name, last name or email address.");

            // Trim removes the newline left by the last AppendLine; a policy with no active rules
            // yields an empty string.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Lines shorter than minLength are dropped before Take, so topN counts only eligible
        /// lines: with minLength 8 and topN 100 the set holds the first 100 lines of at least 8
        /// characters, in file order.
        /// </summary>
        private static HashSet<string> LoadPasswordList(int minLength, int topN) {
            HashSet<string> results;

            var type = typeof(PasswordValidator);
            // The resource name is built from this class's namespace; if no resource has that name
            // the stream is null and constructing the StreamReader throws.
            using (var stream = type.Assembly.GetManifestResourceStream($"{type.Namespace}.PasswordList.commonpasswords.txt"))
            using (var reader = new StreamReader(stream)) {
                results = new HashSet<string>(
                    GetLines(reader, minLength).Take(topN),
                    StringComparer.OrdinalIgnoreCase);
            }

            return results;
        }

        /// <summary>
        /// The lines are produced lazily, so reading stops once Take has enough of them; the
        /// HashSet constructor consumes them fully while the reader is still open.
        /// </summary>
        private static IEnumerable<string> GetLines(StreamReader reader, int minLength) {
            while (!reader.EndOfStream) {
                string line = reader.ReadLine();

                if (line.Length >= minLength)
                    yield return line;
            }
        }
    }
}
