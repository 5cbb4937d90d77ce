/*
 * Produces readable names for types: either the Description attribute declared on the type itself,
 * or the short type name with Int32 shown as Integer.
 */
namespace QuasaRia.Core.Extensions
{
	using System;
	using System.ComponentModel;
	using System.Linq;

	public static class TypeExtension
	{
		public static string GetClassDescription(this Type type)
		{
			string description = null;
			var descriptionAttribute = (DescriptionAttribute)type.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
			if (descriptionAttribute != null)
			{
				description = descriptionAttribute.Description;
			}
			return description;
		}

		public static string DisplayName(this Type type)
		{
			// Takes the text after the last dot of FullName, so "System.String" gives "String".
			string displayType = type.FullName.StringAfterLast(".");
			if (displayType == "Int32") displayType = "Integer";
			return displayType;
		}
	}
}
