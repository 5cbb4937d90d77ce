/*
 * Builds unanchored regular-expression fragments for bracketed OLAP names from smaller patterns. A
 * dimension is one or two bracketed names, or "[Measures]" followed by up to two names. A member
 * is a dimension plus one name, or two members joined by ":".
 */
namespace QuasaRia.Core.Olap
{
    internal static class RegexSyntaxPatterns
    {
        public const string NamePattern = @"\[[^\[\]]+\]";
        public const string MeasuresAttributePrefix = @"\[Measures\]";
        /// <summary>
        /// Static fields are initialised in textual order, so each field must be declared after the
        /// fields it concatenates. A field read before its initializer has run is null and
        /// contributes nothing.
        /// </summary>
        public static string SimpleDimensionPattern = NamePattern + @"(\." + NamePattern + "){0,1}";
        public static string MeasuresDimensionPattern = MeasuresAttributePrefix + @"(\." + NamePattern + "){0,2}";
        public static string DimensionPattern = "(" + MeasuresDimensionPattern + "|" + SimpleDimensionPattern + ")";
        public static string SingleMemberPattern = DimensionPattern + @"\." + NamePattern;
        public static string RangeMemberPattern = SingleMemberPattern + ":" + SingleMemberPattern;

        public static string MemberPattern = "(" + SingleMemberPattern + "|" + RangeMemberPattern + ")";
        public static string AmbiguousDimensionOrMemberPattern = "(" + MemberPattern + "|" + DimensionPattern + ")";

        public static string DimensionValuePattern = DimensionPattern + @"\.Value";
        public static string AllSelectedInDimensionPattern = DimensionPattern + @"\.AllSelected";

        public static string MemberAndCrossDimPattern = "(" + MemberPattern + ")+";

    }
}
