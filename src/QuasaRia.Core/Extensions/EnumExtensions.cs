/*
 * Reflection helpers that read Description and Display attributes from enum members, falling back
 * to the member name, and map a description text back to its enum value.
 */
namespace QuasaRia.Core.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Linq;

	public static class EnumExtensions
	{
		/// <summary>
		/// Looks up the field named by value.ToString(). A combined flags value or an undefined
		/// number names no field, so the result is null.
		/// </summary>
		public static T GetAttribute<T>(this Enum value) where T : Attribute
		{
			var type = value.GetType();
			return (T)type.GetMember(value.ToString())
				.FirstOrDefault(m => m.DeclaringType == type)
				?.GetCustomAttributes(typeof(T), false)
				.FirstOrDefault();
		}

		public static string ToDescription(this Enum value)
		{
			var attr = GetAttribute<DescriptionAttribute>(value);
			return attr != null ? attr.Description : value.ToString();
		}

		public static string GetDisplayName(this Enum value)
		{
			var attr = GetAttribute<DisplayAttribute>(value);
			// Falls back to the member name only when the attribute is missing, not when the
			// attribute's Name is unset.
			return attr != null ? attr.Name : value.ToString();
		}

		public static IEnumerable<T> GetValues<T>() => Enum.GetValues(typeof(T)).Cast<T>();

		public static bool GetValueFromDescription<T>(string description, out T value) where T : Enum
		{
			var fields = typeof(T).GetFields();
			// The match is exact and case-sensitive, and the first matching field wins.
			var field = fields.FirstOrDefault(f => (Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute)) as DescriptionAttribute)?.Description == description);
			if (field != null)
			{
				value = (T)field.GetValue(null);
				return true;
			}
			value = default(T);
			return false;
		}

		public static string GetValueAsText(this Enum value) => Enum.GetName(value.GetType(), value);
	}
}
