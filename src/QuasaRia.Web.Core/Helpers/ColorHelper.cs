using System.Globalization;

namespace QuasaRia.Web.Core.Helpers;

public static class ColorHelper
{
    /// <summary>
    /// Converts a report colour "#AARRGGBB" (or "#RRGGBB") to CSS: "#rrggbb" when opaque,
    /// otherwise "rgba(r,g,b,alpha)".
    /// </summary>
    public static string ConvertFromHexToHtml(string argbColor)
    {
        var hex = argbColor.TrimStart('#');
        var alpha = 255;
        if (hex.Length == 8)
        {
            alpha = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            hex = hex.Substring(2);
        }

        if (alpha == 255)
        {
            return "#" + hex.ToLowerInvariant();
        }

        var r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        var g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        var b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3:0.###})", r, g, b, alpha / 255.0);
    }
}
