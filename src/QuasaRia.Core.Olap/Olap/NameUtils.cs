/*
 * Parses and builds OLAP-style unique names made of square-bracketed parts joined by periods, such
 * as "[Dim].[Member]", and cleans names of disallowed characters. ToName and ToDimensionUniqueName
 * split on the last period outside brackets. LastPeriodIndex finds that period by scanning
 * backward and skipping bracketed segments through ReverseToCharacter. EnsureSquareBrackets and
 * RemoveSquareBrackets add or strip brackets. RemoveInvalidCharacters and InvalidCharacters share
 * the legacy replacement table and the Unicode category list, so for each
 * InvalidCharacterSetCategory the characters removed match the characters reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Olap
{
    [SuppressMessage("ZalviNix.Standards", "OG0003:All Fields, properties, and methods must include the appropriate access modifier", Justification = "Ignore. Reviewed and acceptable.")]
    public static class NameUtils
    {
        /// <summary>
        /// Each entry is a find/replace pair, and the pairs are applied in this order. The space
        /// pair must stay first, because LegacyAndSpaces starts at index 1 to keep spaces. Both "-"
        /// and ":" become "_to_", so "Jan-Mar" becomes "Jan_to_Mar".
        /// </summary>
        private static readonly string[][] legacyInvalidCharacters = new[]
        {
            new [] { " ", "" },
            new [] {"+", ""},
            new [] {"-", "_to_"},
            new [] {":", "_to_"},
            new [] {"*", ""},
            new [] {"/", ""},
            new [] {".", ""},
            new [] {"[", ""},
            new [] {"]", ""}
        };

        /// <summary>
        /// The Stricter modes keep characters whose Unicode category is listed here and remove or
        /// report all others, including punctuation such as "(" and "&amp;". The AndSpaces modes
        /// add SpaceSeparator to this set.
        /// </summary>
        private static readonly UnicodeCategory[] stricterValidCategories = new[]
        {
            UnicodeCategory.ConnectorPunctuation,
            UnicodeCategory.CurrencySymbol,
            UnicodeCategory.DecimalDigitNumber,
            UnicodeCategory.LetterNumber,
            UnicodeCategory.OtherNumber,
            UnicodeCategory.LowercaseLetter,
            UnicodeCategory.OtherLetter,
            UnicodeCategory.TitlecaseLetter,
            UnicodeCategory.UppercaseLetter
        };

        /// <summary>
        /// In both cleanup methods, each Legacy/Stricter pair shares one code path and differs only
        /// in whether spaces are allowed.
        /// </summary>
        public enum InvalidCharacterSetCategory
        {
            Legacy = 0,
            LegacyAndSpaces = 1,
            Stricter = 2,
            StricterAndSpaces = 3
        }

        /// <summary>
        /// Converts a name with square brackets into a plain text name
        /// </summary>
        /// <example>"[My Dimension]" becomes "My Dimension"</example>
        public static string ToName(this string uniqueName)
        {
            Contract.RequiresNotNull((object)uniqueName, nameof(uniqueName));
            int lastPeriodIndex = LastPeriodIndex(uniqueName);
            // LastPeriodIndex returns 0 both when there is no period outside brackets and when
            // there is a leading one, so in either case the name is kept whole. A trailing period
            // also keeps the name whole. For "[Dim].[Member]" the last outer period is at 5, which
            // leaves "[Member]", returned as "Member".
            if ((lastPeriodIndex > 0) && !uniqueName.EndsWith("."))
            {
                uniqueName = uniqueName.Substring(lastPeriodIndex + 1);
            }
            return RemoveSquareBrackets(uniqueName);
        }
		
		/// <summary>
        /// Converts the last element separated by underscores into a plain text name
        /// </summary>
        /// <example>"[My_Dim_With_Underscores]" becomes "Underscores"</example>
        public static string ToLastUnderscoreElement(this string uniqueName)
        {
            Contract.RequiresNotNullOrEmpty(uniqueName, nameof(uniqueName));
            var squareBracketlessName = uniqueName.RemoveSquareBrackets();
            // With no underscore, LastIndexOf gives -1 and Substring(0) returns the whole
            // bracketless name, so "[Sales]" becomes "Sales".
            var index = squareBracketlessName.LastIndexOf('_');
            return squareBracketlessName.Substring(index + 1);
        }

        /// <summary>
        /// Converts a plain text name into a name with square brackets
        /// </summary>
        /// <example>"My Dimension" becomes "[My Dimension]"</example>
        public static string ToUniqueName(this string name)
        {
            // ToName drops everything up to the last outer period before the brackets are
            // restored, so "[Dim].[My Member]" becomes "[My Member]". A null name fails the
            // contract inside ToName.
            return EnsureSquareBrackets(name.ToName());
        }

        public static string ToDimensionUniqueName(this string memberUniqueName)
        {
            Contract.RequiresNotNull((object)memberUniqueName, nameof(memberUniqueName));
            int lastPeriodIndex = LastPeriodIndex(memberUniqueName);
            // "[Dim].[Member]" yields "[Dim]"; a name with no top-level period yields "[]", which
            // callers take as a name without a dimension part.
            if (lastPeriodIndex >= 0)
            {
                memberUniqueName = memberUniqueName.Substring(0, lastPeriodIndex);
            }
            return EnsureSquareBrackets(memberUniqueName);
        }

        public static string GetDimensionUniqueNameFromAttribute(this string attributeDimensionUniqueName)
        {
            Contract.RequiresNotNull((object)attributeDimensionUniqueName, nameof(attributeDimensionUniqueName));
            string dimensionUniqueName = attributeDimensionUniqueName;
            // Takes the first period anywhere in the string, without skipping bracketed text, and
            // cuts one character short of it. That drops the closing bracket, which
            // EnsureSquareBrackets then adds back: "[Dim].[Attr]" gives "[Dim" and then "[Dim]".
            int periodIndex = attributeDimensionUniqueName.IndexOf(".");
            if (periodIndex > -1)
            {
                dimensionUniqueName = attributeDimensionUniqueName.Substring(0, periodIndex - 1);
            }
            return EnsureSquareBrackets(dimensionUniqueName);
        }

        public static string EnsureSquareBrackets(this string uniqueName)
        {
            Contract.RequiresNotNull((object)uniqueName, nameof(uniqueName));
            string returnValue = uniqueName;
            // Each bracket is added only when it is missing, so "[Dim" becomes "[Dim]", "Dim"
            // becomes "[Dim]" and "" becomes "[]".
            if (!returnValue.StartsWith("["))
            {
                returnValue = "[" + returnValue;
            }
            if (!returnValue.EndsWith("]"))
            {
                returnValue += "]";
            }
            return returnValue;
        }

        public static string RemoveSquareBrackets(this string uniqueName)
        {
            // A null name returns null. Every bracket is removed, not only the outer ones, so
            // "[A].[B]" becomes "A.B".
            return uniqueName?.Replace("[", string.Empty).Replace("]", string.Empty);
        }

        public static string RemoveInvalidCharacters(this string name, InvalidCharacterSetCategory category = InvalidCharacterSetCategory.Legacy)
        {
            var result = name;
            // Null and empty names are returned unchanged. An unrecognised category throws only
            // when there is text to clean.
            if (!string.IsNullOrEmpty(result))
            {
                switch (category)
                {
                    case InvalidCharacterSetCategory.Legacy:
                    case InvalidCharacterSetCategory.LegacyAndSpaces:
                        for (int index = category == InvalidCharacterSetCategory.LegacyAndSpaces ? 1 : 0; index < legacyInvalidCharacters.Length; index++)
                        {
                            result = result.Replace(legacyInvalidCharacters[index][0], legacyInvalidCharacters[index][1]);
                        }
                        break;
                    case InvalidCharacterSetCategory.Stricter:
                    case InvalidCharacterSetCategory.StricterAndSpaces:
                        var categories = category == InvalidCharacterSetCategory.StricterAndSpaces
                            ? stricterValidCategories.Union(UnicodeCategory.SpaceSeparator.Yield())
                            : stricterValidCategories;
                        // Filters the name character by character. "Net Sales (€)" yields
                        // "NetSales€" in Stricter and "Net Sales €" in StricterAndSpaces.
                        result = string.Join(string.Empty, name.Where(c => categories.Contains(CharUnicodeInfo.GetUnicodeCategory(c))));
                        break;
                    default:
                        throw new ArgumentException($"Unrecognized category '{category}'.");
                }

            }
            return result;
        }

        /// <summary>
        /// This is not an extension method. It returns an empty sequence for null or empty names.
        /// </summary>
        public static IEnumerable<string> InvalidCharacters(string name, InvalidCharacterSetCategory category = InvalidCharacterSetCategory.Legacy)
        {
            var found = Enumerable.Empty<string>();
            if (!string.IsNullOrEmpty(name))
            {
                switch (category)
                {
                    case InvalidCharacterSetCategory.Legacy:
                    case InvalidCharacterSetCategory.LegacyAndSpaces:
                        bool allowSpaces = category == InvalidCharacterSetCategory.LegacyAndSpaces;
                        // Reports each listed character at most once, in table order, and leaves
                        // out the space when spaces are allowed. Under Legacy, "A-B C" gives " "
                        // and then "-".
                        found = legacyInvalidCharacters.Select(e => e[0]).Where(c => (name.Contains(c)) && ((c != " ") | allowSpaces)).ToList();
                        break;
                    case InvalidCharacterSetCategory.Stricter:
                    case InvalidCharacterSetCategory.StricterAndSpaces:
                        var categories = category == InvalidCharacterSetCategory.StricterAndSpaces
                            ? stricterValidCategories.Union(UnicodeCategory.SpaceSeparator.Yield())
                            : stricterValidCategories;

                        // The Stricter modes report every offending occurrence, duplicates
                        // included, so "a&&b" gives "&" twice.
                        found = name.Where(c => !categories.Contains(CharUnicodeInfo.GetUnicodeCategory(c))).Select(c => c.ToString()).ToList();
                        break;
                    default: throw new ArgumentException($"Unrecognized category '{category}'.");
                }
            }
            return found;
        }

        /// <summary>
        /// Scans from the end, and on reaching ']' jumps back to the matching '[' so periods inside
        /// a bracketed name are ignored. The loop stops at index 0, so 0 is returned both when
        /// there is no outer period and when one sits at the start. "[A.B]" returns 0 and
        /// "[Dim].[A.B]" returns 5.
        /// </summary>
        private static int LastPeriodIndex(string memberUniqueName)
        {
            var found = false;
            var index = memberUniqueName.Length;
            while (index > 0 && !found)
            {
                index--;
                var c = memberUniqueName[index];
                found = c == '.';
                if (c == ']')
                {
                    index = ReverseToCharacter(memberUniqueName, '[', index);
                }
            }
            return index;
        }

        /// <summary>
        /// Moves left one character at a time until it finds toFind or reaches index 0, and returns
        /// that position. The caller's next decrement then steps past the '['.
        /// </summary>
        private static int ReverseToCharacter(string memberUniqueName, char toFind, int lastPeriodIndex)
        {
            var found = false;
            while (!found && lastPeriodIndex > 0)
            {
                lastPeriodIndex--;
                found = memberUniqueName[lastPeriodIndex] == toFind;
            }
            return lastPeriodIndex;
        }
    }
}
