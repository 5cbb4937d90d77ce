/*
 * Marks the data types a class handles. IsApplicable reads these marks, including those inherited
 * from base classes, to decide whether a class applies to a type, matching types exactly.
 */
namespace QuasaRia.Core.DataTypes
{
	using System;
	using System.Linq;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class HandlesDataTypeAttribute : Attribute
	{
		public Type DataType { get; set; }
		public bool Exclude { get; set; }

		public HandlesDataTypeAttribute(Type dataType, bool exclude = false)
		{
			this.DataType = dataType;
			this.Exclude = exclude;
		}

		public static bool IsApplicable(Type classType, Type desiredType)
		{
			var attributes = classType.GetCustomAttributes(typeof(HandlesDataTypeAttribute), true).OfType<HandlesDataTypeAttribute>();

			// No marks means the class applies to every type. All-include marks allow only the
			// listed types, so marks for string and int reject long. All-exclude marks allow all
			// but the listed types, and a mix of the two throws.
			if (!attributes.Any())
				return true;

			if (attributes.All(a => !a.Exclude))
			{
				foreach (var attr in attributes)
				{
					if (attr.DataType == desiredType && !attr.Exclude)
					{
						return true;
					}
				}
				return false;
			}

			if (attributes.All(a => a.Exclude))
			{
				foreach (var attr in attributes)
				{
					if (attr.DataType == desiredType && attr.Exclude)
					{
						return false;
					}
				}
				return true;
			}

			throw new InvalidOperationException("All instances of the HandlesDataTypeAttribute must have the same Exclude value. DataType: " + classType.Name);
		}
	}
}
