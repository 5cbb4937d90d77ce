using System;
using System.Drawing;
using System.Text.RegularExpressions;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Helpers.Excel
{
    /// <summary>
    /// Converts Excel cell references into X, Y positions.
    /// a1 = (1, 1) etc.
    /// </summary>
    public static class ExcelCellReferenceConverter
    {
        /// <summary>
        /// Both coordinates are 1-based. X becomes bijective base-26 letters: (28, 3) gives "AB3"
        /// and (702, 1) gives "ZZ1".
        /// </summary>
        public static string ToExcelA1StyleReference(Point coordinates)
        {
            Contract.Requires<ArgumentOutOfRangeException>(coordinates.X >= 1, $"coordinates.X is {coordinates.X} but must be >= 1");
            Contract.Requires<ArgumentOutOfRangeException>(coordinates.Y >= 1, $"coordinates.Y is {coordinates.Y} but must be >= 1");

            int x = coordinates.X;
            string y = coordinates.Y.ToString();
            string columnLetters = string.Empty;

            while (x > 0)
            {
                columnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(x - 1) % 26] + columnLetters;
                // Subtracting 1 before the division keeps 26 as the single letter "Z" instead of
                // carrying into a second letter.
                x = (x - 1) / 26;
            }

            return columnLetters + y;
        }

        /// <summary>
        /// Converts an Excel cell reference back to a Point.
        /// </summary>
        /// <param name="cellReference">Cell reference (eg a1 or A1)</param>
        /// <returns>The point where X collates to the Excel column and Y collates to the row.</returns>
        public static Point FromExcelA1StyleReference(string cellReference)
        {
            Contract.RequiresNotNullOrEmpty(cellReference, nameof(cellReference));
            // After upper-casing and trimming, only letters followed by digits are accepted.
            // "$A$1" and "Sheet1!A1" throw ArgumentException.
            var regex = new Regex(@"^([A-Z]+)(\d+)$");

            var match = regex.Match(cellReference.ToUpper().Trim());
            if (!match.Success)
            {
                throw new ArgumentException("Invalid cell reference format.", nameof(cellReference));
            }

            string columnLetters = match.Groups[1].Value;
            string rowNumberString = match.Groups[2].Value;

            // Convert column letters to a number.
            int columnNumber = ConvertColumnLettersToNumber(columnLetters);

            int rowNumber = int.Parse(rowNumberString);

            return new Point(columnNumber, rowNumber);
        }

        private static int ConvertColumnLettersToNumber(string columnLetters)
        {
            int columnNumber = 0;

            foreach (char t in columnLetters)
            {
                columnNumber *= 26;
                // Each letter shifts the total by 26 and adds its 1-based position. For example,
                // "AB" = 1 × 26 + 2 = 28.
                columnNumber += (t - 'A') + 1;
            }

            return columnNumber;
        }
    }
}
