using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using System;
using Border = QuasaRia.Core.Olap.Reports.Formatting.Borders.Border;

namespace QuasaRia.UI.WPF.Helpers.Converters.Borders
{
    /// <summary>
    /// Shared helpers of the border converters and the border view models.
    /// </summary>
    public static class BorderConverterUtils
    {
        /// <summary>
        /// Returns the segment of the border that the parameter (a <see cref="BorderIdentifier"/> or its name) picks, or null.
        /// </summary>
        public static BorderSegment GetBorderSegment(Border border, object parameter)
        {
            BorderIdentifier identifier;
            if (parameter is BorderIdentifier id)
            {
                identifier = id;
            }
            else if (parameter == null || !Enum.TryParse(parameter.ToString(), true, out identifier))
            {
                return null;
            }

            switch (identifier)
            {
                case BorderIdentifier.Left:
                    return border.LeftBorder;
                case BorderIdentifier.Top:
                    return border.TopBorder;
                case BorderIdentifier.Right:
                    return border.RightBorder;
                case BorderIdentifier.Bottom:
                    return border.BottomBorder;
                case BorderIdentifier.InsideHorizontal:
                    return border.InsideHorizontalBorder;
                case BorderIdentifier.InsideVertical:
                    return border.InsideVerticalBorder;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the stroke thickness in pixels drawn for a line weight.
        /// </summary>
        public static int StrokeThickness(BorderLineWeight lineWeight)
        {
            switch (lineWeight)
            {
                case BorderLineWeight.None:
                    return 0;
                case BorderLineWeight.Medium:
                    return 2;
                case BorderLineWeight.Thick:
                    return 3;
                default:
                    return 1;
            }
        }
    }
}
