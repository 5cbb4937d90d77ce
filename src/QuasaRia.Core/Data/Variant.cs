using System;
using System.Linq;
using System.Globalization;
using System.Buffers.Binary;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace QuasaRia.Core.Data
{
	/// <summary>
	/// Type-safe structure for storing data values.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[System.Diagnostics.DebuggerDisplay("Value: {Value()} - Type: {DataType}")]
	public struct Variant : IComparable<Variant>
	{
		/// <summary>
		/// default(Variant) is Unknown with no error, which is what HasValue and CompareTo treat as
		/// null.
		/// </summary>
		private static readonly Variant nullVariant = default(Variant);

		public static Variant Null => nullVariant;
		/// <summary>
		/// Shared error instances carry no value and Unknown type; callers test them with the
		/// HasError properties.
		/// </summary>
		public static Variant DivideByZero { get; } = new Variant(ErrorCode.DivideByZero);
		public static Variant OutOfRange { get; } = new Variant(ErrorCode.OutOfRange);
		public static Variant InvalidTypesForOp { get; } = new Variant(ErrorCode.InvalidTypesForOp);
		public static Variant InvalidArguments { get; } = new Variant(ErrorCode.InvalidArguments);

		private const string VariantErrorToString = "#ERROR";

		/// <summary>
		/// Type of the data store in this dataValue
		/// </summary>
		[JsonProperty("DataType")]
		[JsonConverter(typeof(StringEnumConverter))]
		private VariantType dataType;

		[JsonProperty]
		private ErrorCode error;

		/// <summary>
		/// Union that can stores all data values except string type
		/// </summary>
		private ValuesUnion values;

		/// <summary>
		/// Store data for string type
		/// </summary>
		[JsonProperty]
		private string stringValue;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private long IntValue
		{
			// Each serialized property reads as zero or default unless it matches DataType, so
			// JSON output carries only the active value; DefaultValueHandling.Ignore then omits
			// the rest.
			get => DataType != VariantType.Integer ? 0 : values.intValue;

			set => values.intValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private decimal DecimalValue
		{
			get => DataType != VariantType.Decimal ? 0 : values.decimalValue;

			set => values.decimalValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private double DoubleValue
		{
			get => DataType != VariantType.Double ? 0 : values.doubleValue;
			set => values.doubleValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private bool BoolValue
		{
			get => DataType != VariantType.Boolean ? false : values.boolValue;

			set => values.boolValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private DateTime DateValue
		{
			// Date and DateTime share one field.
			get => DataType != VariantType.Date && DataType != VariantType.DateTime ? new DateTime() : values.dateValue;

			set => values.dateValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private TimeSpan TimeSpanValue
		{
			get => DataType != VariantType.Timespan ? new TimeSpan() : values.timeSpanValue;

			set => values.timeSpanValue = value;
		}

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		private Guid GuidValue
		{
			get => DataType != VariantType.Guid ? new Guid() : values.guidValue;

			set => values.guidValue = value;
		}

		/// <summary>
		///     Gets the data type of the current variant.
		/// </summary>
		public VariantType DataType { get => dataType; private set => dataType = value; }

		/// <summary>
		/// Evaluates true if variant has no error and a type has been assigned
		/// </summary>
		public bool HasValue => !HasError && DataType != VariantType.Unknown;

		public bool HasError => error != ErrorCode.None;

		public bool HasErrorDivisionByZero => error == ErrorCode.DivideByZero;

		public bool HasErrorOutOfRange => error == ErrorCode.OutOfRange;

		public bool HasErrorInvalidTypesForOperation => error == ErrorCode.InvalidTypesForOp;

		public bool HasErrorInvalidArguments => error == ErrorCode.InvalidArguments;

		/// <summary>
		/// Determines of the value is zero (numeric or string)
		/// if an error has been set, then this always returns false
		/// </summary>
		public bool IsZero
		{
			// An error variant is never zero, so the division operators report DivideByZero only
			// for a real zero divisor.
			get
			{
				if (HasError)
				{
					return false;
				}

				switch (DataType)
				{
					case VariantType.Boolean:
						return !values.boolValue;
					case VariantType.Date:
						// A Date holding DateTime.MinValue counts as zero, since MinValue.Date is
						// MinValue itself.
						return values.dateValue == DateTime.MinValue.Date;
					case VariantType.DateTime:
						return values.dateValue == DateTime.MinValue;
					case VariantType.Decimal:
						return values.decimalValue == 0.0M;
					case VariantType.Double:
						return values.doubleValue == 0.0D;
					case VariantType.Integer:
						return values.intValue == 0;
					case VariantType.String:
						// Text counts as zero only if it parses as a decimal equal to 0, e.g.
						// "0.00"; empty or non-numeric text is not zero.
						return decimal.TryParse(this.stringValue, out var zero) && zero == 0;
					case VariantType.Timespan:
						return values.timeSpanValue == TimeSpan.Zero;
					case VariantType.Guid:
						return values.guidValue == Guid.Empty;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets whether the variant is a numeric type (integer, double, decimal)
		/// </summary>
		public bool IsNumberType => numberTypes.Contains(DataType);

		/// <summary>
		/// Gets the computed column type of the variant
		/// </summary>
		public Type DotNetType => HasValue ? DataType.ToDotNetType() : null;

		private static readonly Type[] intTypes = new Type[] { typeof(int), typeof(long), typeof(short) };
		private static readonly Type[] boolTypes = new Type[] { typeof(bool), typeof(byte) };
		private static readonly VariantType[] numberTypes = new VariantType[] { VariantType.Decimal, VariantType.Double, VariantType.Integer };

		/// <summary>
		/// Instantiate a new variant with an integer value
		/// </summary>
		public Variant(long v)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.intValue = v;
			this.dataType = VariantType.Integer;
		}

		/// <summary>
		/// Instantiate a new variant with an integer value
		/// </summary>
		public Variant(int v)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.intValue = v;
			this.dataType = VariantType.Integer;
		}

		/// <summary>
		/// Instantiate a new variant with a string value
		/// </summary>
		public Variant(string v)
		{
			error = ErrorCode.None;
			this.values = new ValuesUnion();
			this.stringValue = v;
			this.dataType = VariantType.String;
		}

		/// <summary>
		/// Instantiate a new variant with a decimal value
		/// </summary>
		public Variant(decimal v)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.decimalValue = v;
			this.dataType = VariantType.Decimal;
		}

		/// <summary>
		/// Instantiate a new variant with a double value
		/// </summary>
		public Variant(double v)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.doubleValue = v;
			this.dataType = VariantType.Double;
		}

		/// <summary>
		/// Instantiate a new variant with a datetime value
		/// </summary>
		public Variant(DateTime d)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.dateValue = d;
			this.dataType = VariantType.DateTime;
		}

		/// <summary>
		/// Instantiate a new variant with a timespan value
		/// </summary>
		public Variant(TimeSpan t)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.timeSpanValue = t;
			this.dataType = VariantType.Timespan;
		}

		/// <summary>
		/// Instantiate a new variant with a guid value.
		/// </summary>
		/// <param name="g"></param>
		public Variant(Guid g)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.guidValue = g;
			this.dataType = VariantType.Guid;
		}

		/// <summary>
		/// Instantiate a new variant with a boolean value
		/// </summary>
		public Variant(bool b)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.values.boolValue = b;
			this.dataType = VariantType.Boolean;
		}

		/// <summary>
		/// Instantiate a new variant by copying the contents of an existing variant
		/// </summary>
		public Variant(Variant v)
		{
			// Copying clears any error on the source, so copying an error variant yields an
			// Unknown variant with no error.
			error = ErrorCode.None;
			this.dataType = v.DataType;
			this.values = v.values;
			this.stringValue = v.stringValue;
		}

		/// <summary>
		/// Create a variant given a specific object.
		/// One must know the dotNetType
		/// </summary>
		/// <param name="v"></param>
		/// <param name="dotNetType"></param>
		public Variant(object v, Type dotNetType)
		{
			error = ErrorCode.None;
			values = new ValuesUnion();
			stringValue = null;
			dataType = VariantType.Unknown;

			// this may be all that is needed to convert to the type requested
			object converted = Convert.ChangeType(v, dotNetType);
			SetValue(converted);
		}

		public Variant(object v)
		{
			error = ErrorCode.None;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.dataType = VariantType.Unknown;

			SetValue(v);
		}

		/// <summary>
		/// Create a variant with an error
		/// </summary>
		/// <param name="e"></param>
		private Variant(ErrorCode e)
		{
			error = e;
			this.stringValue = null;
			this.values = new ValuesUnion();
			this.dataType = VariantType.Unknown;
		}

		/// <summary>
		/// Return the current native value of the variant as an object
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Variant is refering to an unknown data type</exception>
		public object Value()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			switch (DataType)
			{
				case VariantType.Decimal:
					return values.decimalValue;
				case VariantType.Double:
					return values.doubleValue;
				case VariantType.Integer:
					return values.intValue;
				case VariantType.Date:
					return values.dateValue;
				case VariantType.DateTime:
					return values.dateValue;
				case VariantType.String:
					return this.stringValue;
				case VariantType.Boolean:
					return values.boolValue;
				case VariantType.Timespan:
					return values.timeSpanValue;
				case VariantType.Guid:
					return values.guidValue;
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Return the current variant value but convert to the requested type
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public object Value(Type dotNetType)
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (intTypes.Contains(dotNetType))
			{
				return GetValueAsInteger();
			}

			if (dotNetType == typeof(decimal))
			{
				return GetValueAsDecimal();
			}

			if (dotNetType == typeof(double))
			{
				return GetValueAsDouble();
			}

			if (boolTypes.Contains(dotNetType))
			{
				return GetValueAsBoolean();
			}

			if (dotNetType == typeof(string))
			{
				return GetValueAsString();
			}

			if (dotNetType == typeof(DateTime))
			{
				return GetValueAsDateTime();
			}

			if (dotNetType == typeof(TimeSpan))
			{
				return GetValueAsTimeSpan();
			}

			if (dotNetType == typeof(Guid))
			{
				return GetValueAsGuid();
			}

			if (dotNetType == typeof(byte[]))
			{
				if (this.dataType == VariantType.Integer)
				{
					byte[] result = new byte[8];
					// Convert.ToUInt64 throws OverflowException for a negative intValue, so only
					// non-negative integers produce bytes; 1 becomes 00 00 00 00 00 00 00 01.
					BinaryPrimitives.WriteUInt64BigEndian(result, Convert.ToUInt64(values.intValue));
					return result;
				}

				throw new InvalidOperationException($"Cannot convert variant type {DataType} to byte[8].");
			}

			throw UnknownDataTypeException(dotNetType.FullName.ToString());
		}

		public object Value(VariantType desiredType)
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			switch (desiredType)
			{
				case VariantType.Boolean:
					return GetValueAsBoolean();
				case VariantType.Date:
				case VariantType.DateTime:
					return GetValueAsDateTime();
				case VariantType.Decimal:
					return GetValueAsDecimal();
				case VariantType.Double:
					return GetValueAsDouble();
				case VariantType.Integer:
					return GetValueAsInteger();
				case VariantType.String:
					return GetValueAsString();
				case VariantType.Timespan:
					return GetValueAsTimeSpan();
				case VariantType.Guid:
					return GetValueAsGuid();
				default:
					throw UnknownDataTypeException(desiredType.ToString());
			}
		}

		/// <summary>
		/// Returns the variant in integer form
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public long GetValueAsInteger()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Integer)
			{
				return values.intValue;
			}
			switch (DataType)
			{
				case VariantType.Decimal:
					// Convert.ToInt64 rounds to the nearest even value rather than truncating: 2.5
					// becomes 2 and 3.5 becomes 4; values beyond long's range throw
					// OverflowException.
					return Convert.ToInt64(values.decimalValue);
				case VariantType.Double:
					return Convert.ToInt64(values.doubleValue);
				case VariantType.String:
					// Blank text reads as 0 and the words Yes/No/True/False or "1"/"0" read as 1
					// or 0 before numeric parsing is tried.
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return 0;
					}

					if (IsTrue(stringValue))
					{
						return 1;
					}

					if (IsFalse(stringValue))
					{
						return 0;
					}

					return Convert.ToInt64(stringValue);
				case VariantType.Date:
				case VariantType.DateTime:
					// Convert.ToInt64 of a DateTime throws InvalidCastException, as do the decimal
					// and double conversions of dates below.
					return Convert.ToInt64(values.dateValue);
				case VariantType.Boolean:
					return Convert.ToInt64(values.boolValue);
				case VariantType.Timespan:
					// Durations convert to whole milliseconds: 1.5 seconds becomes 1500.
					return Convert.ToInt64(values.timeSpanValue.TotalMilliseconds);
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		///  Returns the variant in decimal form
		///  Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public decimal GetValueAsDecimal()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Decimal)
			{
				return values.decimalValue;
			}
			switch (DataType)
			{
				case VariantType.Double:
					return Convert.ToDecimal(values.doubleValue);
				case VariantType.String:
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return 0;
					}

					if (IsTrue(stringValue))
					{
						return 1;
					}

					if (IsFalse(stringValue))
					{
						return 0;
					}

					return Convert.ToDecimal(stringValue);
				case VariantType.Integer:
					return Convert.ToDecimal(values.intValue);
				case VariantType.Date:
				case VariantType.DateTime:
					return Convert.ToDecimal(values.dateValue);
				case VariantType.Boolean:
					return Convert.ToDecimal(values.boolValue);
				case VariantType.Timespan:
					return Convert.ToDecimal(values.timeSpanValue.TotalMilliseconds);
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Returns the variant in double form
		/// Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public double GetValueAsDouble()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Double)
			{
				return values.doubleValue;
			}
			switch (DataType)
			{
				case VariantType.Decimal:
					return Convert.ToDouble(values.decimalValue);
				case VariantType.String:
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return 0.0;
					}

					if (IsTrue(stringValue))
					{
						return 1.0;
					}

					if (IsFalse(stringValue))
					{
						return 0.0;
					}

					return Convert.ToDouble(stringValue);
				case VariantType.Integer:
					return Convert.ToDouble(values.intValue);
				case VariantType.Date:
				case VariantType.DateTime:
					return Convert.ToDouble(values.dateValue);
				case VariantType.Boolean:
					return Convert.ToDouble(values.boolValue);
				case VariantType.Timespan:
					return values.timeSpanValue.TotalMilliseconds;
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Returns the variant in DateTime form
		/// Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public DateTime GetValueAsDateTime()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.DateTime || DataType == VariantType.Date)
			{
				return values.dateValue;
			}
			switch (DataType)
			{
				case VariantType.Decimal:
					// Convert.ToDateTime from a number throws InvalidCastException; only text and
					// date values convert.
					return Convert.ToDateTime(values.decimalValue);
				case VariantType.Double:
					return Convert.ToDateTime(values.doubleValue);
				case VariantType.String:
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return new DateTime();
					}
					// The current culture is tried first and en-US second, so "13/01/2024" can
					// parse under a day-first culture while "01/13/2024" still parses through the
					// fallback.
					if (false == DateTime.TryParse(stringValue, out var result))
					{
						CultureInfo enUS = CultureInfo.CreateSpecificCulture("en-US");
						DateTimeStyles styles = DateTimeStyles.None;

						if (false == DateTime.TryParse(stringValue, enUS, styles, out result))
						{
							throw new FormatException("DateTime is not in the expected format: " + stringValue);
						}
					}

					return result;
				case VariantType.Integer:
					return Convert.ToDateTime(values.intValue);
				case VariantType.Boolean:
					return Convert.ToDateTime(values.boolValue);
				case VariantType.Timespan:
					return Convert.ToDateTime(values.timeSpanValue.TotalMilliseconds);
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Returns the variant in TimeSpan form
		/// Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public TimeSpan GetValueAsTimeSpan()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Timespan)
			{
				return values.timeSpanValue;
			}
			switch (DataType)
			{
				case VariantType.Decimal:
					// Numbers are read as milliseconds, matching the Timespan-to-number
					// conversions above, so 1500 becomes 1.5 seconds.
					return TimeSpan.FromMilliseconds(Convert.ToDouble(values.decimalValue));
				case VariantType.Double:
					return TimeSpan.FromMilliseconds(values.doubleValue);
				case VariantType.String:
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return new TimeSpan();
					}
					if (false == TimeSpan.TryParse(stringValue, out var result))
					{
						CultureInfo enUS = CultureInfo.CreateSpecificCulture("en-US");

						if (!TimeSpan.TryParse(stringValue, enUS, out result))
						{
							throw new FormatException("DateTime is not in the expected format: " + stringValue);
						}
					}

					return result;
				case VariantType.Integer:
					return TimeSpan.FromMilliseconds(values.intValue);
				case VariantType.Boolean:
					return TimeSpan.FromMilliseconds(Convert.ToDouble(values.boolValue));
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Returns the variant in Guid type form
		/// Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public Guid GetValueAsGuid()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Guid)
			{
				return values.guidValue;
			}
			switch (DataType)
			{
				// Non-text, non-Guid values map to Guid.Empty instead of throwing.
				case VariantType.Decimal:
					return Guid.Empty;
				case VariantType.Double:
					return Guid.Empty;
				case VariantType.String:
					if (string.IsNullOrWhiteSpace(stringValue))
					{
						return new Guid();
					}
					if (false == Guid.TryParse(stringValue, out var result))
					{
						throw new FormatException("Guid is not in the expected format: " + stringValue);
					}

					return result;
				case VariantType.Integer:
					return Guid.Empty;
				case VariantType.Boolean:
					return Guid.Empty;
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Returns the variant in string form
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public string GetValueAsString()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			switch (DataType)
			{
				case VariantType.Decimal:
					// Numbers and dates format with the current culture, so the text, and what
					// parses back from it, depends on the thread culture.
					return values.decimalValue.ToString();
				case VariantType.Double:
					return values.doubleValue.ToString();
				case VariantType.Integer:
					return values.intValue.ToString();
				case VariantType.Boolean:
					// Booleans render as "Yes"/"No", which ConvertToBool, IsTrue and IsFalse all
					// read back.
					return values.boolValue ? "Yes" : "No";
				case VariantType.Date:
				case VariantType.DateTime:
					{
						// A date at exact midnight prints without its time part.
						if (values.dateValue.Hour == 0 &&
								values.dateValue.Minute == 0 &&
								values.dateValue.Second == 0 &&
								values.dateValue.Millisecond == 0)
						{
							return values.dateValue.ToShortDateString();
						}

						return values.dateValue.ToString();
					}
				case VariantType.Timespan:
					return values.timeSpanValue.ToString();
				case VariantType.Guid:
					return values.guidValue.ToString();
				default:
					// Unknown types, including Null, return stringValue, which is null.
					return this.stringValue;
			}
		}

		/// <summary>
		/// Returns the variant in bool form
		/// Throws if variant has error condition, or conversion could not be performed
		/// </summary>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		/// <exception cref="InvalidOperationException">Conversion could not be performed</exception>
		public bool GetValueAsBoolean()
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (DataType == VariantType.Boolean)
			{
				return values.boolValue;
			}
			switch (DataType)
			{
				case VariantType.Decimal:
					return Convert.ToBoolean(values.decimalValue);
				case VariantType.Double:
					return Convert.ToBoolean(values.doubleValue);
				case VariantType.String:
					return ConvertToBool(this.stringValue);
				case VariantType.Integer:
					return Convert.ToBoolean(values.intValue);
				case VariantType.Date:
				case VariantType.DateTime:
					// Convert.ToBoolean throws InvalidCastException for DateTime and Guid.
					return Convert.ToBoolean(values.dateValue);
				case VariantType.Timespan:
					return Convert.ToBoolean(values.timeSpanValue.TotalMilliseconds);
				case VariantType.Guid:
					return Convert.ToBoolean(values.guidValue);
				default:
					throw UnknownDataTypeException();
			}
		}

		/// <summary>
		/// Provides human readable version of this variant
		/// </summary>
		public override string ToString()
		{
			if (HasError)
			{
				return VariantErrorToString;
			}

			return GetValueAsString();
		}

		/// <summary>
		///  Attempt to convert the value of the variant into the requested variant type
		/// </summary>
		/// <param name="variantType">Requested variant type</param>
		/// <exception cref="InvalidOperationException">Variant has error condition</exception>
		public bool TryConvert(VariantType variantType, out object value)
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (variantType == VariantType.String)
			{
				value = GetValueAsString();
				return true;
			}
			else if (variantType == VariantType.Integer)
			{
				if (DataType == VariantType.Integer)
				{
					value = values.intValue;
					return true;
				}

				// Non-matching sources are converted through their display text, so Boolean true
				// becomes "Yes", which long.TryParse rejects, and this returns false.
				return TryParseInt(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Decimal)
			{
				if (DataType == VariantType.Decimal)
				{
					value = values.decimalValue;
					return true;
				}

				return TryParseDecimal(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Double)
			{
				if (DataType == VariantType.Double)
				{
					value = values.doubleValue;
					return true;
				}

				return TryParseDouble(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Boolean)
			{
				if (DataType == VariantType.Boolean)
				{
					value = values.boolValue;
					return true;
				}

				return TryParseBoolean(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Date || variantType == VariantType.DateTime)
			{
				if (DataType == VariantType.Date || DataType == VariantType.DateTime)
				{
					value = values.dateValue;
					return true;
				}

				return TryParseDateTime(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Timespan)
			{
				if (DataType == VariantType.Timespan)
				{
					value = values.timeSpanValue;
					return true;
				}

				return TryParseTimeSpan(GetValueAsString(), out value);
			}
			else if (variantType == VariantType.Guid)
			{
				if (DataType == VariantType.Guid)
				{
					value = values.guidValue;
					return true;
				}

				return TryParseGuid(GetValueAsString(), out value);
			}

			throw UnknownDataTypeException(variantType.ToString());
		}

		/// <summary>
		///  Attempt to convert the value of the variant into a native .net type
		/// </summary>
		/// <param name="dotNetType">Requested variant type</param>
		public bool TryConvert(Type dotNetType, out object value)
		{
			if (HasError)
			{
				throw VariantHasErrorException();
			}

			if (intTypes.Contains(dotNetType))
			{
				// Only long matches directly; int and short targets still receive a long, not a
				// narrowed value.
				if (dotNetType == typeof(long) && DataType == VariantType.Integer)
				{
					value = values.intValue;
					return true;
				}

				// Range is not checked against int or short, so the value may not fit the
				// requested type.
				return TryParseInt(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(decimal))
			{
				if (DataType == VariantType.Decimal)
				{
					value = values.decimalValue;
					return true;
				}

				return TryParseDecimal(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(double))
			{
				if (DataType == VariantType.Double)
				{
					value = values.doubleValue;
					return true;
				}

				return TryParseDouble(GetValueAsString(), out value);
			}
			else if (boolTypes.Contains(dotNetType))
			{
				// A byte target also receives a bool, not a byte.
				if (dotNetType == typeof(bool) && DataType == VariantType.Boolean)
				{
					value = values.boolValue;
					return true;
				}

				return TryParseBoolean(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(string))
			{
				if (DataType == VariantType.String)
				{
					value = stringValue;
					return true;
				}

				value = GetValueAsString();
				return true;
			}
			else if (dotNetType == typeof(DateTime))
			{
				if (DataType == VariantType.Date || DataType == VariantType.DateTime)
				{
					value = values.dateValue;
					return true;
				}

				return TryParseDateTime(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(TimeSpan))
			{
				if (DataType == VariantType.Timespan)
				{
					value = values.timeSpanValue;
					return true;
				}

				return TryParseTimeSpan(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(Guid))
			{
				if (DataType == VariantType.Guid)
				{
					value = values.guidValue;
					return true;
				}

				return TryParseGuid(GetValueAsString(), out value);
			}
			else if (dotNetType == typeof(byte[]))
			{
				if (this.dataType == VariantType.Integer)
				{
					var result = new byte[8];
					// Same big-endian layout as Value(Type); a negative intValue throws
					// OverflowException here instead of returning false.
					BinaryPrimitives.WriteUInt64BigEndian(result, Convert.ToUInt64(values.intValue));
					value = result;
					return true;
				}

				value = null;
				return false;
			}

			throw UnknownDataTypeException(dotNetType.FullName.ToString());
		}

		/// <summary>
		/// Compute the sum between a and b.
		/// If one argument is a double, or decimal, result is double/decimal.
		/// Otherwise result is an integer.
		/// </summary>
		/// <param name="a">Left hand side argument</param>
		/// <param name="b">Right hand side argument</param>
		public static Variant operator +(Variant a, Variant b)
		{
			// Arithmetic only takes Integer, Decimal and Double; error and Unknown variants are
			// not number types, so they yield InvalidTypesForOp and lose their original error
			// code.
			if (a.IsNumberType && b.IsNumberType)
			{
				try
				{
					// Double wins over Decimal, and Decimal over Integer: 1 + 2.5m is Decimal 3.5,
					// while 2.5m + 1.0 is Double 3.5.
					if (a.DataType == VariantType.Double || b.DataType == VariantType.Double)
					{
						double result = a.GetValueAsDouble() + b.GetValueAsDouble();
						return new Variant(result);
					}

					if (a.DataType == VariantType.Decimal || b.DataType == VariantType.Decimal)
					{
						decimal result = a.GetValueAsDecimal() + b.GetValueAsDecimal();
						return new Variant(result);
					}
					else
					{
						// Long addition runs unchecked unless the project enables overflow
						// checking, so in that case long.MaxValue + 1 wraps rather than reaching
						// the OutOfRange handler.
						long result = a.GetValueAsInteger() + b.GetValueAsInteger();
						return new Variant(result);
					}
				}
				catch (OverflowException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
				catch (NotFiniteNumberException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
			}

			return new Variant(ErrorCode.InvalidTypesForOp);
		}

		/// <summary>
		/// Compute the difference between a and b.
		/// If one argument is a double, or decimal, result is double/decimal.
		/// Otherwise result is an integer.
		/// </summary>
		/// <param name="a">Left hand side argument</param>
		/// <param name="b">Right hand side argument</param>
		public static Variant operator -(Variant a, Variant b)
		{
			if (a.IsNumberType && b.IsNumberType)
			{
				try
				{
					if (a.DataType == VariantType.Double || b.DataType == VariantType.Double)
					{
						double result = a.GetValueAsDouble() - b.GetValueAsDouble();
						return new Variant(result);
					}
					if (a.DataType == VariantType.Decimal || b.DataType == VariantType.Decimal)
					{
						decimal result = a.GetValueAsDecimal() - b.GetValueAsDecimal();
						return new Variant(result);
					}
					else
					{
						long result = a.GetValueAsInteger() - b.GetValueAsInteger();
						return new Variant(result);
					}
				}
				catch (OverflowException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
				catch (NotFiniteNumberException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
			}

			return new Variant(ErrorCode.InvalidTypesForOp);
		}

		/// <summary>
		/// Compute the division of a and b.
		/// If one argument is a double, or decimal, result is double/decimal.
		/// Otherwise result is an integer.
		/// </summary>
		/// <param name="a">Left hand side argument</param>
		/// <param name="b">Right hand side argument</param>
		public static Variant operator /(Variant a, Variant b)
		{
			if (a.IsNumberType && b.IsNumberType)
			{
				// The zero test runs before conversion so a zero divisor of any numeric type
				// returns DivideByZero instead of Infinity or NaN for doubles.
				if (b.IsZero)
				{
					return new Variant(ErrorCode.DivideByZero);
				}

				try
				{
					if (a.DataType == VariantType.Double || b.DataType == VariantType.Double)
					{
						double result = a.GetValueAsDouble() / b.GetValueAsDouble();
						return new Variant(result);
					}

					if (a.DataType == VariantType.Decimal || b.DataType == VariantType.Decimal)
					{
						decimal result = a.GetValueAsDecimal() / b.GetValueAsDecimal();
						return new Variant(result);
					}

					// Integer division truncates toward zero: 7 / 2 is 3 and -7 / 2 is -3.
					long resultL = a.GetValueAsInteger() / b.GetValueAsInteger();
					return new Variant(resultL);
				}
				catch (DivideByZeroException)
				{
					return new Variant(ErrorCode.DivideByZero);
				}
				catch (OverflowException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
				catch (NotFiniteNumberException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
			}

			return new Variant(ErrorCode.InvalidTypesForOp);
		}

		/// <summary>
		/// Compute the remainder of a divided by b
		/// If one argument is a double, or decimal, result is double/decimal of the remainder.
		/// Otherwise result is an integer
		/// </summary>
		/// <param name="a">Left hand side argument</param>
		/// <param name="b">Right hand side argument</param>
		public static Variant operator %(Variant a, Variant b)
		{
			if (a.IsNumberType && b.IsNumberType)
			{
				if (b.IsZero)
				{
					return new Variant(ErrorCode.DivideByZero);
				}

				try
				{
					if (a.DataType == VariantType.Double || b.DataType == VariantType.Double)
					{
						double result = a.GetValueAsDouble() % b.GetValueAsDouble();
						return new Variant(result);
					}

					if (a.DataType == VariantType.Decimal || b.DataType == VariantType.Decimal)
					{
						decimal result = a.GetValueAsDecimal() % b.GetValueAsDecimal();
						return new Variant(result);
					}
					else
					{
						// Remainder takes the sign of the dividend: -7 % 3 is -1.
						long result = a.GetValueAsInteger() % b.GetValueAsInteger();
						return new Variant(result);
					}
				}
				catch (DivideByZeroException)
				{
					return new Variant(ErrorCode.DivideByZero);
				}
				catch (OverflowException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
				catch (NotFiniteNumberException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
			}

			return new Variant(ErrorCode.InvalidTypesForOp);
		}

		/// <summary>
		/// Compute the multiplication of a and b.
		/// If one argument is a double, or decimal, result is double/decimal.
		/// Otherwise result is an integer.
		/// </summary>
		/// <param name="a">Left hand side argument</param>
		/// <param name="b">Right hand side argument</param>
		public static Variant operator *(Variant a, Variant b)
		{
			if (a.IsNumberType && b.IsNumberType)
			{
				try
				{
					if (a.DataType == VariantType.Double || b.DataType == VariantType.Double)
					{
						double result = a.GetValueAsDouble() * b.GetValueAsDouble();
						return new Variant(result);
					}

					if (a.DataType == VariantType.Decimal || b.DataType == VariantType.Decimal)
					{
						decimal result = a.GetValueAsDecimal() * b.GetValueAsDecimal();
						return new Variant(result);
					}
					else
					{
						// Long multiplication is unchecked in the default build, so overflow can
						// wrap silently.
						long result = a.GetValueAsInteger() * b.GetValueAsInteger();
						return new Variant(result);
					}
				}
				catch (OverflowException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
				catch (NotFiniteNumberException)
				{
					return new Variant(ErrorCode.OutOfRange);
				}
			}

			return new Variant(ErrorCode.InvalidTypesForOp);
		}

		/// <summary>
		/// Unknown (including Null and every error variant) sorts before everything else, and two
		/// Unknowns compare equal regardless of their error codes.
		/// </summary>
		public int CompareTo(Variant other)
		{
			if (DataType == VariantType.Unknown)
			{
				if (other.DataType == VariantType.Unknown)
				{
					return 0;
				}

				return -1;
			}

			if (other.DataType == VariantType.Unknown)
			{
				return 1;
			}

			// When only the right side is text, the string is parsed into this variant's type; if
			// parsing fails, both sides are compared as text.
			if (DataType != VariantType.String && other.DataType == VariantType.String)
			{
				var otherValue = other.GetValueAsString();

				switch (DataType)
				{
					case VariantType.Decimal:
						if (TryParseDecimal(otherValue, out var resultD))
						{
							return values.decimalValue.CompareTo(resultD);
						}
						break;
					case VariantType.Double:
						if (TryParseDouble(otherValue, out var resultF))
						{
							return values.doubleValue.CompareTo(resultF);
						}
						break;
					case VariantType.Integer:
						if (TryParseInt(otherValue, out var resultI))
						{
							return values.intValue.CompareTo(resultI);
						}
						break;
					case VariantType.Date:
					case VariantType.DateTime:
						if (TryParseDateTime(otherValue, out var resultT))
						{
							return values.dateValue.CompareTo(resultT);
						}
						break;
					case VariantType.Boolean:
						// These three cases convert the text directly and can throw
						// FormatException, which is not caught in this branch.
						return values.boolValue.CompareTo(other.GetValueAsBoolean());
					case VariantType.Timespan:
						return values.timeSpanValue.CompareTo(other.GetValueAsTimeSpan());
					case VariantType.Guid:
						return values.guidValue.CompareTo(other.GetValueAsGuid());
					default:
						throw UnknownDataTypeException();
				}

				return StringCompare(GetValueAsString(), otherValue);
			}

			// A FormatException from converting the other side drops to a text comparison; other
			// exceptions, such as overflow, propagate to the caller.
			try
			{
				switch (DataType)
				{
					case VariantType.Decimal:
						return values.decimalValue.CompareTo(other.GetValueAsDecimal());
					case VariantType.Double:
						return values.doubleValue.CompareTo(other.GetValueAsDouble());
					case VariantType.Integer:
						return values.intValue.CompareTo(other.GetValueAsInteger());
					case VariantType.Date:
					case VariantType.DateTime:
						return values.dateValue.CompareTo(other.GetValueAsDateTime());
					case VariantType.String:
						return StringCompare(stringValue, other.GetValueAsString());
					case VariantType.Boolean:
						return values.boolValue.CompareTo(other.GetValueAsBoolean());
					case VariantType.Timespan:
						return values.timeSpanValue.CompareTo(other.GetValueAsTimeSpan());
					case VariantType.Guid:
						return values.guidValue.CompareTo(other.GetValueAsGuid());
					default:
						throw UnknownDataTypeException();
				}
			}
			catch (FormatException)
			{
			}

			return StringCompare(GetValueAsString(), other.GetValueAsString());
		}

		/// <summary>
		/// Compare whether 'first' is less than 'second'
		/// </summary>
		public static bool operator <(Variant first, Variant second)
		{
			return first.CompareTo(second) < 0;
		}

		/// <summary>
		/// Compare whether 'first' is greater than 'second'
		/// </summary>
		public static bool operator >(Variant first, Variant second)
		{
			return first.CompareTo(second) > 0;
		}

		/// <summary>
		/// Compare whether 'first' is less than or equal to 'second'
		/// </summary>
		public static bool operator <=(Variant first, Variant second)
		{
			return first.CompareTo(second) <= 0;
		}

		/// <summary>
		/// Compare whether 'first' is greater than or equal to 'second'
		/// </summary>
		public static bool operator >=(Variant first, Variant second)
		{
			return first.CompareTo(second) >= 0;
		}

		/// <summary>
		/// Compare whether 'first' is equal to 'second'
		/// </summary>
		public static bool operator ==(Variant first, Variant second)
		{
			// Boxing makes two separate objects, so this reference check never succeeds for the
			// struct and the null checks below never fire; equality rests on CompareTo.
			if ((object)first == (object)second)
			{
				return true;
			}

			if ((object)first == null || (object)second == null)
			{
				return false;
			}

			return first.CompareTo(second) == 0;
		}

		/// <summary>
		/// Compare whether 'first' is not equal to 'second'
		/// </summary>
		public static bool operator !=(Variant first, Variant second)
		{
			return !(first == second);
		}

		public override bool Equals(object obj)
		{
			// Equality follows CompareTo, so values of different types can be equal, e.g. Integer
			// 5 and String "5".
			return obj is Variant other && CompareTo(other) == 0;
		}

		/// <summary>
		/// String hashes use the upper-cased text to match the case-insensitive string compare, but
		/// cross-type equal values such as Integer 5 and String "5" hash differently.
		/// </summary>
		public override int GetHashCode()
		{
			switch (DataType)
			{
				case VariantType.Decimal:
					return values.decimalValue.GetHashCode();
				case VariantType.Double:
					return values.doubleValue.GetHashCode();
				case VariantType.Integer:
					return values.intValue.GetHashCode();
				case VariantType.Date:
				case VariantType.DateTime:
					return values.dateValue.GetHashCode();
				case VariantType.String:
					{
						if (stringValue == null)
						{
							return 0;
						}

						return this.stringValue.ToUpperInvariant().GetHashCode();
					}
				case VariantType.Boolean:
					return values.boolValue.GetHashCode();
				case VariantType.Timespan:
					return values.timeSpanValue.GetHashCode();
				case VariantType.Guid:
					return values.guidValue.GetHashCode();
				// Unknown and error variants throw here, so Null cannot be used as a dictionary or
				// hash set key.
				default:
					throw UnknownDataTypeException();
			}
		}

		private void SetValue(object v)
		{
			if (v is int || v is short || v is long)
			{
				values.intValue = Convert.ToInt64(v);
				this.dataType = VariantType.Integer;
			}
			else if (v is decimal)
			{
				this.values.decimalValue = Convert.ToDecimal(v);
				this.dataType = VariantType.Decimal;
			}
			else if (v is double || v is float)
			{
				// A float widens to double, which can show extra digits: 0.1f becomes
				// 0.100000001490116.
				this.values.doubleValue = Convert.ToDouble(v);
				this.dataType = VariantType.Double;
			}
			else if (v is DateTime)
			{
				this.values.dateValue = Convert.ToDateTime(v);
				this.dataType = VariantType.DateTime;
			}
			else if (v is TimeSpan ts)
			{
				values.timeSpanValue = ts;
				this.dataType = VariantType.Timespan;
			}
			else if (v is Guid guid)
			{
				values.guidValue = guid;
				this.dataType = VariantType.Guid;
			}
			else if (v is bool || v is byte)
			{
				// Booleans and bytes go through their text: a byte reads true only when it is 1,
				// so 2 becomes false.
				values.boolValue = ConvertToBool(v.ToString());
				this.dataType = VariantType.Boolean;
			}
			else if (v is byte[] bytes && bytes.Length <= 8)
			{
				// Shorter arrays are zero-padded on the left. The unsigned read is reinterpreted as
				// signed, so an eight-byte array with a leading byte of 0x80 or more yields a
				// negative long.
				byte[] padded = new byte[8];
				Buffer.BlockCopy(bytes, 0, padded, 8 - bytes.Length, bytes.Length);
				this.values.intValue = (long)BinaryPrimitives.ReadUInt64BigEndian(padded);
				this.dataType = VariantType.Integer;
			}
			else if (v is Variant variant)
			{
				// Copying the whole union carries whichever member the source had set; the
				// separate timeSpanValue copy below writes the same bytes again.
				this.values = variant.values;
				this.stringValue = variant.stringValue;
				this.values.timeSpanValue = variant.values.timeSpanValue;
				this.dataType = variant.DataType;

			}
			else if (v == null || v == DBNull.Value)
			{
				this.dataType = VariantType.Unknown;
			}
			else
			{
				// Any other object becomes text via ToString, so enums and custom types are stored
				// as strings.
				this.stringValue = v.ToString();
				this.dataType = VariantType.String;
			}
		}

		private int StringCompare(string a, string b)
		{
			if (a == null)
			{
				if (b == null)
				{
					return 0;
				}

				return -1;
			}

			if (b == null)
			{
				return 1;
			}

			// The markers "<Null>" and "<Blank>" sort before all other text, and "<Null>" sorts
			// before "<Blank>"; they are matched case-sensitively, while ordinary text compares
			// ordinally and ignores case.
			if (string.Equals(a, "<Null>", StringComparison.Ordinal))
			{
				if (string.Equals(b, "<Null>", StringComparison.Ordinal))
				{
					return 0;
				}

				return -1;
			}

			if (string.Equals(b, "<Null>", StringComparison.Ordinal))
			{
				return 1;
			}

			if (string.Equals(a, "<Blank>", StringComparison.Ordinal))
			{
				if (string.Equals(b, "<Blank>", StringComparison.Ordinal))
				{
					return 0;
				}

				return -1;
			}

			if (string.Equals(b, "<Blank>", StringComparison.Ordinal))
			{
				return 1;
			}

			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		#region Error handling

		private Exception UnknownDataTypeException() => new InvalidOperationException($"Unknown data type: {DataType}");

		private Exception UnknownDataTypeException(string typeName) => new InvalidOperationException($"Unknown data type: {typeName}");

		private Exception VariantHasErrorException()
		{
			return new InvalidOperationException("Can't ask for the value of a Variant which has error condition " + error + ".");
		}
		#endregion Error handling

		private bool ConvertToBool(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			value = value.Trim();
			// Text that is neither "true"/"false" nor a recognised true word reads as false rather
			// than throwing.
			if (false == bool.TryParse(value, out bool result))
			{
				return IsTrue(value);
			}

			return result;
		}

		private bool IsTrue(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			return value == "1" || value.Equals("Yes", StringComparison.OrdinalIgnoreCase) || value.Equals("True", StringComparison.OrdinalIgnoreCase);
		}

		private bool IsFalse(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			return value == "0" || value.Equals("No", StringComparison.OrdinalIgnoreCase) || value.Equals("False", StringComparison.OrdinalIgnoreCase);
		}

		private static bool TryParseDateTime(string str, out object value)
		{
			bool success;
			// A null string counts as a successful parse that yields the type's default value; the
			// other TryParse helpers follow the same rule.
			if (str == null)
			{
				value = default(DateTime);
				success = true;
			}
			else
			{
				// Only the current culture is used here, unlike GetValueAsDateTime, which also
				// falls back to en-US.
				success = DateTime.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private static bool TryParseTimeSpan(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = default(TimeSpan);
				success = true;
			}
			else
			{
				success = TimeSpan.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private static bool TryParseGuid(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = default(Guid);
				success = true;
			}
			else
			{
				success = Guid.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private static bool TryParseBoolean(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = false;
				success = true;
			}
			else
			{
				str = str.Trim();
				success = bool.TryParse(str, out var z);
				value = z;
				if (!success)
				{
					// These words match those accepted by IsTrue and IsFalse, so both parsing
					// paths agree.
					if (str == "1" || str.Equals("Yes", StringComparison.OrdinalIgnoreCase) || str.Equals("True", StringComparison.OrdinalIgnoreCase))
					{
						value = true;
						success = true;
					}
					else if (str == "0" || str.Equals("No", StringComparison.OrdinalIgnoreCase) || str.Equals("False", StringComparison.OrdinalIgnoreCase))
					{
						value = false;
						success = true;
					}
				}
			}

			return success;
		}

		private static bool TryParseDouble(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = 0.0d;
				success = true;
			}
			else
			{
				success = double.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private static bool TryParseDecimal(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = decimal.Zero;
				success = true;
			}
			else
			{
				success = decimal.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private static bool TryParseInt(string str, out object value)
		{
			bool success;
			if (str == null)
			{
				value = 0L;
				success = true;
			}
			else
			{
				success = long.TryParse(str, out var result);
				value = result;
			}

			return success;
		}

		private enum ErrorCode
		{
			None,
			DivideByZero,
			OutOfRange,
			InvalidTypesForOp,
			InvalidArguments
		}

		/// <summary>
		/// All value fields overlap at offset 0, so writing one overwrites the others; only the
		/// member matching dataType holds a meaningful value, and every reader must check DataType
		/// before touching values.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		private struct ValuesUnion
		{
			[System.Runtime.InteropServices.FieldOffset(0)]
			public long intValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public decimal decimalValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public double doubleValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public bool boolValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public DateTime dateValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public TimeSpan timeSpanValue;

			[System.Runtime.InteropServices.FieldOffset(0)]
			public Guid guidValue;
		}
	}
}
