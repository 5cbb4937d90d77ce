using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using Newtonsoft.Json;


namespace QuasaRia.Core.DSLs.DataTypes
{
	/// <summary>
	/// Represents a DSL Decimal value.
	/// This value type is immutable and distinguishes between a null value and an error occurring.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public readonly struct DslDecimal : IEquatable<DslDecimal>, IComparable<DslDecimal>, IDslDataType
	{
		/// <summary>
		/// Null here means an empty operand, as a blank cell is in a spreadsheet. It is a different
		/// state from an error.
		/// </summary>
		private readonly decimal? value;
		/// <summary>
		/// A non-null error takes precedence over value. Every operation checks it before reading
		/// value.
		/// </summary>
		private readonly DslError error;

		/// <summary>
		/// Gets the typed value. This can be `null`.
		/// </summary>
		public decimal? Value { get { return value; } }

		/// <summary>
		/// Provides the value of this DSL type as a dynamic object of the same type.
		/// </summary>
		public dynamic DynamicValue { get { return value; } }

		/// <summary>
		/// Gets whether or not this datatype currently has a value. Note: Will return false is an error has occurred; check for 
		/// errors first before examining the Value or this property.
		/// </summary>
		public bool HasValue { get { return value.HasValue && !HasError; } }

		/// <summary>
		/// Gets whether or not an error has been associated with this instance. Note: check for errors first before investigating the Value.
		/// </summary>
		public DslError Error { get { return error; } }

		/// <summary>
		/// Gets the error code from this instance. this will be `DslErrorCode.None` if there is no error.
		/// </summary>
		public DslErrorCode ErrorCode { get { return error?.ErrorCode ?? DslErrorCode.None; } }

		/// <summary>
		/// Gets whether or not an error has been associated with this instance. Note: check for errors first before investigating the Value.
		/// </summary>
		public bool HasError { get { return (ErrorCode != DslErrorCode.None); } }

		/// <summary>
		/// Gets whether an attempt at a division was attempted on a zero denominator.
		/// </summary>
		public bool HasErrorDivideByZero { get { return (ErrorCode == DslErrorCode.DivideByZero); } }

		/// <summary>
		/// Gets whether an operation resulted in an arithmetic overflow/underflow.
		/// </summary>
		public bool HasErrorOutOfRange { get { return (ErrorCode == DslErrorCode.OutOfRange); } }

		/// <summary>
		/// Gets whether a function was passed invalid types for the given operation.
		/// </summary>
		public bool HasErrorInvalidTypesForOperation { get { return (ErrorCode == DslErrorCode.InvalidTypesForOp); } }

		/// <summary>
		/// Gets whether one or more of the arguments passed were invalid for a an operation.
		/// </summary>
		public bool HasErrorInvalidArguments { get { return (ErrorCode == DslErrorCode.InvalidArguments); } }

		/// <summary>
		/// Represents a value from this type which is `null`.
		/// </summary>
		public static DslDecimal Null { get { return nullValue; } }

		/// <summary>
		/// Returns a decimal value containing 1.
		/// </summary>
		public static DslDecimal One { get; } = new DslDecimal(decimal.One);

		/// <summary>
		/// Returns a decimal value containing 0.
		/// </summary>
		public static DslDecimal Zero { get; } = new DslDecimal(decimal.Zero);

		/// <summary>
		/// The default struct has no value and no error, so it is the Null instance. Keep every
		/// field's default meaning "empty and error-free".
		/// </summary>
		private static readonly DslDecimal nullValue = default(DslDecimal);


		/// <summary>
		/// Returns a textual representation of this instance to be used by the debugger.
		/// </summary>
		private string DebuggerDisplay { get { return string.Format("{0}: Value: {1} Error: {2}", GetType().Name, this.value.HasValue ? this.value.ToString() : "null", error); } }

		/// <summary>
		/// Initializes a new instance of this type with a specified Decimal value.
		/// </summary>
		/// <param name="value">The value.</param>
		public DslDecimal(decimal value)
		{
			this.value = value;
			error = null;
		}

		/// <summary>
		/// Initializes a new instance of this type with a specified Nullable<Decimal> value.
		/// </summary>
		/// <param name="value">The value.</param>
		public DslDecimal(decimal? value)
		{
			this.value = value;
			error = null;
		}

		/// <summary>
		/// Initializes a new instance of this type with a specified Double value.
		/// </summary>
		/// <param name="value">The double value to store or null to indicate no value.</param>
		public DslDecimal(double value)
		{
			try
			{
				// Convert.ToDecimal throws OverflowException for doubles outside the decimal
				// range. That case becomes an OutOfRange error instead of escaping the
				// constructor. Power and negative-digit Round rely on this, because they return
				// their results through this constructor.
				this.value = Convert.ToDecimal(value);
				error = null;
			}
			catch (OverflowException)
			{
				this.value = null;
				error = new DslError(DslErrorCode.OutOfRange, string.Format("Could not convert the number '{0}' to a decimal number because it is outside the supported range.", value), null);
			}
		}

		/// <summary>
		/// Initializes a new instance of this type with a specified Int32 value.
		/// </summary>
		/// <param name="value">The integer value to store or null to indicate no value.</param>
		public DslDecimal(int value)
		{
			this.value = Convert.ToDecimal(value);
			error = null;
		}

		/// <summary>
		/// Initializes a new instance of this type from a database variant value.
		/// </summary>
		/// <param name="v">The database variant value to initialize this instance with. If the database variant has not value this instances value will also be 'null'.</param>
		public DslDecimal(Variant v)
		{
			// Errors are checked before HasValue so that an errored variant never produces a
			// value.
			if (v.HasError)
			{
				this.value = null;
				// The variant carries no message of its own, so only the mapped code is preserved.
				this.error = new DslError(DslDataTypeHelper.ErrorCodeFromVariant(v), "No further error information available.", null);
				return;
			}

			if (v.HasValue)
			{
				try
				{
					// Any conversion failure, not only overflow, is turned into InvalidTypesForOp.
					// The exception is kept as the inner cause.
					this.value = v.GetValueAsDecimal();
					this.error = null;
				}
				catch (Exception e)
				{
					this.value = null;
					this.error = new DslError(DslErrorCode.InvalidTypesForOp, string.Format("Could not convert the value '{0}' to a decimal number.", v), e);
				}
			}
			else
			{
				// An empty variant becomes the Null state, not an error.
				this.value = null;
				this.error = null;
			}
		}

		/// <summary>
		/// Initializes a new instance of this type with a specified error value.
		/// </summary>
		/// <param name="error">The error to associate with this instance.</param>
		public DslDecimal(DslError error)
		{
			// Callers are expected to pass a non-null error. With a null error the instance is
			// indistinguishable from Null.
			this.value = null;
			this.error = error;
		}


		/// <summary>
		/// Returns the value of this type represented as a DSL String type. If there is no value, then <see cref="DslString.Null"/> is returned; an error is passed on.
		/// </summary>
		/// <returns>This instances value represented as a DSL String type, <see cref="DslString.Null"/> if there is no value, or the error.</returns>
		public DslString ToDslString()
		{
			if (this.HasError)
			{
				return new DslString(this.error);
			}
			else if (!this.HasValue)
			{
				return DslString.Null;
			}

			return new DslString(this.value.ToString());
		}

		/// <summary>
		/// Returns the value of this instance represented as .Net Int32 type if it is within range of such.
		/// </summary>
		/// <param name="overflow">Returns whether or not the value specified overflows the capacity of a .Net Int32.</param>
		/// <param name="defaultIfNull">Specifies the default value which will be returned in the event this instance doesn't have a value set.</param>
		/// <returns>The Int32 value representing this instance or the 'defaultIfNull' value specified.</returns>
		/// <exception cref="InvalidOperationException">Thrown if called on an instance which has an associated error.</exception>
		public int ToInt32(out bool overflow, int defaultIfNull = 0)
		{
			int result = defaultIfNull;
			overflow = false;

			// If this instance has any kind of error code, then we cannot work with it as a number.
			if (this.HasError)
			{
				// Only the error case throws. A Null instance returns defaultIfNull with overflow
				// false.
				throw new InvalidOperationException(string.Format("Should not be calling {0} on a " + nameof(DslDecimal) + " which has an error code ({1}).", nameof(ToInt32), error.ErrorCode));
			}
			else if (this.HasValue)
			{
				// There is a chance that this value will not be able to fit inside at 32-bit integer. We don't want to throw an exception here
				// so we need to check for that special case.
				if (this.value.Value <= int.MaxValue && this.value.Value >= int.MinValue)
				{
					// Convert.ToInt32 rounds to the nearest integer with ties to even. For
					// example, 2.5 gives 2, 3.5 gives 4 and 2.4 gives 2.
					result = Convert.ToInt32(this.value.Value);
				}
				else
				{
					// On overflow the result stays at defaultIfNull, so callers must read the flag
					// to tell the two cases apart.
					overflow = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the decimal value as a string (if it is not null), otherwise an empty string. If there is an error then "#ERROR" is returned.
		/// </summary>
		public override string ToString()
		{
			if (this.HasError)
			{
				return "#ERROR";
			}
			else if (!this.value.HasValue)
			{
				return string.Empty;
			}

			return this.value.ToString();
		}

		/// <summary>
		/// Gets the sum of all DSL decimal numbers contained in the collection.
		/// </summary>
		/// <param name="args">The collection of arguments to sum.</param>
		/// <returns>The result of all of the values added together.</returns>
		public static DslDecimal Sum(params DslDecimal[] args)
		{
			DslDecimal errorResult;

			// Any error among the arguments wins over all values, so one bad cell makes the whole
			// sum an error.
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), args.Select(a => a.Error).ToArray()))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// Empty (null) arguments are skipped rather than counted as zero. For example, Sum(2,
			// null, 3) is 5.
			IEnumerable<decimal> values = args.Where(a => a.HasValue).Select(a => a.Value.Value);

			if (values.Any())
			{
				// values.Sum() can overflow the decimal range, and that exception is not converted
				// here.
				return new DslDecimal(values.Sum());
			}

			// There are no actual values to work with and no errors, so just return zero as the sum.
			return DslDecimal.Zero;
		}

		/// <summary>
		/// Gets the max of the DSL decimal values contained in the collection.
		/// </summary>
		/// <param name="args">The collection of arguments to find the max of.</param>
		/// <returns>The highest value found within the collection.</returns>
		public static DslDecimal Max(params DslDecimal[] args)
		{
			DslDecimal errorResult;

			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), args.Select(a => a.Error).ToArray()))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// Nulls are ignored, so Max(null, -4) is -4, not 0.
			IEnumerable<decimal> values = args.Where(a => a.HasValue).Select(a => a.Value.Value);

			if (values.Any())
			{
				// Zero is returned only when no argument has a value, which includes an empty
				// argument list.
				return new DslDecimal(values.Max());
			}

			// There are no actual values to work with and no errors, so just return zero.
			return DslDecimal.Zero;
		}

		/// <summary>
		/// Gets the min of the DSL decimal values contained in the collection.
		/// </summary>
		/// <param name="args">The collection of arguments to find the min of.</param>
		/// <returns>The lowest value found within the collection.</returns>
		public static DslDecimal Min(params DslDecimal[] args)
		{
			DslDecimal errorResult;

			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), args.Select(a => a.Error).ToArray()))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// Nulls are ignored, so Min(null, 4) is 4, not 0.
			IEnumerable<decimal> values = args.Where(a => a.HasValue).Select(a => a.Value.Value);

			if (values.Any())
			{
				return new DslDecimal(values.Min());
			}

			// There are no actual values to work with and no errors, so just return zero.
			return DslDecimal.Zero;
		}

		/// <summary>
		/// Calculates the average of the DSL decimal values contained in the collection.
		/// </summary>
		/// <param name="args">The collection of arguments to find the average of.</param>
		/// <returns>The average of the values found within the collection.</returns>
		public static DslDecimal Average(params DslDecimal[] args)
		{
			DslDecimal errorResult;

			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), args.Select(a => a.Error).ToArray()))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// Nulls are excluded from both the total and the count. For example, Average(2, null,
			// 4) is 3, not 2.
			IEnumerable<decimal> values = args.Where(a => a.HasValue).Select(a => a.Value.Value);

			if (values.Any())
			{
				// Unlike Sum, Min and Max, an all-null or empty list is an error here because the
				// count would be zero.
				return new DslDecimal(values.Average());
			}

			// There are no actual values to work with and no errors, so return a divide by zero error.
			return new DslDecimal(new DslError(DslErrorCode.DivideByZero, "Averaging only nulls results in a division by zero."));
		}

		/// <summary>
		/// Returns the absolute (that is, non-negative) form of this number.
		/// </summary>
		/// <returns>The non-negative form of this number.</returns>
		public DslDecimal Abs()
		{
			// Errors and nulls pass through unchanged.
			if (this.HasError || !this.HasValue)
			{
				return this;
			}

			return new DslDecimal(Math.Abs(this.Value.Value));
		}

		/// <summary>
		/// Returns the number rounded off against the <paramref name="significance"/> specified.
		/// </summary>
		/// <param name="significance">Specifies the rounding according to significant value.</param>
		/// <returns>The floored value of this number.</returns>
		public DslDecimal Floor(DslDecimal significance)
		{
			DslDecimal errorResult;

			// Errors in either operand are reported before the null check, so an error in the
			// significance wins over a null number.
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), this.error, significance.Error))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// A null number yields Null even if the significance is invalid.
			if (!this.HasValue)
			{
				return DslDecimal.Null;
			}

			// A null significance is treated as zero and therefore reported as InvalidArguments.
			decimal build = significance.HasValue ? significance.Value.Value : decimal.Zero;
			if (build == decimal.Zero)
			{
				return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, "The significance parameter of the Floor function cannot be null or zero."));
			}
			else if (build > decimal.Zero)
			{
				// Positive significance rounds toward negative infinity onto a multiple. For
				// example, 7.3 with 2 gives floor(3.65) × 2 = 6, and -7.3 with 2 gives
				// floor(-3.65) × 2 = -8.
				return new DslDecimal(Math.Floor(this.value.Value / build) * build);
			}
			else if (this.value.Value > decimal.Zero)
			{
				return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, "If the number parameter of the Floor function is positive, then the significance parameter must also be positive."));
			}
			else
			{
				// With both values negative or the number zero, the quotient is positive, so
				// Ceiling is used to move toward negative infinity. For example, -7.3 with -2
				// gives ceiling(3.65) × -2 = -8.
				return new DslDecimal(Math.Ceiling(this.value.Value / build) * build);
			}
		}

		/// <summary>
		/// Returns the number rounded up to the next multiple of <paramref name="significance"/>.
		/// </summary>
		/// <param name="significance">The significance.</param>
		/// <returns>The ceiling of this number.</returns>
		public DslDecimal Ceiling(DslDecimal significance)
		{
			DslDecimal errorResult;

			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), this.error, significance.Error))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			if (!this.HasValue)
			{
				return DslDecimal.Null;
			}

			// A null significance is treated as zero and reported as InvalidArguments, as in
			// Floor.
			decimal build = significance.HasValue ? significance.Value.Value : decimal.Zero;
			if (build == decimal.Zero)
			{
				return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, "The significance parameter of the Ceiling function cannot be null or zero."));
			}
			else if (build > decimal.Zero)
			{
				// For example, 7.3 with 2 gives ceiling(3.65) × 2 = 8, and -7.3 with 2 gives
				// ceiling(-3.65) × 2 = -6.
				return new DslDecimal(Math.Ceiling(this.value.Value / build) * build);
			}
			else if (this.value.Value > decimal.Zero)
			{
				return new DslDecimal(new DslError(DslErrorCode.InvalidArguments, "If the number parameter of the Ceiling function is positive, then the significance parameter must also be positive."));
			}
			else
			{
				// With a negative significance, Floor of the positive quotient moves toward zero.
				// For example, -7.3 with -2 gives floor(3.65) × -2 = -6.
				return new DslDecimal(Math.Floor(this.value.Value / build) * build);
			}
		}

		/// <summary>
		/// Returns the number rounded to the nearest number with the specified number of decimal places.
		/// </summary>
		/// <param name="numDigits">The number of digits to round the number to.</param>
		/// <returns>The rounded value of this number.</returns>
		public DslDecimal Round(DslDecimal numDigits)
		{
			DslDecimal errorResult;

			// numDigits is checked for errors here, so the later ToInt32 call cannot throw.
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), this.error, numDigits.Error))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			if (!this.HasValue)
			{
				return DslDecimal.Null;
			}

			// Limit the number of digits to round to on either side to +/- 28. .Net decimals can handle a little bigger than that, but we'll
			// do this to keep it simple.
			int numDig;
			bool overflow;

			// A null digit count rounds to 0 places. A count outside the Int32 range also yields
			// 0, because ToInt32 returns the default on overflow and the flag is not read.
			// Fractional counts are rounded by ToInt32, so 1.5 becomes 2.
			numDig = Math.Min(numDigits.ToInt32(out overflow, 0), 28);
			// This clamps the count to [-28, 28]. For example, 40 becomes 28 and -40 becomes -28.
			numDig = Math.Max(Math.Min(numDig, 28), -28);

			if (numDig >= 0)
			{
				// AwayFromZero matches spreadsheet rounding rather than the banker's rounding
				// default. For example, 2.5 with 0 digits gives 3, and -2.5 gives -3.
				return new DslDecimal(Math.Round(this.value.Value, numDig, MidpointRounding.AwayFromZero));
			}
			else
			{
				// Using a negative round number requires some creativity.
				double factor = Math.Pow(10, -numDig);

				// Negative digits round to tens, hundreds and so on. For example, 1234.5 with -2
				// gives factor 100, then 12.345 rounds to 12, then 12 × 100 = 1200. The arithmetic
				// is done in double, so precision can be lost, and the double constructor maps an
				// out-of-range result to OutOfRange.
				return new DslDecimal(Math.Round((double)this.value.Value / factor, 0, MidpointRounding.AwayFromZero) * factor);
			}
		}

		/// <summary>
		/// Returns the number raised to the power.
		/// </summary>
		/// <param name="exponent">The exponent to raise the value to.</param>
		/// <returns>The value of the number raised to a specific exponent.</returns>
		public DslDecimal Power(DslDecimal exponent)
		{
			DslDecimal errorResult;

			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslDecimal(e), this.error, exponent.Error))
			{
				// Something went wrong, return the error to the caller.
				return errorResult;
			}

			// Unlike +, -, * and /, a null on either side gives Null instead of being treated as
			// zero.
			if (!this.HasValue || !exponent.HasValue)
			{
				return DslDecimal.Null;
			}

			decimal resultValue = exponent.Value.Value;

			// The power is computed in double. Results too large for decimal become an OutOfRange
			// error through the double constructor.
			return new DslDecimal(Math.Pow((double)this.value.Value, (double)resultValue));
		}

		/// <summary>
		/// Performs an addition operation between two operands.
		/// </summary>
		/// <param name="a">Left-hand operand.</param>
		/// <param name="b">Right-hand operand.</param>
		/// <returns>The value for the sum of the two operands or an error if one or more occurred.</returns>
		public static DslDecimal operator +(DslDecimal a, DslDecimal b)
		{
			DslDecimal result;

			// Check for errors and propagate them if there are any
			if (a.HasError || b.HasError)
			{
				// The left error is preferred when both operands carry one.
				result = a.HasError ? a : b;
			}
			// To better conform to Microsoft Excel behavior, we will not treat a null value as throwing an error; this gives 
			// the DSL function more flexibilty.
			else if (a.HasValue || b.HasValue)
			{
				try
				{
					// If one of the follow operands are null, we treat it as 0 for the addition operation. This will
					// treat it as a success (non-error) operation. Only if both operands are null will we produce a null result.
					decimal? resultValue = (a.HasValue ? a.Value : decimal.Zero) + (b.HasValue ? b.Value : decimal.Zero);

					result = new DslDecimal(resultValue);
				}
				catch (OverflowException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not add the numbers {0} and {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
				catch (NotFiniteNumberException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not add the numbers {0} and {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
			}
			else
			{
				// One of these must be null (which is allowed).
				result = a;
			}

			return result;
		}

		/// <summary>
		/// Performs a subtraction operation between two operands.
		/// </summary>
		/// <param name="a">Left-hand operand.</param>
		/// <param name="b">Right-hand operand.</param>
		/// <returns>The value for the subtraction of the two operands or an error if one or more occurred.</returns>
		public static DslDecimal operator -(DslDecimal a, DslDecimal b)
		{
			DslDecimal result;

			// Check for errors and propagate them if there are any
			if (a.HasError || b.HasError)
			{
				// The left error is preferred when both operands carry one.
				result = a.HasError ? a : b;
			}
			// To better conform to Microsoft Excel behavior, we will not treat a null value as throwing an error; this gives 
			// the DSL function more flexibilty.
			else if (a.HasValue || b.HasValue)
			{
				try
				{
					// If one of the follow operands are null, we treat it as 0 for the subtraction operation. This will
					// treat it as a success (non-error) operation. Only if both operands are null will we produce a null result.
					decimal? resultValue = (a.HasValue ? a.Value : decimal.Zero) - (b.HasValue ? b.Value : decimal.Zero);

					result = new DslDecimal(resultValue);
				}
				catch (OverflowException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not subtract the number {0} from {1} because that produces a number which is outside the supported range of type 'decimal'.", b, a)));
				}
				catch (NotFiniteNumberException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not subtract the number {0} from {1} because that produces a number which is outside the supported range of type 'decimal'.", b, a)));
				}
			}
			else
			{
				// One of these must be null (which is allowed).
				result = a;
			}

			return result;
		}

		/// <summary>
		/// Performs a unary negation operation on an operand.
		/// </summary>
		/// <param name="a">Operand.</param>
		/// <returns>The negated value of the operand, or the operand itself if it is null or has an error.</returns>
		public static DslDecimal operator -(DslDecimal a)
		{
			DslDecimal result;
			// Errors and nulls pass through, so -Null is Null.
			if (a.HasError || !a.HasValue)
			{
				result = a;
			}
			else
			{
				result = new DslDecimal(decimal.Negate(a.Value.Value));
			}

			return result;
		}

		/// <summary>
		/// Performs a multiply operation between two operands.
		/// </summary>
		/// <param name="a">Left-hand operand.</param>
		/// <param name="b">Right-hand operand.</param>
		/// <returns>The value for the multiplication operation of the two operands or an error if one or more occurred.</returns>
		public static DslDecimal operator *(DslDecimal a, DslDecimal b)
		{
			DslDecimal result;

			// Check for errors and propagate them if there are any
			if (a.HasError || b.HasError)
			{
				// The left error is preferred when both operands carry one.
				result = a.HasError ? a : b;
			}
			// To better conform to Microsoft Excel behavior, we will not treat a null value as throwing an error; this gives 
			// the DSL function more flexibilty.
			else if (a.HasValue && b.HasValue)
			{
				try
				{
					decimal? resultValue = (a.Value * b.Value);

					result = new DslDecimal(resultValue);
				}
				catch (OverflowException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not multiply the numbers {0} and {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
				catch (NotFiniteNumberException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not multiply the numbers {0} and {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
			}
			else if (a.HasValue || b.HasValue)
			{
				// Any multiplication of a value with a null operand will result in a 0.
				result = new DslDecimal(decimal.Zero);
			}
			else
			{
				// Both operands are null.
				result = a;
			}

			return result;
		}

		/// <summary>
		/// Performs a division operation between two operands.
		/// </summary>
		/// <param name="a">Left-hand operand.</param>
		/// <param name="b">Right-hand operand.</param>
		/// <returns>The value for the division of the two operands or an error if one or more occurred.</returns>
		/// <remarks>
		/// NOTE: null behavior is different for division. If both are null, then the result is null. A null left-hand operand is
		/// treated as zero, while a null or zero right-hand operand results in a divide by zero error.
		/// </remarks>
		public static DslDecimal operator /(DslDecimal a, DslDecimal b)
		{
			DslDecimal result;

			// Check for errors and propagate them if there are any
			if (a.HasError || b.HasError)
			{
				// The left error is preferred when both operands carry one.
				result = a.HasError ? a : b;
			}
			else if (!a.HasValue && !b.HasValue)
			{
				// Null / Null is Null, checked before the divide-by-zero test.
				result = a;
			}
			else if (!b.HasValue || b.Value.Equals(decimal.Zero))
			{
				// Check for divide by zero.
				result = new DslDecimal(new DslError(DslErrorCode.DivideByZero, string.Format("Could not divide the number {0} by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
			}
			else
			{
				try
				{
					decimal? resultValue = (a.HasValue ? a.Value : decimal.Zero) / b.Value;

					result = new DslDecimal(resultValue);
				}
				catch (OverflowException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not divide the number {0} by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
				catch (NotFiniteNumberException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not divide the number {0} by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
			}

			return result;
		}

		/// <summary>
		/// Performs a modulus operation between two operands.
		/// </summary>
		/// <param name="a">Left-hand operand.</param>
		/// <param name="b">Right-hand operand.</param>
		/// <returns>The value for the modulus of the two operands or an error if one or more occurred.</returns>
		/// <remarks>
		/// NOTE: Null behavior here is the same as for division. If both are null, then the result is null. A null left-hand operand is
		/// treated as zero, while a null or zero right-hand operand results in a divide by zero error.
		/// </remarks>
		public static DslDecimal operator %(DslDecimal a, DslDecimal b)
		{
			DslDecimal result;

			// Check for errors and propagate them if there are any
			if (a.HasError || b.HasError)
			{
				// The left error is preferred when both operands carry one.
				result = a.HasError ? a : b;
			}
			else if (!a.HasValue && !b.HasValue)
			{
				result = a;
			}
			else if (!b.HasValue || b.Value.Equals(decimal.Zero))
			{
				// Check for divide by zero.
				result = new DslDecimal(new DslError(DslErrorCode.DivideByZero, string.Format("Could not find the remainder of the number {0} divided by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
			}
			else
			{
				try
				{
					// Decimal % keeps the sign of the dividend. For example, -7 % 3 gives -1.
					decimal? resultValue = (a.HasValue ? a.Value : decimal.Zero) % b.Value;

					result = new DslDecimal(resultValue);
				}
				catch (OverflowException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not find the remainder of the number {0} divided by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
				catch (NotFiniteNumberException)
				{
					// Return an error instead.
					result = new DslDecimal(new DslError(DslErrorCode.OutOfRange, string.Format("Could not find the remainder of the number {0} divided by {1} because that produces a number which is outside the supported range of type 'decimal'.", a, b)));
				}
			}

			return result;
		}


		/// <summary>
		/// Returns a value indicating if this instance is less than, equal to or greater than another DSL decimal object.
		/// </summary>
		/// <param name="other">The other value to compare with.</param>
		/// <returns>
		/// Negative number if less than other.
		/// 0 if the same.
		/// Positive number if greater than other.
		/// </returns>
		public int CompareTo(DslDecimal other)
		{
			// A value which is 'null' must be sorted before values which are not null.
			if (other.HasValue && this.HasValue)
			{
				return this.value.Value.CompareTo(other.value.Value);
			}
			else if (HasValue == other.HasValue)
			{
				// Both are null so they are the same.
				return 0;
			}
			// Null sorts before any value. For example, comparing Null with 5 gives -1, so Null <
			// 5 is true.
			return other.HasValue ? -1 : 1;
		}

		/// <summary>
		/// Less than operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is less than <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator <(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			// Errors are checked first so that an errored operand yields an error result rather
			// than being compared as Null.
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			return new DslBoolean(first.CompareTo(second) < 0);
		}

		/// <summary>
		/// Greater than operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is greater than <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator >(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			return new DslBoolean(first.CompareTo(second) > 0);
		}

		/// <summary>
		/// Less than or equal operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is less than or equal to <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator <=(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			return new DslBoolean(first.CompareTo(second) <= 0);
		}

		/// <summary>
		/// Greater than or equal operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is greater than or equal to <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator >=(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			return new DslBoolean(first.CompareTo(second) >= 0);
		}

		/// <summary>
		/// Equality operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is equal to <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator ==(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			// Null == Null is true here, and Null == 0 is false, because nulls compare only to
			// nulls.
			return new DslBoolean(first.CompareTo(second) == 0);
		}

		/// <summary>
		/// Not equal operator, returns a <see cref="DslBoolean"/> value.
		/// </summary>
		/// <param name="first">First value for the operation.</param>
		/// <param name="second">Second value for the operation.</param>
		/// <returns>The value of (<paramref name="first"/> is not equal to <paramref name="second"/>) or an error.</returns>
		public static DslBoolean operator !=(DslDecimal first, DslDecimal second)
		{
			DslBoolean errorResult;
			if (DslDataTypeHelper.CheckForError(out errorResult, (e) => new DslBoolean(e), first.Error, second.Error))
			{
				return errorResult;
			}

			return new DslBoolean(first.CompareTo(second) != 0);
		}


		/// <summary>
		/// Standard object Equals override.
		/// </summary>
		/// <param name="obj">The object to test against.</param>
		/// <returns>The value of (<paramref name="obj"/> == this).</returns>
		public override bool Equals(object obj)
		{
			// Anything other than a boxed DslDecimal, including null, is not equal.
			return obj is DslDecimal other && this.CompareTo(other) == 0;
		}

		/// <summary>
		/// Exactly like <see cref="Equals(object)"/>, but works on the typed version of this class.
		/// </summary>
		/// <param name="other">The object to test against.</param>
		/// <returns>The value of (<paramref name="other"/> == this).</returns>
		public bool Equals(DslDecimal other)
		{
			// Two errored instances, or an errored instance and Null, compare as equal here, since
			// none of them has a value.
			return this.CompareTo(other) == 0;
		}

		/// <summary>
		/// Standard hash code override.
		/// </summary>
		/// <returns>An integer representing a fast comparison hash of this object's state.</returns>
		public override int GetHashCode()
		{
			// Every instance without a value, including errored ones, hashes to 0. This matches
			// Equals, which treats them all as equal.
			if (!this.HasValue)
			{
				// As nulls are sorted first, we can simply return a constant hash here.
				return 0;
			}

			// Decimal hashing ignores scale, so 1.0 and 1.00 hash alike. This is consistent with
			// CompareTo treating them as equal.
			return this.value.Value.GetHashCode();
		}

	}
}
