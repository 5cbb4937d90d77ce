/*
 * Validates and parses a list of days of the month given as a string, such as "1, 2, 3". IsValid
 * wraps TryParseDaysInMonth. On success, TryParseDaysInMonth also yields the days as a sorted list
 * without duplicates, so callers can reuse the parsed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace QuasaRia.Core.Scheduler.Validation.Attributes
{
    public class ValidListOfDaysInMonth : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            // Null and non-string values both fail here.
            string stringValue = value as string;
            if (string.IsNullOrEmpty(stringValue))
            {
                return false;
            }
            return TryParseDaysInMonth(stringValue, out _);
        }

        public static bool TryParseDaysInMonth(string value, out ICollection<int> daysInMonth)
        {
            // Valid Values: "1, 2, 3", "1,3", "1", "1 23"
            // Invalid Values: "", "a", "-1", "32,1"
            bool valid = true;
            daysInMonth = new List<int>();
            string stringValue = value;
            if (string.IsNullOrEmpty(stringValue))
            {
                valid = false;
            }
            else
            {
                try
                {
                    // Commas and spaces both act as separators, and runs of them collapse, so "1,,
                    // 3" gives two items.
                    string[] days = stringValue.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    if (days.Any())
                    {
                        foreach (string item in days)
                        {
                            if (ValidDayOfMonth(item, out int day))
                            {
                                daysInMonth.Add(day);
                            }
                            else
                            {
                                valid = false;
                                // Stops at the first bad item, leaving only the days parsed before
                                // it in daysInMonth, unsorted.
                                break;
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
                catch (Exception)
                {
                    valid = false;
                }
            }

            // Clean up integers in the list. Remove duplicates, order them.
            if (valid)
            {
                // For example, "3, 1,3" parses to 3, 1, 3 and becomes 1, 3.
                daysInMonth = daysInMonth
                    .Distinct()
                    .OrderBy(x => x)
                    .ToList();
            }

            return valid;
        }

        private static bool ValidDayOfMonth(string item, out int day)
        {
            bool valid = false;
            day = 0;
            // Any value from 1 to 31 passes whatever the month's length. "-1" parses but fails the
            // range check, and "a" fails to parse.
            if (string.IsNullOrEmpty(item) == false && int.TryParse(item, out int convertedValue) == true && convertedValue >= 1 && convertedValue <= 31)
            {
                day = convertedValue;
                valid = true;
            }

            return valid;
        }
    }
}
