/*
 * Turns a range token, two member names separated by a colon, into the unique name of a single
 * range member, and relies on the inherited Parse to look that name up and apply its checks. The
 * token must split into exactly two names from the same dimension. The result is that dimension's
 * unique name, a dot, and the bracketed name that RangeMember builds from the two members' names.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements.Members.Scoped.Ranges;
using QuasaRia.Core.Reports.Olap;
using System;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements.Members
{
    public class MemberRangeTokenParser<T> : OlapElementTokenParser<T> where T : Enum
    {
        public MemberRangeTokenParser(OlapReport report) : base(report)
        {
        }

        public MemberRangeTokenParser(OlapReportSpec reportSpec) :base(reportSpec)
        {
        }

        protected override string UniqueNameFromToken(DslToken<T> olapToken)
        {
            string name;
            var memberNames = RangeMember.SplitToUniqueNames(olapToken.Value);
            if(memberNames.Length == 2)
            {
                var startDimUniqueName = NameUtils.ToDimensionUniqueName(memberNames[0]);
                var endDimUniqueName = NameUtils.ToDimensionUniqueName(memberNames[1]);
                // Dimension unique names are compared with ordinal, case-sensitive string
                // equality, so both ends must yield the same text from ToDimensionUniqueName.
                if(startDimUniqueName == endDimUniqueName)
                {
                    var rangeMemberName = RangeMember.MemberNameFromCodes(
                        NameUtils.ToName(memberNames[0]), NameUtils.ToName(memberNames[1]));

                    name = $"{startDimUniqueName}.{NameUtils.EnsureSquareBrackets(rangeMemberName)}";
                }
                else
                {
                    throw DslParser<T>.NewDslParserException(
                        $"The dimension '{startDimUniqueName}' of the start member in the range expression does not match the dimension '{endDimUniqueName}' of the end member.",
                        olapToken);
                }
            }
            else
            {
                throw DslParser<T>.NewDslParserException(
                    $"The member range expression '{olapToken.Value}' does not contain exactly two members, separated by a colon.",
                    olapToken);
            }
            return name;
        }

        public static string RegexPattern = RegexSyntaxPatterns.RangeMemberPattern;
    }
}
