/*
 * Turns a report cell, or a bare formatting font style, into a WPF font weight for bindings.
 * Convert takes the style from the cell's combined format when it has one, or uses the style value
 * directly. Bold and italic bold give bold; every other style gives normal.
 */
using System;
using System.Windows;
using System.Windows.Data;

using QuasaRia.Core.Olap.Reports.Formatting.Fonts;
using QuasaRia.Core.Reports.Olap.Results;
using FontWeight = System.Windows.FontWeight;

namespace QuasaRia.UI.WPF.Helpers.Converters.Fonts
{
    [ValueConversion(typeof(object), typeof(BaseCellView))]
    public class FontWeightConverter : IValueConverter
    {
        /// <summary>
        /// Any other input, null included, keeps the regular style and so returns normal weight.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FontWeight fontWeight = FontWeights.Normal;

            QuasaRia.Core.Olap.Reports.Formatting.Fonts.FontStyle fontStyleType = Core.Olap.Reports.Formatting.Fonts.FontStyle.Regular;
            // Reads the same font style as the italic converter, so the two together cover italic
            // bold.
            if (value is BaseCellView)
            {
                var cell = (BaseCellView)value;
                // The cell's formats are read only when a combined format exists; otherwise the
                // weight stays normal.
                if (cell.HasCombinedFormatStyle)
                {
                    fontStyleType = cell.CellFormats.CombinedFormatStyle.Font.FontStyle;
                }
            }
            else if (value is Core.Olap.Reports.Formatting.Fonts.FontStyle)
            {
                fontStyleType = (Core.Olap.Reports.Formatting.Fonts.FontStyle)value;
            }

            // Bold and italic bold both give bold weight; italic alone stays normal.
            if (fontStyleType == Core.Olap.Reports.Formatting.Fonts.FontStyle.Bold || fontStyleType == Core.Olap.Reports.Formatting.Fonts.FontStyle.BoldItalic)
            {
                // For example, a BoldItalic cell gets Bold here and Italic from the style
                // converter, so the text shows both.
                fontWeight = FontWeights.Bold;
            }

            return fontWeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
