/*
 * Converts between VariantType values and CLR types, and classifies VariantType values. The
 * conversions are not inverses: several CLR types fold into one VariantType, and ToVariantType
 * never returns DateTime. Any type it doesn't list, including nullable forms such as int?, becomes
 * String.
 */
namespace QuasaRia.Core.Data
{
	using System;

	public static class VariantTypeExtensions
	{
		public static Type ToDotNetType(this VariantType variantType)
		{
			switch (variantType)
			{
				case VariantType.Boolean:
					return typeof(bool);

				case VariantType.Date:
					return typeof(DateTime);

				case VariantType.DateTime:
					return typeof(DateTime);

				case VariantType.Decimal:
					return typeof(decimal);

				case VariantType.Double:
					return typeof(double);

				case VariantType.Integer:
					// Integer maps to long, the widest of the integer types that ToVariantType
					// accepts.
					return typeof(long);

				case VariantType.String:
					return typeof(string);

				case VariantType.Timespan:
					return typeof(TimeSpan);

				case VariantType.Guid:
					return typeof(Guid);

				// Any VariantType without a case here throws, so a new enum member needs a case.
				default:
					throw new NotImplementedException($"Unknown data type: {variantType}.");
			}
		}

		public static bool IsNumericType(this VariantType variantType)
		{
			switch (variantType)
			{
				case VariantType.Decimal:
				case VariantType.Double:
				case VariantType.Integer:
					return true;

				default:
					return false;
			}
		}

		public static VariantType ToVariantType(this Type type)
		{
			if (type == typeof(int) || type == typeof(short) || type == typeof(long))
				return VariantType.Integer;

			if (type == typeof(decimal))
				return VariantType.Decimal;

			if (type == typeof(double) || type == typeof(float))
				return VariantType.Double;

			// DateTime maps to Date, so VariantType.DateTime gives typeof(DateTime), and
			// converting back gives Date. Likewise typeof(int) gives Integer, and converting back
			// gives typeof(long).
			if (type == typeof(DateTime))
				return VariantType.Date;

			if (type == typeof(bool) || type == typeof(byte))
				return VariantType.Boolean;

			if (type == typeof(string) || type == typeof(char))
				return VariantType.String;

			if (type == typeof(TimeSpan))
				return VariantType.Timespan;

			if (type == typeof(Guid))
				return VariantType.Guid;

			if (type == typeof(byte[]))
				return VariantType.Integer; // byte[] is treated as a sort of integer

			// If we don't match any, return String
			return VariantType.String;
		}

		public static bool HasDates(this VariantType variantType)
		{
			return (variantType == VariantType.Date || variantType == VariantType.DateTime);
		}
	}
}
