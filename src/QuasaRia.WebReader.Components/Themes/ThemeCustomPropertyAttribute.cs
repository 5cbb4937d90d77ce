/*
 * Marks theme properties with the CSS custom property they feed and a display title, and reads
 * those marks back by reflection. BuildThemeCustomPropertyInfo walks an object's properties and
 * returns one entry per marked property, holding its PropertyInfo, its title, its CSS name and its
 * current string value.
 */
using QuasaRia.Core.Contracts;
using System.Reflection;

namespace QuasaRia.WebReader.Components.Themes;

[AttributeUsage(AttributeTargets.Property, Inherited = false)]
public class ThemeCustomPropertyAttribute : Attribute
{
    public string CssCustomPropertyName { get; }

    public string Title { get; }

    public ThemeCustomPropertyAttribute(string cssCustomPropertyName, string title)
    {
        CssCustomPropertyName = cssCustomPropertyName;
        Title = title;
    }

    public static IEnumerable<ThemeCustomPropertyInfo> BuildThemeCustomPropertyInfo<T>(T classWithAttributes)
    {
        Contract.RequiresNotNull(classWithAttributes, nameof(classWithAttributes));

        // Properties come from the compile-time type T, not the runtime type, so a derived object
        // passed as its base type lists only the base type's public properties.
        PropertyInfo[] properties = typeof(T).GetProperties();

        List<ThemeCustomPropertyInfo> themeCustomPropertyInfos = new();

        foreach (var classProperty in properties)
        {
            var themeCustomPropertyAttribute = classProperty.GetCustomAttribute<ThemeCustomPropertyAttribute>();

            if (themeCustomPropertyAttribute is not null)
            {
                string cssCustomPropertyName = themeCustomPropertyAttribute.CssCustomPropertyName;
                // Values that are null or are not strings become null through the as cast rather
                // than throwing.
                string? cssCustomPropertyValue = classProperty.GetValue(classWithAttributes) as string;
                
                ThemeCustomPropertyInfo tcpInfo = new()
                {
                    ClassPropertyInfo = classProperty,
                    Title = themeCustomPropertyAttribute.Title,
                    CssCustomPropertyName = cssCustomPropertyName,
                    CssCustomPropertyValue = cssCustomPropertyValue
                };

                themeCustomPropertyInfos.Add(tcpInfo);
            }
        }

        return themeCustomPropertyInfos;
    }
}

public class ThemeCustomPropertyInfo
{
    public PropertyInfo ClassPropertyInfo { get; set; } = default!;

    public string CssCustomPropertyName { get; set; } = default!;

    public string Title { get; set; } = default!;

    public string? CssCustomPropertyValue { get; set; }
}
