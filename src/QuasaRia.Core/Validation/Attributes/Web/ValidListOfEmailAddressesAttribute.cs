/*
 * Checks a string that holds several email addresses. IsValid lets null, empty and non-string
 * values pass; anything else goes to TryParseListOfEmails. That method splits the text on commas,
 * spaces and semicolons and trims each piece. It then checks each piece with ValidEmail, which
 * accepts anything MailAddress can build without throwing. Checking stops at the first bad
 * address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mail;

namespace QuasaRia.Core.Validation.Attributes.Web
{
    public sealed class ValidListOfEmailAddressesAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string emailsString && !string.IsNullOrEmpty(emailsString))
            {
                return TryParseListOfEmails(emailsString, out var _);
            }
            return true;
        }

        public static bool TryParseListOfEmails(string listAsString, out IEnumerable<string> emails)
        {
            bool isValid = true;
            var list = new List<string>();

            // A string of only whitespace skips parsing and is reported valid, with an empty list.
            if (!string.IsNullOrWhiteSpace(listAsString))
            {
                try
                {
                    string[] emailArray = listAsString.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);

                    if (emailArray.Any())
                    {
                        foreach (string emailString in emailArray)
                        {
                            var item = emailString.Trim();
                            if (ValidEmail(item))
                            {
                                list.Add(item);
                            }
                            else
                            {
                                isValid = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An email has to be null or valid emails
                        isValid = false;
                    }
                }
                catch (Exception)
                {
                    isValid = false;
                }
            }

            emails = list;
            return isValid;
        }

        public static bool ValidEmail(string item)
        {
            bool isValid = true;
            try
            {
                // The parsed address is discarded; only whether the constructor throws matters.
                var email = new MailAddress(item);
            }
            catch (Exception)
            {
                isValid = false;
            }

            return isValid;
        }
    }
}
