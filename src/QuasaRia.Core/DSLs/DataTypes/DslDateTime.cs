using System;
using System.Diagnostics;
using QuasaRia.Core.Data;

namespace QuasaRia.Core.DSLs.DataTypes
{
    /// <summary>
    /// A date/time value that can handle errors in calculation and is null safe.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public readonly struct DslDateTime : IEquatable<DslDateTime>, IComparable<DslDateTime>, IDslDataType
    {
        #region Private fields

        /// <summary>
        /// Contains the date/time value when not an error.
        /// If the value is null, this represents an empty/null date/time.
        /// </summary>
        private readonly DateTime? value;

        /// <summary>
        /// Contains all information about the error when this value represents an error.
        /// If there was no error, this will be null.
        /// </summary>
        private readonly DslError error;

        #endregion

        #region Convenient properties

        /// <summary>
        /// Gets the strongly-typed nullable value.
        /// Is null if <see cref="HasValue"/> is false and no value was stored.
        /// </summary>
        public DateTime? Value => value;

        /// <summary>
        /// Gets the stored date/time value as an object, or null when there is none.
        /// Useful for internal DSL implementation.
        /// </summary>
        public object DynamicValue => value;

        /// <summary>
        /// Gets whether the value is a non-erroneous value.
        /// </summary>
        public bool HasValue => value.HasValue && !HasError;

        /// <summary>
        /// Gets an optional error detailing why this value failed to compute.
        /// </summary>
        public DslError Error => error;

        /// <summary>
        /// Gets the error code specifying the type of error that occurred while computing this value.
        /// </summary>
        public DslErrorCode ErrorCode => error?.ErrorCode ?? DslErrorCode.None;

        /// <summary>
        /// Gets whether an error occurred while computing this value.
        /// </summary>
        public bool HasError => ErrorCode != DslErrorCode.None;

        /// <summary>
        /// Gets whether this value is the result of a divide-by-zero error.
        /// </summary>
        public bool HasErrorDivideByZero => ErrorCode == DslErrorCode.DivideByZero;

        /// <summary>
        /// Gets whether this value is the result of an out-of-range error
        /// </summary>
        public bool HasErrorOutOfRange => ErrorCode == DslErrorCode.OutOfRange;

        /// <summary>
        /// Gets whether this value could not be computed because the value was used with the wrong data type.
        /// </summary>
        public bool HasErrorInvalidTypesForOperation => ErrorCode == DslErrorCode.InvalidTypesForOp;

        /// <summary>
        /// Gets whether this value could not be computed because invalid arguments were passed in.
        /// </summary>
        public bool HasErrorInvalidArguments => ErrorCode == DslErrorCode.InvalidArguments;

        #endregion

        /// <summary>
        /// Gets a null date/time instance.
        /// </summary>
        public static DslDateTime Null { get; } = new DslDateTime();

        /// <summary>
        /// Returns the day within the month of this date value.
        /// </summary>
        public DslDecimal DayOfMonth => (HasError, HasValue) switch
        {
            (true, _) => new DslDecimal(error),
            (_, false) => DslDecimal.Null, // value is null
            _ => new DslDecimal(value.Value.Day)
        };

        /// <summary>
        /// Returns the month within the year of this date value.
        /// </summary>
        public DslDecimal Month => (HasError, HasValue) switch
        {
            (true, _) => new DslDecimal(error),
            (_, false) => DslDecimal.Null, // value is null
            _ => new DslDecimal(value.Value.Month)
        };

        /// <summary>
        /// Returns the 4-digit year of this date value.
        /// </summary>
        public DslDecimal Year => (HasError, HasValue) switch
        {
            (true, _) => new DslDecimal(error),
            (_, false) => DslDecimal.Null, // value is null
            _ => new DslDecimal(value.Value.Year)
        };

        /// <summary>
        /// The raw error field is shown, so the display still works when no error is set.
        /// </summary>
        private string DebuggerDisplay => string.Format("{0}: Value: {1} Error: {2}", GetType().Name, value.HasValue ? value.ToString() : "null", error);

        /// <summary>
        /// Initializes an instance of <see cref="DslDateTime"/>.
        /// </summary>
        /// <param name="value">Strongly typed value.</param>
        public DslDateTime(DateTime value) : this(new DateTime?(value))
        {
        }

        /// <summary>
        /// Initializes an instance of <see cref="DslDateTime"/>.
        /// </summary>
        /// <param name="value">Strongly typed value.</param>
        public DslDateTime(DateTime? value)
        {
            this.value = value;
            error = null;
        }

        /// <summary>
        /// Initializes an instance of <see cref="DslDateTime"/>.
        /// </summary>
        /// <param name="v">Value from variable system.</param>
        public DslDateTime(Variant v)
        {
            // An error takes precedence over a value, which keeps the struct from holding both
            // when built from a Variant.
            if (v.HasError)
            {
                value = null;
                error = new DslError(DslDataTypeHelper.ErrorCodeFromVariant(v), "No further error information available.");
            }
            else if (v.HasValue)
            {
                // A failed conversion is stored as an error value instead of being thrown, so the
                // formula evaluation can go on.
                try
                {
                    value = v.GetValueAsDateTime();
                    error = null;
                }
                catch (Exception ex)
                {
                    value = null;
                    error = new DslError(DslErrorCode.InvalidTypesForOp, $"Could not convert the value '{v}' to a date or date-time value.", ex);
                }
            }
            else
            {
                // A Variant with neither an error nor a value becomes the null date, the same as
                // Null.
                value = null;
                error = null;
            }
        }
        
        /// <summary>
        /// Initializes an instance of <see cref="DslDateTime"/>.
        /// </summary>
        /// <param name="error">Explains an error during computation.</param>
        public DslDateTime(DslError error)
        {
            value = null;
            this.error = error;
        }

        /// <summary>
        /// Return a string representation of this data type.
        /// </summary>
        /// <returns>String representation of this data type.</returns>
        public DslString ToDslString()
        {
            // The error is checked first, because an errored instance may report HasValue as false
            // while an error is still present.
            if (HasError)
                return new DslString(error);

            return HasValue ? new DslString(value.ToString()) : DslString.Null;
        }

        #region Overrides/interface implementations

        /// <summary>
        /// Returns a string representation of this object. If the value represents an error,
        /// this method will return "#ERROR," which mimics the behavior of Excel when dealing
        /// with errors in formulas.
        /// </summary>
        /// <returns>A string representation depending on this instance's state.</returns>
        public override string ToString()
        {
            if (HasError)
            {
                return "#ERROR";
            }
            else
            {
                // A null date gives an empty string rather than "null", the same as an empty cell.
                return value.HasValue ? value.ToString() : string.Empty;
            }
        }

        #endregion

        #region Date/time functions

        /// <summary>
        /// Attempts to create a valid date/time value given a year, month, and day.
        /// </summary>
        /// <param name="year">The year value (1 - 9999).</param>
        /// <param name="month">The month value (1 - 12).</param>
        /// <param name="day">The day value (1-28/29/30/31).</param>
        /// <returns>Always returns a <see cref="DslDateTime"/> instance.  
        /// If inputs are invalid, returns erroneous <see cref="DslDateTime"/> with 
        /// <see cref="DslErrorCode.InvalidArguments"/>.</returns>
        public static DslDateTime TryCreateDateTime(DslDecimal year, DslDecimal month, DslDecimal day)
        {
            // Input errors are checked before nulls, so an error in any argument is passed through
            // rather than reported as a null argument.
            if (DslDataTypeHelper.CheckForError(out DslDateTime result, e => new DslDateTime(e), year.Error, month.Error, day.Error))
                return result;

            if (!year.HasValue || !month.HasValue || !day.HasValue)
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, "The Date function requires all three parameters to be not null."));

            // The fallback of 0 is never used for a null, because nulls were rejected above. An
            // overflow flag covers values too large for an int.
            int y = year.ToInt32(out bool hasOverflow, 0);
            int m = month.ToInt32(out bool hasOverflow2, 0);
            int d = day.ToInt32(out bool hasOverflow3, 0);

            // DaysInMonth is evaluated last. Short-circuiting ensures y and m are already in
            // range, so that call cannot throw. Example: 2023, 2, 29 fails because February 2023
            // has 28 days.
            if (hasOverflow || hasOverflow2 || hasOverflow3 || (y < DateTime.MinValue.Year) || (y > DateTime.MaxValue.Year) || 
                (m < 1) || (m > 12) || (d < 1) || (d > DateTime.DaysInMonth(y, m)))
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"Invalid arguments passed to Date function. Year = {year}, Month = {month}, Day = {day}"));

            result = new DslDateTime(new DateTime(y, m, d));
            return result;
        }

        /// <summary>
        /// Returns the number of days between two date/times.
        /// </summary>
        /// <param name="first">First date to use (positive values), or the second date if using a negative number of days.</param>
        /// <param name="second">Second date to use (positive values), or the first date if using a negative number of days.</param>
        /// <returns>The number of days between the two date/times, or an errored <see cref="DslDecimal"/> with <see cref="DslErrorCode.InvalidArguments"/>.</returns>
        public static DslDecimal Days(DslDateTime first, DslDateTime second)
        {
            if (DslDataTypeHelper.CheckForError(out DslDecimal result, e => new DslDecimal(e), first.Error, second.Error))
                return result;

            if (!first.HasValue || !second.HasValue)
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, "The Days function requires that the first and second date parameters both be not null."));

            // TimeSpan.Days truncates toward zero, so the time-of-day parts can cut a partial day.
            // Example: from 1 Jan 18:00 to 2 Jan 06:00 is 12 hours and gives 0. If second is
            // before first, the result is negative.
            result = new DslDecimal((second.Value.Value - first.Value.Value).Days);
            return result;
        }

        /// <summary>
        /// Returns the day of the week, with the return value starting from a different day of the week.  
        /// </summary>
        /// <param name="mode">
        /// A number specifying which day to consider the start of the week, as well as how the returned day of the week is numbered.
        /// 
        /// Mode = 1 or 17, then the value returned is Sunday = 1, Monday = 2, ..., Saturday = 7.
        /// Mode = 2 or 11, then the value returned is Monday = 1, Tuesday = 2, Wednesday = 3, ..., Saturday = 6, Sunday = 7.
        /// Mode = 3, then the value returned is Monday = 0, Tuesday = 1, Wednesday = 2, ..., Saturday = 5, Sunday = 6.
        /// 
        /// Mode = 12, then the value returned is Tuesday = 1, Wednesday = 2, ..., Monday = 7.
        /// Mode = 13, then the value returned is Wednesday = 1, Thursday = 2, ..., Tuesday = 7.
        /// 
        /// ... and so on until Mode = 16: Saturday = 1, Sunday = 2, ..., Friday = 7.
        /// </param>
        /// <returns>Returns the day of the week for this instance, numbered according to the mode parameter.</returns>
        public DslDecimal DayOfWeek(DslDecimal mode)
        {
            // The error of this instance is listed first, so it passes through ahead of any error
            // in the mode.
            if (DslDataTypeHelper.CheckForError(out DslDecimal result, e => new DslDecimal(e), Error, mode.Error))
                return result;

            if (!HasValue)
                return DslDecimal.Null;

            // A null mode becomes the fallback 1, so the Sunday = 1 numbering is the default. A
            // mode that converts but is not listed reaches the -1 arm below and is reported with
            // the same message as a failed conversion.
            int dayNum = mode.ToInt32(out bool hasException, 1);

            if (hasException)
                return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, $"The Weekday function requires that the mode parameter ({mode}) equals 1, 2, 3, or 11 through 17."));

            int dayOfWeek = (int)value.Value.DayOfWeek;

            // Modes 12 to 16 put weekday (dayNum - 11) at 1, with DayOfWeek numbering Sunday as 0.
            // Adding 17 keeps the sum positive before the modulo. Example: mode 12 on a Tuesday
            // (2) gives ((2 + 17 - 12) % 7) + 1 = 1, and on a Monday (1) gives 7.
            int ret = dayNum switch
            {
                1 or 17 => dayOfWeek + 1,
                2 or 11 => dayOfWeek == 0 ? 7 : dayOfWeek,
                3 => (dayOfWeek == 0 ? 7 : dayOfWeek) - 1,
                12 or 13 or 14 or 15 or 16 => ((dayOfWeek + 17 - dayNum) % 7) + 1,
                _ => -1,
            };

            // No valid mode yields a negative result, since mode 3 has 0 as its lowest value. A
            // negative value therefore always means the mode was not recognised.
            return ret < 0 ?
                new DslDecimal(new DslError(DslErrorCode.InvalidArguments, $"The Weekday function requires that the mode parameter ({mode}) equals 1, 2, 3, or 11 through 17.")) :
                new DslDecimal(ret);
        }

        /// <summary>
        /// Returns a date value equivalent to the last day of the month.  Can be used with 
        /// December (12) and January (1) to get the last day of the year.
        /// </summary>
        /// <param name="addMonths">
        /// A number of months to add/subtract to the year/month this date instance represents.  
        /// After the months are added/subtracted, the day returned is the last day of that month/year.
        /// </param>
        /// <returns>A date/time object representing the last day of the month.</returns>
        public DslDateTime EoMonth(DslDecimal addMonths)
        {
            if (DslDataTypeHelper.CheckForError(out DslDateTime result, e => new DslDateTime(e), Error, addMonths.Error))
                return result;

            if (!HasValue)
                return Null;

            int numMonths = addMonths.ToInt32(out bool hasException, 0);

            // The limit of 120,000 months (10,000 years) is checked before AddMonths is called.
            // AddMonths also throws for its own wider bound, and that is caught separately below.
            if ((hasException == true) || (Math.Abs(numMonths) > 120000))
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"The EoMonth function requires that the addMonths parameter ({addMonths}) is greater than or equal to -120,000 and less than or equal to 120,000."));

            DateTime date = default;

            try
            {
                // AddMonths clamps the day to the last day of the target month, for example 31 Jan
                // plus 1 month gives 28 or 29 Feb. The day is replaced with the month's last day
                // below anyway, so only the year and month matter here.
                date = numMonths == 0 ? value.Value : value.Value.AddMonths(numMonths);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"Adding {addMonths} months to {value.Value} in the EoMonth function would result in a date outside the supported range ({DateTime.MinValue} to {DateTime.MaxValue})."));
            }

            int daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
            // The time of day is dropped here, so the result is always at midnight, even when the
            // source had a time.
            result = new DslDateTime(new DateTime(date.Year, date.Month, daysInMonth));
            return result;
        }

        /// <summary>
        /// Adds a number of months to a date and returns the resulting date.
        /// </summary>
        /// <param name="addMonths">
        /// A number of months to add/subtract to the year/month/day this date instance represents, with the day unchanged from the instance.
        /// If a value of zero is provided, this date time instance is returned without change.
        /// If a value beyond 120,000 or less than -120,000 is added, then an errored instance is returned.
        /// If the resulting date falls outside the supported date range, an errored instance is returned.
        /// </param>
        /// <returns>A new <see cref="DslDateTime"/> instance with the day unchanged from the source, or an error with <see cref="DslErrorCode.InvalidArguments"/>.</returns>
        public DslDateTime EDate(DslDecimal addMonths)
        {
            if (DslDataTypeHelper.CheckForError(out DslDateTime result, e => new DslDateTime(e), Error, addMonths.Error))
                return result;

            if (!HasValue)
                return Null;

            int numMonths = addMonths.ToInt32(out bool hasException, 0);

            if ((hasException == true) || (Math.Abs(numMonths) > 120000))
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"The EDate function requires that the addMonths parameter ({addMonths}) is greater than or equal to -120,000 and less than or equal to 120,000."));

            // This returns the same instance and skips the range check. A date at either end of
            // the supported range stays valid with a zero offset.
            if (numMonths == 0)
                return this;

            DateTime date = default;

            try
            {
                // As in EoMonth, a day that does not exist in the target month is clamped to that
                // month's last day. Example: 31 Mar plus 1 month gives 30 Apr. The time of day is
                // kept.
                date = value.Value.AddMonths(numMonths);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"Adding {addMonths} months to {value.Value} in the EDate function would result in a date outside the supported range ({DateTime.MinValue} to {DateTime.MaxValue})."));
            }

            result = new DslDateTime(date);
            return result;
        }

        /// <summary>
        /// Adds a number of days to this date.
        /// </summary>
        /// <param name="dslDays">
        /// A number of days to add (or subtract, if negative) to this instance of a date/time.
        /// If the resulting day, month, or year exceed the representable date range,
        /// an errored instance is returned with <see cref="DslErrorCode.InvalidArguments"/>.
        /// If this parameter is zero, this instance is returned without change.
        /// </param>
        /// <returns>
        /// A new instance of a date time object with the number of days included in the parameter added/subtracted.
        /// An errored instance with <see cref="DslErrorCode.InvalidArguments"/> is returned if the dslDays is invalid or 
        /// the represented date exceeds the min/max date range.
        /// </returns>
        public DslDateTime AddDays(DslDecimal dslDays)
        {
            if (DslDataTypeHelper.CheckForError(out DslDateTime result, e => new DslDateTime(e), Error, dslDays.Error))
                return result;

            if (!HasValue)
                return Null;

            int days = dslDays.ToInt32(out bool hasException, 0);

            if (hasException)
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"The AddDays function requires that the days parameter ({dslDays}) is greater than or equal to {int.MinValue:N} and less than or equal to {int.MaxValue:N}."));

            // Zero days returns this instance unchanged, so the time of day is kept as it is.
            if (days == 0)
                return this;

            DateTime date;

            try
            {
                // An int day count can go beyond the DateTime range. AddDays throws
                // ArgumentOutOfRangeException in that case, and it is turned into an error value
                // below instead of being thrown.
                date = value.Value.AddDays(days);
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DslDateTime(new DslError(DslErrorCode.InvalidArguments, $"Adding {days:N} days to {value.Value} in the AddDays function would result in a date outside the supported range ({DateTime.MinValue} to {DateTime.MaxValue})."));
            }

            result = new DslDateTime(date);
            return result;
        }

        #endregion

        #region Comparison operators and methods

        /// <summary>
        /// Compares this instance with another and returns a value indicating 
        /// the 'order' of this instance in regards to the other. Null and errored values
        /// are ordered before any valid value and are equal to each other.
        /// </summary>
        /// <param name="other">Value to compare against.</param>
        /// <returns>A value 0 if this instance represents the same value as <paramref name="other"/>,
        /// a negative number if the other instance represents a value greater than this instance, 
        /// or a positive number if the other instance represents a value less than this instance.</returns>
        public int CompareTo(DslDateTime other)
        {
            if (other.HasValue)
            {
                // A null or errored value sorts before any valid one, and two values without a
                // value compare as equal. Equals and GetHashCode rely on this, so every error and
                // every null collapse to the same hash, 0.
                return HasValue ? value.Value.CompareTo(other.value.Value) : -1;
            }
            else
            {
                // This value may hold a date while an error is set. It is still treated as having
                // no value, because HasValue also checks for an error.
                return HasValue ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns whether the two date/time values' order is ascending.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is less than the second.</returns>
        public static DslBoolean operator <(DslDateTime first, DslDateTime second)
        {
            // The comparison operators return an error when either side has an error. Nulls are
            // not errors, so they fall through to CompareTo, which orders them before any valid
            // date.
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) < 0);
        }

        /// <summary>
        /// Returns whether the two date/time values' order is descending.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is greater than the second.</returns>
        public static DslBoolean operator >(DslDateTime first, DslDateTime second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) > 0);
        }

        /// <summary>
        /// Returns whether the two date/time values' order is ascending or equal.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is less than or equal to the second.</returns>
        public static DslBoolean operator <=(DslDateTime first, DslDateTime second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) <= 0);
        }

        /// <summary>
        /// Returns whether the two date/time values' order is descending or equal.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is greater than or equal to the second.</returns>
        public static DslBoolean operator >=(DslDateTime first, DslDateTime second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) >= 0);
        }

        /// <summary>
        /// Returns whether the two date/time values are equal.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is equal to the second.</returns>
        public static DslBoolean operator ==(DslDateTime first, DslDateTime second)
        {
            // Two null dates compare as equal here and yield true, not null.
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) == 0);
        }

        /// <summary>
        /// Returns whether the two date/time values are inequal.
        /// </summary>
        /// <param name="first">The first value to compare.</param>
        /// <param name="second">The second value to compare.</param>
        /// <returns>Returns an errored result if either input parameter represents an error.
        /// Otherwise, returns whether the first value is inequal to the second.</returns>
        public static DslBoolean operator !=(DslDateTime first, DslDateTime second)
        {
            if (DslDataTypeHelper.CheckForError(out DslBoolean result, e => new DslBoolean(e), first.Error, second.Error))
                return result;

            return new DslBoolean(first.CompareTo(second) != 0);
        }

        /// <summary>
        /// Returns whether the two date/time values are equal.
        /// </summary>
        /// <param name="obj">The object to compare, expected to be cast as <see cref="DslDateTime"/>.</param>
        /// <returns>Returns whether the two values are equal.</returns>
        public override bool Equals(object obj)
        {
            // A null argument or an object of another type is not equal.
            return obj is DslDateTime other && CompareTo(other) == 0;
        }

        /// <summary>
        /// Returns whether the two date/time values are equal.
        /// </summary>
        /// <param name="other">The <see cref="DslDateTime"/> to compare.</param>
        /// <returns>Returns whether the two values are equal.</returns>
        public bool Equals(DslDateTime other)
        {
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Returns a hash of the underlying date/time value.
        /// </summary>
        /// <returns>A hash code of the underlying date/time represented, or an empty date/time represented by 0.</returns>
        public override int GetHashCode()
        {
            return !HasValue ? 0 : value.Value.GetHashCode();
        }

        #endregion
    }
}
