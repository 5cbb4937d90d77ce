/*
 * Holds the group names that calculation functions are sorted under, as constants visible only
 * inside this assembly; const text is copied into each place that uses it at build time.
 */
namespace QuasaRia.Core.Olap.Reports.Calculations
{
    internal static class CalculationTokenConstants
    {
        public const string GroupNameStringFunctions= "Text";
        public const string GroupNameNumericFunctions= "Number";
        public const string GroupNameDateFunctions= "Date";
        public const string GroupNameBooleanFunctions= "Logical";
        public const string GroupNameConversionFunctions= "Conversion";
        public const string GroupNameConditionalFunctions= "Conditional";
        public const string GroupNameVariableFunctions= "Variables";
    }
}
