/*
 * Maps a report font setting to a WPF FontStyle for binding. The bound value is either a cell
 * view, whose combined format style supplies the font style, or the core font style enum itself.
 * Only Italic and BoldItalic give FontStyles.Italic. Null, an unrelated type or any other style
 * gives FontStyles.Normal.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap.Results;
using FontStyle = System.Windows.FontStyle;

namespace QuasaRia.UI.WPF.Helpers.Converters.Fonts
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class FontStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FontStyle fontStyle = FontStyles.Normal;

            // Starts as Regular, so a cell without a combined format style, or any other input,
            // ends as Normal.
            var fontStyleType = Core.Olap.Reports.Formatting.Fonts.FontStyle.Regular;
            if (value is BaseCellView)
            {
                var cell = (BaseCellView)value;
                if (cell.HasCombinedFormatStyle)
                {
                    fontStyleType = cell.CellFormats.CombinedFormatStyle.Font.FontStyle;
                }
            }
            else if (value is Core.Olap.Reports.Formatting.Fonts.FontStyle)
            {
                fontStyleType = (Core.Olap.Reports.Formatting.Fonts.FontStyle)value;
            }

            // Boldness is ignored and BoldItalic adds only its italic part: BoldItalic gives
            // Italic, while Bold gives Normal.
            if (fontStyleType == Core.Olap.Reports.Formatting.Fonts.FontStyle.Italic || fontStyleType == Core.Olap.Reports.Formatting.Fonts.FontStyle.BoldItalic)
            {
                fontStyle = FontStyles.Italic;
            }

            return fontStyle;
        }

        /// <summary>
        /// Only one-way bindings work, since this always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
