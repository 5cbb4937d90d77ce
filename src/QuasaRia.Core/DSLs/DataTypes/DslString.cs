#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;

#endregion

namespace QuasaRia.Core.DSLs.DataTypes
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a string eligible for use in a DSL along with the ability to represent indeterminacy (null values) or
    /// error conditions.
    /// </summary>
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + ",nq}")]
    public readonly struct DslString : IEquatable<DslString>, IComparable<DslString>, IDslDataType
    {
        /// <summary>
        /// Gets an empty DSL string - i.e. one that is not null but its value is an empty string.
        /// </summary>
        /// <value>An empty DSL string.</value>
        public static DslString Empty { get; } = new DslString(string.Empty);

        /// <summary>
        /// The default struct has a null value and no error, so it is the null state; Null and
        /// default(DslString) are the same thing.
        /// </summary>
        private static readonly DslString nullString = default(DslString);
        private readonly string value;
        private readonly DslError error;

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <value>The value of the DSL string.</value>
        /// <remarks>If this instance's HasValue property is false or the HasError property is true, this will return null.</remarks>
        public string Value => this.value;

        /// <summary>
        /// Gets the value as an object.
        /// </summary>
        /// <value>The value of this instance as an object.</value>
        /// <remarks>If this instance's HasValue property is false or the HasError property is true, this will return null.</remarks>
        public object DynamicValue => this.value;

        /// <summary>
        /// Gets a value indicating whether this DSL string has a value.
        /// </summary>
        /// <value><c>true</c> if this DSL string has a value; otherwise, <c>false</c>.</value>
        public bool HasValue
        {
            get
            {
                // An instance carrying an error never reports a value, even if a constructor left
                // both set.
                return this.value != null && !this.HasError;
            }
        }

        /// <summary>
        /// Gets this DSL string's error.
        /// </summary>
        /// <value>The error of this instance.</value>
        /// <remarks>If this DSL string did not have an error, value will be null.</remarks>
        public DslError Error => this.error;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public DslErrorCode ErrorCode => this.error?.ErrorCode ?? DslErrorCode.None;

        /// <summary>
        /// Gets a value indicating whether this instance has an error.
        /// </summary>
        /// <value><c>true</c> if this instance has an error; otherwise, <c>false</c>.</value>
        public bool HasError => this.ErrorCode != DslErrorCode.None;

        /// <summary>
        /// Gets a value indicating whether this instance has an divide by zero error.
        /// </summary>
        /// <value><c>true</c> if this instance has an divide by zero error; otherwise, <c>false</c>.</value>
        public bool HasErrorDivideByZero => this.ErrorCode == DslErrorCode.DivideByZero;

        /// <summary>
        /// Gets a value indicating whether this instance has an out of range error.
        /// </summary>
        /// <value><c>true</c> if this instance has an out of range error; otherwise, <c>false</c>.</value>
        public bool HasErrorOutOfRange => this.ErrorCode == DslErrorCode.OutOfRange;

        /// <summary>
        /// Gets a value indicating whether this instance has an invalid operand types for operation error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has an invalid operand types for operation error; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrorInvalidTypesForOperation => this.ErrorCode == DslErrorCode.InvalidTypesForOp;

        /// <summary>
        /// Gets a value indicating whether this instance has an invalid arguments error - e.g. the value passed to
        /// Char is a decimal number.
        /// </summary>
        /// <value><c>true</c> if this instance has an invalid arguments error; otherwise, <c>false</c>.</value>
        public bool HasErrorInvalidArguments => this.ErrorCode == DslErrorCode.InvalidArguments;

        /// <summary>
        /// Gets a null Dsl string.
        /// </summary>
        /// <value>A null Dsl string.</value>
        public static DslString Null => DslString.nullString;

        /// <summary>
        /// Gets a Dsl decimal representing the length of this instance.
        /// </summary>
        /// <value>A Dsl decimal representing the length of this instance.</value>
        /// <remarks>If this instance has an error, this returns a Dsl decimal representing that instance.</remarks>
        public DslDecimal Length => this.HasError ? new DslDecimal(this.error) : new DslDecimal(this.HasValue ? this.value.Length : 0);

        /// <summary>
        /// Gets the debugger's display string for this instance.
        /// </summary>
        /// <value>The debugger display string.</value>
        private string DebuggerDisplay => $"{this.GetType().Name}: Value: {this.value ?? "null"} Error: {this.error}";

        /// <summary>
        /// Initializes a new instance of the <see cref="DslString"/> struct.
        /// </summary>
        /// <param name="v">The string value to create a Dsl string from.</param>
        public DslString(string v)
        {
            // A null argument gives the null state, not an error; an empty string gives a value
            // that is merely empty.
            this.value = v;
            this.error = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DslString"/> struct.
        /// </summary>
        /// <param name="v">The value to create a Dsl string from.</param>
        public DslString(Variant v)
        {
            // Error is tested first so an erroring Variant never produces text.
            if (v.HasError)
            {
                this.value = null;
                this.error = new DslError(DslDataTypeHelper.ErrorCodeFromVariant(v), "No further error information is available.");
            }
            else if (v.HasValue)
            {
                this.value = v.GetValueAsString();
                this.error = null;
            }
            else
            {
                // Variant is null
                this.value = null;
                this.error = null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DslString"/> struct.
        /// </summary>
        /// <param name="o">The object to create a Dsl string from.</param>
        public DslString(object o)
        {
            // A null object gives the null state, because ToString is only called through the
            // null-conditional operator.
            this.value = o?.ToString();
            this.error = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DslString"/> struct.
        /// </summary>
        /// <param name="error">The error code for this instance.</param>
        public DslString(DslError error)
        {
            this.value = null;
            this.error = error;
        }

        /// <summary>
        /// Returns this instance back to the caller; i.e. this is a no-op, but is required by the IDslDataType interface.
        /// </summary>
        /// <returns>This instance.</returns>
        public DslString ToDslString()
        {
            return this;
        }

        /// <summary>
        /// Returns a DSL decimal which corresponds to this instance.
        /// </summary>
        /// <returns>A DSL decimal which corresponds to this instance. Will return an error if conversion was not
        /// possible.</returns>
        public DslDecimal ToDslDecimal()
        {
            // The order matters: an error passes through unchanged, then null becomes zero, and
            // only real text is parsed.
            if (this.HasError)
            {
                return new DslDecimal(this.error);
            }

            if (!this.HasValue)
            {
                // Null text counts as zero so that a missing value does not stop arithmetic.
                return DslDecimal.Zero;
            }

            // The parse uses the current culture, so "1,5" and "1.5" can give different results on
            // different machines.
            if (decimal.TryParse(this.value, out decimal result))
            {
                return new DslDecimal(result);
            }

            return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, $"Cannot convert '{this.value}' to a decimal number."));
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            if (this.HasError)
            {
                return "#ERROR";
            }

            if (!this.HasValue)
            {
                return string.Empty;
            }

            return this.value;
        }

        /// <summary>
        /// Concatenate all the specified strings together; where the first arguments with an error will be returned as is if
        /// any arguments have an error.
        /// </summary>
        /// <param name="dslStrings">The strings to concatenate together.</param>
        /// <returns>A Dsl string representing all the strings concatenated together.</returns>
        public static DslString Concat(params DslString[] dslStrings)
        {
            // FirstOrDefault returns default(DslString) when nothing has an error, and that null
            // state has HasError false, so the concatenation branch runs. An empty argument list
            // gives an empty string.
            DslString result = dslStrings.FirstOrDefault(s => s.HasError);
            if (!result.HasError)
            {
                // Null parts become empty through ToString, so "a" plus null gives "a".
                string propertyValue = string.Concat(dslStrings.Select(s => s.ToString()));
                result = new DslString(propertyValue);
            }

            return result;
        }

        /// <summary>
        /// Concatenates the specified strings using the specified delimiter and empty skip options.
        /// </summary>
        /// <param name="dslDelimiter">The dsl delimiter that will appear between all strings being concatenated.</param>
        /// <param name="dslSkipEmpty">The dsl skip empty option controlling whether strings that are empty are
        /// included in the concatenated result.</param>
        /// <param name="dslStrings">The strings to concatenate together.</param>
        /// <returns>A Dsl string representing all the strings concatenated together.</returns>
        public static DslString TextJoin(DslString dslDelimiter, DslBoolean dslSkipEmpty, params DslString[] dslStrings)
        {
            // The delimiter and skip-empty errors are put after the string errors, so a string's
            // error is reported ahead of them.
            DslError[] errorsToCheck = dslStrings.Select(s => s.Error).Concat(new[] { dslDelimiter.Error, dslSkipEmpty.Error }).ToArray();
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), errorsToCheck))
            {
                return result;
            }

            // A null skip-empty flag means empty entries are kept.
            bool skipEmpty = dslSkipEmpty.HasValue ? dslSkipEmpty.Value.Value : false;
            // Null strings count as empty, so with skipEmpty they are dropped and without it they
            // still get a delimiter. For example, the parts "a", null and "b" joined with "," give
            // "a,,b", or "a,b" when skipEmpty is set.
            IEnumerable<string> dslStringStrings = dslStrings.Select(s => s.HasValue ? s.Value : string.Empty).Where(s => skipEmpty ? !string.IsNullOrEmpty(s) : true);
            string delimiterString = dslDelimiter.HasValue ? dslDelimiter.Value : string.Empty;
            result = new DslString(string.Join(delimiterString, dslStringStrings));
            return result;
        }

        /// <summary>
        /// Returns a DSL string representing the number of left-most characters of this instance; or an error
        /// if this instance or the decimal number of characters has an error, is null or if the number of characters
        /// is less than zero.
        /// </summary>
        /// <param name="numChars">A DSL decimal number representing the number of characters to extract.</param>
        /// <returns>A DSL string representing the number of left-most characters of this instance.</returns>
        public DslString Left(DslDecimal numChars)
        {
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), this.error, numChars.Error))
            {
                return result;
            }
            else if (!this.HasValue)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    "The Left function requires the text parameter to be not null."));
            }
            else
            {
                // The default of 0 is passed to ToInt32 along with an error flag; a null count
                // only ends here because numChars has no error.
                int intNumChars = numChars.ToInt32(out bool error, 0);
                if (error || intNumChars < 0)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The Left function requires the length parameter ({numChars}) to be greater than or equal to zero and less than {int.MaxValue:N}."));
                }

                // Take stops at the end of the string, so a count larger than the length returns
                // the whole text rather than failing.
                string value = new string(this.value.Take(intNumChars).ToArray());
                result = new DslString(value);
                return result;
            }
        }
        
        /// <summary>
        /// Returns a DSL string representing the specified number of characters of this instance starting at the
        /// specified start index; or an error if this instance or any of the operand DSL decimals have errors, or any
        /// of the indexes are out of bounds, or if the number of characters is less than zero.
        /// Uses one-based indexing.
        /// </summary>
        /// <param name="startIndex">The one-based index of this instance to start copying characters from.</param>
        /// <param name="numChars">The number of characters to copy.</param>
        /// <returns>A DSL string representing the specified number of characters of this instance starting at the
        /// specified index.</returns>
        public DslString Mid(DslDecimal startIndex, DslDecimal numChars)
        {
            return this.ExtractString("Mid", false, startIndex, numChars);
        }

        /// <summary>
        /// Returns a DSL string representing the specified number of characters of this instance starting at the
        /// specified start index; or an error if this instance or any of the operand DSL decimals have errors, or any
        /// of the indexes are out of bounds, or if the number of characters is less than zero.
        /// Uses zero-based indexing.
        /// </summary>
        /// <param name="startIndex">The zero-based index of this instance to start copying characters from.</param>
        /// <param name="numChars">The number of characters to copy.</param>
        /// <returns>A DSL string representing the specified number of characters of this instance starting at the
        /// specified index.</returns>
        public DslString Substring(DslDecimal startIndex, DslDecimal numChars)
        {
            return this.ExtractString("Substring", true, startIndex, numChars);
        }

        /// <summary>
        /// Returns a DSL string representing the number of right-most characters of this instance; or an error
        /// if this instance or the decimal number of characters has an error, is null or if the number of characters
        /// is less than zero.
        /// </summary>
        /// <param name="numChars">A DSL decimal number representing the number of characters to extract.</param>
        /// <returns>A DSL string representing the number of right-most characters of this instance.</returns>
        public DslString Right(DslDecimal numChars)
        {
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), this.error, numChars.Error))
            {
                return result;
            }
            else if (!this.HasValue)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    "The Right function requires the text parameter to be not null."));
            }
            else
            {
                int intNumChars = numChars.ToInt32(out bool error, 0);
                if (error || intNumChars < 0)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The Right function requires the length parameter ({numChars}) to be greater than or equal to zero and less than {int.MaxValue:N}."));
                }

                // Math.Max keeps the skip at zero or more. For example, "abc" with 5 skips 0 and
                // gives "abc", and with 2 skips 1 and gives "bc".
                string value = new string(this.value.Skip(Math.Max(0, this.value.Length - intNumChars)).ToArray());
                result = new DslString(value);
                return result;
            }
        }

        /// <summary>
        /// Locates the specified find text at the specified start index in the text specified by the within text
        /// using case-sensitive matching.
        /// </summary>
        /// <param name="dslFindText">The text to find.</param>
        /// <param name="dslWithinText">The text to search within.</param>
        /// <param name="dslStartIndex">The start index of the location to locate the text from.</param>
        /// <returns>A Dsl decimal number representing the index of the string or an error if no string was located,
        /// including if the startIndex parameters refers to an index past the end of the withinText parameter.</returns>
        public static DslDecimal Find(DslString dslFindText, DslString dslWithinText, DslDecimal dslStartIndex)
        {
            return DslString.LocateString("Find", dslFindText, dslWithinText, dslStartIndex, true);
        }

        /// <summary>
        /// Locates the specified find text at the specified start index in the text specified by the within text
        /// using case-insensitive matching.
        /// </summary>
        /// <param name="dslFindText">The text to find.</param>
        /// <param name="dslWithinText">The text to search within.</param>
        /// <param name="dslStartIndex">The start index of the location to locate the text from.</param>
        /// <returns>A Dsl decimal number representing the index of the string or an error if no string was located,
        /// including if the startIndex parameters refers to an index past the end of the withinText parameter.</returns>
        public static DslDecimal Search(DslString dslFindText, DslString dslWithinText, DslDecimal dslStartIndex)
        {
            return DslString.LocateString("Search", dslFindText, dslWithinText, dslStartIndex, false);
        }

        /// <summary>
        /// Replaces text at a specific location within the specified old text.
        /// </summary>
        /// <param name="dslOldText">The old text to replace text in.</param>
        /// <param name="dslStartIndex">The start index to start replacing text at.</param>
        /// <param name="dslNumChars">The number of characters to replace.</param>
        /// <param name="dslNewText">The new text to insert.</param>
        /// <returns>A Dsl string representing the new text.</returns>
        /// <remarks>If the start index is less than one, or the number of chars is less than zero, an error will 
        /// be returned.</remarks>
        public static DslString Replace(DslString dslOldText, DslDecimal dslStartIndex, DslDecimal dslNumChars, DslString dslNewText)
        {
            // Errors are checked before nulls, so an error in any argument wins over a null in
            // another.
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), dslOldText.Error, dslStartIndex.Error, dslNumChars.Error, dslNewText.Error))
            {
                return result;
            }
            else if (!dslOldText.HasValue || !dslNewText.HasValue || !dslStartIndex.HasValue || !dslNumChars.HasValue)
            {
                // Any null argument makes the whole result null, not an error.
                return DslString.Null;
            }

            string oldText = dslOldText.Value;
            string newText = dslNewText.Value;
            int intStartIndex = dslStartIndex.ToInt32(out bool error, 1);
            if (error || intStartIndex < 1)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    $"The Replace function requires the startIndex parameter ({dslStartIndex}) to be greater than or equal to one and less than {int.MaxValue:N}."));
            }

            int intNumChars = dslNumChars.ToInt32(out error, 0);
            if (error || intNumChars < 0)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    $"The Replace function requires the numChars parameter ({dslNumChars}) to be greater than or equal to zero and less than {int.MaxValue:N}."));
            }

            // A start past the end appends the new text. For example, "abc" with start 10 gives
            // "abc" followed by newText.
            if (intStartIndex > oldText.Length)
            {
                return new DslString(String.Concat(oldText, newText));
            }

            // This converts the one-based start to a count of kept leading characters. For
            // example, start 2 on "abcdef" keeps "a".
            int emptyStringLength = intStartIndex - 1;
            string firstString = oldText.Substring(0, emptyStringLength);

            // With start 2 and 3 chars on "abcdef", the tail starts at index 4, so the result is
            // "a" + new + "ef". A tail starting at or past the end is empty.
            int secondStringStart = emptyStringLength + intNumChars;
            string secondString = intNumChars >= oldText.Length - emptyStringLength ? string.Empty : oldText.Substring(secondStringStart);

            return new DslString(string.Concat(firstString, newText, secondString));
        }

        /// <summary>
        /// Substitutes a specific occurrence of a string of text in a string of text.
        /// </summary>
        /// <param name="dslText">The dsl text.</param>
        /// <param name="dslOldText">The dsl old text.</param>
        /// <param name="dslNewText">The dsl new text.</param>
        /// <param name="dslOccurrence">The dsl occurrence.</param>
        /// <returns>
        /// A Dsl string representing the new text.
        /// </returns>
        /// <remarks>
        /// If the occurrence parameter is null then all occurrences of old text will be replaced; if it is less than
        /// one an error will be returned.
        /// </remarks>
        public static DslString Substitute(DslString dslText, DslString dslOldText, DslString dslNewText, DslDecimal dslOccurrence)
        {
            // A null occurrence is not an error. It is the signal to replace every occurrence.
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), dslText.Error, dslOldText.Error, dslNewText.Error, dslOccurrence.Error))
            {
                return result;
            }
            else if (!dslText.HasValue || !dslOldText.HasValue || !dslNewText.HasValue)
            {
                return DslString.Null;
            }

            string text = dslText.Value;
            string oldText = dslOldText.Value;
            string newText = dslNewText.Value;

            // Empty old text would match everywhere, so the input is returned unchanged.
            if (string.IsNullOrEmpty(oldText))
            {
                return dslText;
            }

            if (dslOccurrence.HasValue)
            {
                int intOccurrence = dslOccurrence.ToInt32(out bool error, 0);
                if (error || intOccurrence < 1)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The Substitute function requires the occurrence parameter ({dslOccurrence}) to be greater than or equal to one and less than {int.MaxValue:N}."));
                }

                int counter = 0;
                // Ordinal matching is case- and culture-sensitive to the exact char; this differs
                // from Find and Search, which use the current culture.
                int index = text.IndexOf(oldText, StringComparison.Ordinal);
                while (index >= 0)
                {
                    counter++;
                    if (counter == intOccurrence)
                    {
                        return new DslString(text.Remove(index, oldText.Length).Insert(index, newText));
                    }

                    // The search resumes one char after the previous match start, so overlapping
                    // matches are counted. For example, "aaa" with "aa" has occurrences at 0 and
                    // 1.
                    index = text.IndexOf(oldText, index + 1, StringComparison.Ordinal);
                }

                // An occurrence number past the last match returns the text unchanged rather than
                // an error.
                return dslText;
            }
            else
            {
                return new DslString(text.Replace(oldText, newText));
            }
        }

        /// <summary>
        /// Repeats this text a number of times.
        /// </summary>
        /// <param name="dslText">The dsl text.</param>
        /// <param name="dslRepetitions">The dsl repetitions.</param>
        /// <returns>
        /// The specified text repeated a number of times.
        /// </returns>
        /// <remarks>
        /// If the number of repetitions is zero, nothing will be returned.
        /// </remarks>
        public static DslString Repeat(DslString dslText, DslDecimal dslRepetitions)
        {
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), dslText.Error, dslRepetitions.Error))
            {
                return result;
            }
            else if (!dslText.HasValue)
            {
                return DslString.Null;
            }
            else if (dslRepetitions.HasValue)
            {
                int intRepetitions = dslRepetitions.ToInt32(out bool error, 0);
                if (error || intRepetitions < 0)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The Repeat function requires the repetitions parameter ({dslRepetitions}) to be greater than or equal to zero and less than {int.MaxValue:N}."));
                }

                // Zero repetitions give an empty string. A large count multiplies the output
                // length with no cap here.
                return new DslString(string.Concat(Enumerable.Repeat(dslText.Value, intRepetitions)));
            }
            else
            {
                // A null repetition count yields empty text, not null.
                return DslString.Empty;
            }
        }

        /// <summary>
        /// Removes all leading and trailing whitespace from text string and collapses inner whitespace runs to a
        /// single space.
        /// </summary>
        /// <returns>A Dsl string that does not have any leading/trailing whitespace.</returns>
        public DslString Trim()
        {
            if (this.HasError || !this.HasValue)
            {
                return this;
            }

            // The outer Trim removes leading and trailing whitespace first, so the Regex only has
            // inner runs left to collapse. For example, "  a \t b " gives "a b".
            return new DslString(System.Text.RegularExpressions.Regex.Replace(this.Value.Trim(), @"\s+", " "));
        }

        /// <summary>
        /// Removes all non printable characters.
        /// </summary>
        /// <returns>A string without any characters in Control, Line Separator, Paragraph Separator, Format, Private
        /// Use and other not assigned unicode categories.</returns>
        public DslString Clean()
        {
            if (this.HasError || !this.HasValue)
            {
                return this;
            }

            UnicodeCategory[] nonPrintable =
            {
                    UnicodeCategory.Control, UnicodeCategory.LineSeparator, UnicodeCategory.ParagraphSeparator,
                    UnicodeCategory.Format, UnicodeCategory.PrivateUse, UnicodeCategory.OtherNotAssigned
                };

            // The code works per UTF-16 char. A surrogate half reports the Surrogate category,
            // which is not in the list, so characters outside the BMP are kept.
            return new DslString(new string(this.Value.Where(c => !nonPrintable.Contains(CharUnicodeInfo.GetUnicodeCategory(c))).ToArray()));
        }

        /// <summary>
        /// Converts text string to all uppercase.
        /// </summary>
        /// <returns>An upper-cased Dsl string representing the specified text.</returns>
        public DslString Upper()
        {
            if (this.HasError || !this.HasValue)
            {
                return this;
            }

            // ToUpper and ToLower use the current culture, so results can vary by locale.
            return new DslString(this.Value.ToUpper());
        }

        /// <summary>
        /// Converts text string to all lowercase.
        /// </summary>
        /// <returns>An lower-cased Dsl string representing the specified text.</returns>
        public DslString Lower()
        {
            if (this.HasError || !this.HasValue)
            {
                return this;
            }

            return new DslString(this.Value.ToLower());
        }

        /// <summary>
        /// Returns a character string containing a Unicode character that corresponds to the specified code point.
        /// </summary>
        /// <param name="dslCodePoint">A Unicode code point.</param>
        /// <returns>A string that contains the character defined by the code point specified
        /// by the codePoint parameter.</returns>
        public static DslString UniChar(DslDecimal dslCodePoint)
        {
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), dslCodePoint.Error))
            {
                return result;
            }
            else if (!dslCodePoint.HasValue)
            {
                return Null;
            }

            // 0x110000 is one past the highest Unicode code point, so the accepted range is 0 to
            // 0x10FFFF.
            const int MaxUnicodeCodePoint = 0x110000;
            int intCodePoint = dslCodePoint.ToInt32(out bool error, 0);
            if (error || intCodePoint < 0 || intCodePoint >= MaxUnicodeCodePoint)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    $"The UniChar function requires the codePoint parameter ({dslCodePoint}) to be greater than or equal to zero and less than {MaxUnicodeCodePoint:N}."));
            }

            // Values inside the range can still throw: ConvertFromUtf32 rejects the surrogate
            // range 0xD800 to 0xDFFF, and that is caught and turned into a DSL error.
            try
            {
                return new DslString(char.ConvertFromUtf32(intCodePoint));
            }
            catch (ArgumentOutOfRangeException e)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    $"The UniChar function requires the codePoint parameter ({intCodePoint}) to be that of a valid character.", e));
            }
        }

        /// <summary>
        /// Returns a DSL decimal containing the code point corresponding to first character of this instance.
        /// </summary>
        /// <returns>
        /// The code point corresponding to first character of this instance, or an error if the first character
        /// of this instance is not a valid surrogate pair.
        /// </returns>
        public DslDecimal Unicode()
        {
            if (this.HasError)
            {
                return new DslDecimal(this.Error);
            }
            else if (string.IsNullOrEmpty(this.value))
            {
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments,
                    "The Unicode function requires the text parameter to not be null or empty."));
            }

            try
            {
                // ConvertToUtf32 combines a leading surrogate pair into one code point, and throws
                // on a lone surrogate.
                return new DslDecimal(char.ConvertToUtf32(this.value, 0));
            }
            catch (ArgumentException e)
            {
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments,
                    "The first character of the text parameter passed to the Unicode function is not a valid surrogate pair.", e));
            }
        }

        /// <summary>
        /// Compares this instance to another DSL string; null values sort before non-null values.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>A value indicating the relative order of this instance and the other.</returns>
        public int CompareTo(DslString other)
        {
            // This ordering treats error instances as null, since HasValue is false for them. Two
            // nulls compare equal.
            if (!other.HasValue)
            {
                return this.HasValue ? 1 : 0;
            }
            else
            {
                if (!this.HasValue)
                {
                    return -1;
                }
                else
                {
                    // string.CompareTo uses a culture-sensitive comparison, unlike the ordinal
                    // matching in Substitute.
                    return this.value.CompareTo(other.value);
                }
            }
        }

        /// <summary>
        /// Implements the less than (&lt;) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator <(DslString first, DslString second)
        {
            // Each operator returns an error DslBoolean before comparing, so the error never
            // reaches CompareTo.
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            return new DslBoolean(first.CompareTo(second) < 0);
        }

        /// <summary>
        /// Implements the greater than (&gt;) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator >(DslString first, DslString second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            return new DslBoolean(first.CompareTo(second) > 0);
        }

        /// <summary>
        /// Implements the less than or equal to (&lt;=) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator <=(DslString first, DslString second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            return new DslBoolean(first.CompareTo(second) <= 0);
        }

        /// <summary>
        /// Implements the greater than or equal to (&gt;=) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator >=(DslString first, DslString second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            return new DslBoolean(first.CompareTo(second) >= 0);
        }

        /// <summary>
        /// Implements the (==) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator ==(DslString first, DslString second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            // Null equals null here, so this comparison is true when both operands are null.
            return new DslBoolean(first.CompareTo(second) == 0);
        }

        /// <summary>
        /// Implements the not equal to (!=) operator.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DslBoolean operator !=(DslString first, DslString second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
            {
                return result;
            }

            return new DslBoolean(first.CompareTo(second) != 0);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns><c>true</c> if the specified object compares equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // A non-DslString argument, or a null argument, is not equal.
            return obj is DslString other && this.CompareTo(other) == 0;
        }

        /// <summary>
        /// Determines whether the specified DSL string is equal to this instance.
        /// </summary>
        /// <param name="other">The DSL string to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified DSL string is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DslString other)
        {
            return this.CompareTo(other) == 0;
        }

        /// <summary>
        /// Serves as the default hash function. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Null and error instances all hash to 0, which is consistent with CompareTo treating
            // them as equal.
            if (!this.HasValue)
            {
                return 0;
            }
            else
            {
                return this.value.GetHashCode();
            }
        }

        /// <summary>
        /// This is shared by Mid and Substring, and converts the start to zero-based before
        /// validating it.
        /// </summary>
        private DslString ExtractString(string functionName, bool zeroBasedIndexing, DslDecimal startIndex, DslDecimal numChars)
        {
            if (DslDataTypeHelper.CheckForError(out DslString result, e => new DslString(e), this.error, startIndex.Error, numChars.Error))
            {
                return result;
            }
            else if (!this.HasValue)
            {
                return new DslString(new DslError(DslErrorCode.InvalidArguments,
                    $"The {functionName} function requires the text parameter to be not null."));
            }
            else
            {
                // A null start defaults to the first character in either scheme. For example, Mid
                // with start 1 gives 0, and start 0 gives -1, which is rejected.
                int intStartIndex = startIndex.ToInt32(out bool error, zeroBasedIndexing ? 0 : 1) - (zeroBasedIndexing ? 0 : 1);
                if (error || intStartIndex < 0)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The {functionName} function requires the start parameter ({startIndex}) to be greater than or equal to {(zeroBasedIndexing ? "zero" : "one")} and less than {int.MaxValue:N}."));
                }

                // A null count defaults to int.MaxValue, meaning the rest of the string.
                int intNumChars = numChars.ToInt32(out error, int.MaxValue);
                if (error || intNumChars < 0)
                {
                    return new DslString(new DslError(DslErrorCode.InvalidArguments,
                        $"The {functionName} function requires the length parameter ({numChars}) to be greater than or equal to zero and less than {int.MaxValue:N}."));
                }

                // Skip and Take clamp at the end, so a start past the end gives empty text, not an
                // error.
                string value = new string(this.value.Skip(intStartIndex).Take(intNumChars).ToArray());
                result = new DslString(value);
                return result;
            }
        }

        private static DslDecimal LocateString(string functionName, DslString dslFindText, DslString dslWithinText, DslDecimal dslStartIndex, bool caseSensitive)
        {
            if (DslDataTypeHelper.CheckForError(out DslDecimal result, e => new DslDecimal(e), dslFindText.Error, dslWithinText.Error, dslStartIndex.Error))
            {
                return result;
            }
            else if (!dslFindText.HasValue || !dslWithinText.HasValue)
            {
                return DslDecimal.Null;
            }

            string findText = dslFindText.Value;
            string withinText = dslWithinText.Value;
            // A null start index defaults to 1.
            int intStartIndex = dslStartIndex.ToInt32(out bool error, 1);
            // The start may equal the length, so only a start beyond the last character fails.
            // This also means an empty withinText always errors.
            if (error || intStartIndex <= 0 || intStartIndex > withinText.Length)
            {
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments,
                    $"The {functionName} function requires the startIndex parameter ({dslStartIndex}) to be greater than or equal to one and less than the length of the withinText parameter ({withinText.Length})."));
            }

            // Empty find text matches at the start position itself.
            if (string.IsNullOrEmpty(findText))
            {
                return new DslDecimal(intStartIndex);
            }

            // The one-based start is converted to a zero-based offset here, and the result is
            // converted back afterwards.
            int foundIndex = withinText.IndexOf(findText, intStartIndex - 1, caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
            if (foundIndex < 0)
            {
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments,
                    $"The {functionName} function did not find the findText parameter ({findText}) within the withinText parameter ({withinText})."));
            }

            return new DslDecimal(foundIndex + 1);
        }
    }
}
