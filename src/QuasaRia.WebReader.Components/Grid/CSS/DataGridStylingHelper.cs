using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Web.Core.Helpers;
using System.Text;

namespace QuasaRia.WebReader.Components.Grid.CSS;

// Note: These helper classes are specifically not the constants basesd on predefined CSS classes, since we want these
//   keys to be more generic. If we use the styles system then we can potentially have multiple instances of data grids,
//   and we'll have to have a mechanism to uniquely identify a data grid component when setting the custom styling
//   properties, which could get potentially ugly and error prone. 

// Also, the data grid that F 3 uses is the only grid we have so far. If we use another grid then these properties can
//   be reused.
public static class DataGridStylingHelper
{
    /// <summary>
    /// Applies and regular and state-based styles (Hover, Selected, etc.) to the table cell based on
    /// the conditional formatting system.
    /// </summary>
    /// <returns></returns>
    public static string GenerateReportFormatStylesCSS(IEnumerable<QuasaRia.WebReader.Components.CSS.WebFormatStyle> webFormatStylesToAdd)
    {
        // Each style is followed by a blank line, and a leading blank line is written first; an
        // empty input yields just a newline.
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine();

        foreach (var webFormatStyle in webFormatStylesToAdd)
        {
            stringBuilder.AppendLine(webFormatStyle.ToString());
            stringBuilder.AppendLine();
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns a list of key value pairs where the key is the name of the custom CSS property to set, and the
    /// value is the value to set. 
    /// </summary>
    /// <param name="reportFormatting"></param>
    /// <returns></returns>
    public static List<KeyValuePair<string, string>> CalculateCustomProperties(ReportFormatting reportFormatting)
    {
        // Every branch sets a value for each property it owns, so turning a setting off overwrites
        // a value left by an earlier call rather than leaving it in place.
        var customProperties = new List<KeyValuePair<string, string>>();

        if (reportFormatting.ShowAlternateRowColors)
        {
            var r = ColorHelper.ConvertFromHexToHtml(reportFormatting.AlternatingRowColor);
            customProperties.Add(KeyValuePair.Create("--fc-alternate-row-colour", r));
        }
        else
        {
            // "initial" resets the custom property, so no alternate row colour is applied.
            customProperties.Add(KeyValuePair.Create("--fc-alternate-row-colour", "initial"));
        }

        if (reportFormatting.ShowGridLines)
        {
            customProperties.Add(KeyValuePair.Create("--fc-border-width", "1px"));
            customProperties.Add(KeyValuePair.Create("--fc-border-style", "solid"));

            if (!string.IsNullOrEmpty(reportFormatting.GridLineColor))
            {
                var gridLineColor = ColorHelper.ConvertFromHexToHtml(reportFormatting.GridLineColor);
                customProperties.Add(KeyValuePair.Create("--fc-border-color", gridLineColor));
            }
            else
            {
                // Fallback border colour used when grid lines are on but no colour is configured.
                customProperties.Add(KeyValuePair.Create("--fc-border-color", "rgba(220,220,220)"));
            }
        }
        else
        {
            // With grid lines off only the style is set; width and colour keep whatever values
            // they already had, and "none" hides the border anyway.
            customProperties.Add(KeyValuePair.Create("--fc-border-style", "none"));
        }

        return customProperties;
    }
}
