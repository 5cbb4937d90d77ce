/*
 * Turns a report underline setting into a WPF TextDecorations value for binding. The setting comes
 * either from an UnderlineType passed in directly or from a cell view's combined format style.
 * Only the Single underline produces TextDecorations.Underline. Every other case returns null,
 * which leaves the text undecorated.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.UI.WPF.Helpers.Converters.Fonts
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class TextDecorationsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object textDecoration = null;
            UnderlineType underlineType = UnderlineType.None;
            if (value is Core.Olap.Reports.Formatting.Fonts.UnderlineType)
            {
                underlineType = (Core.Olap.Reports.Formatting.Fonts.UnderlineType)value;
            }
            else
            {
                var cell = value as BaseCellView;
                // The "== true" test makes null, or a value of another type, skip the lookup and
                // keep None.
                if (cell?.HasCombinedFormatStyle == true)
                {
                    underlineType = cell.CellFormats.CombinedFormatStyle.Font.UnderlineType;
                }
            }

            // Any other kind, DoubleAccounting included, leaves textDecoration null.
            if (underlineType == UnderlineType.Single)
            {
                textDecoration = TextDecorations.Underline;
            }

            return textDecoration;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
