/*
 * Checks and converts colour codes written as '#' plus hex digit pairs, the first pair being
 * alpha. The OLE and HTML conversions both go through ToColor, so every conversion expects the
 * eight-digit form.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace QuasaRia.Core.Olap.Reports.Formatting
{
    public class ColorCodes
    {
        private static readonly string startOfStringAnchor = "^";
        private static readonly string literalOctothorpe = "#";
        private static readonly string nonCapturingGroup = "?:";
        private static readonly string hexDigits = "[0-9a-fA-F]";
        private static readonly string repetitions = "{4}";
        private static readonly string repeatOnceOrTwice = "{1,2}";
        private static readonly string endOfStringAnchor = "$";
        /// <summary>
        /// Builds ^#(?:[0-9a-fA-F]{4}){1,2}$, which is '#' then one or two runs of four hex digits
        /// in either case. Four- and eight-digit codes pass; six digits or a missing '#' fail.
        /// </summary>
        private static readonly string colorCodeRegex = startOfStringAnchor + literalOctothorpe + "(" + nonCapturingGroup + hexDigits + repetitions + ")" + repeatOnceOrTwice + endOfStringAnchor;
        private static readonly Regex validateArgbRegex = new Regex(colorCodeRegex, RegexOptions.Compiled);

        /// <summary>
        /// Each constant is written as alpha, red, green and blue pairs, the order ToColor reads
        /// them in; Transparent's 00 alpha makes it fully see-through.
        /// </summary>
        public const string Transparent = "#00FFFFFF";
        public const string Black = "#FF000000";
        public const string White = "#FFFFFFFF";
        public const string Red = "#FFFF0000";
        public const string IndianRed = "#FFCD5C5C";
        public const string Firebrick = "#FFB22222";
        public const string LightGrey = "#FFD3D3D3";
        public const string LightGoldenrodYellow = "#FFFAFAD2";
        public const string LightBlue = "#FFADD8E6";
        public const string WhiteSmoke = "#FFF5F5F5";
        public const string Gainsboro = "#FFDCDCDC";
        

        public static bool ValidateArgbColorCode(string colorCode)
        {
            return validateArgbRegex.IsMatch(colorCode);
        }

        public static Color ToColor(string argbColor)
        {
            // Reads the pairs at offsets 1, 3, 5 and 7 and passes them to FromArgb as alpha, red,
            // green and blue. For example, '#80FF0000' gives alpha 128, red 255, green 0 and blue
            // 0. A shorter string throws from Substring.
            int r = Int32.Parse(argbColor.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
            int a = Int32.Parse(argbColor.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            int b = Int32.Parse(argbColor.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
            int g = Int32.Parse(argbColor.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(r, a, b, g);
        }

        public static int ToOleColor(string argbColor)
        {
            return ColorTranslator.ToOle(ToColor(argbColor));
        }

        public static string ToHtmlColor(string argbColor)
        {
            Color color = ToColor(argbColor);
            // Alpha is dropped, so '#80FF0000' becomes '#FF0000'.
            return String.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
