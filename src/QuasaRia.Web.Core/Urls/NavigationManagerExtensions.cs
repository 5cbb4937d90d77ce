/*
 * Reads a typed value from the current page's query string; only int, string and decimal targets
 * are supported.
 */
using System.Diagnostics.CodeAnalysis;
using QuasaRia.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace QuasaRia.Web.Core.Urls;

public static class NavigationManagerExtensions
{
    /// <summary>
    /// Tries to retrieve the URL query string from the URI as a specific type.
    /// </summary>
    /// <param name="navManager">The Navigation Manager.</param>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public static bool TryGetQueryString<T>(this NavigationManager navManager, string key, [MaybeNullWhen(false)] out T value)
    {
        // Each key in the parsed query may carry several values.
        System.Collections.Generic.Dictionary<string, Microsoft.Extensions.Primitives.StringValues> queries = QueryHelpers.ParseQuery(navManager.ToAbsoluteUri(navManager.Uri).Query);

        if (queries.TryGetValue(key, out var val))
        {
            // A key that is present but cannot be parsed as T, or any other type T, falls through
            // to false with default; for example, ?page=abc read as int gives false.
            if (typeof(T) == typeof(int) && int.TryParse(val, out int intValue))
            {
                value = intValue.AsT<T>();
                return true;
            }

            if (typeof(T) == typeof(string))
            {
                // A repeated key joins its values with commas, so ?a=1&a=2 gives 1,2.
                value = val.ToString().AsT<T>(); ;
                return true;
            }

            if (typeof(T) == typeof(decimal) && decimal.TryParse(val, out decimal decimalValue))
            {
                value = decimalValue.AsT<T>();
                return true;
            }
        }

        value = default;
        return false;
    }
}
