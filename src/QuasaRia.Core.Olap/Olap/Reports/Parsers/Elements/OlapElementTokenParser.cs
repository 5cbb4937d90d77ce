/*
 * Base parser that turns a single DSL token naming a dimension or member into a constant
 * expression holding the matching OLAP element. Parse takes the token, finds the element, runs the
 * rejection checks and then calls ExpressionFromOlapElement. Subclasses change the name
 * derivation, the lookup or the final expression through the virtual methods. Lookup tries the
 * caller-supplied calculated members, then calculated dimensions, and only then the report schema
 * or, when the parser was built from a spec, the report spec.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    public class OlapElementTokenParser<T> : ITokenParser<T> where T : Enum
    {
        /// <summary>
        /// Either this, or <see cref="reportSpec"/> must be set.
        /// </summary>
        protected OlapReport report;
        /// <summary>
        /// Either this, or <see cref="report"/> must be set.
        /// </summary>
        protected OlapReportSpec reportSpec;

        /// <summary>
        /// Optional; when null, the calculated-member step of the lookup is skipped.
        /// </summary>
        public IEnumerable<CalculatedMember> AvailableCalculatedMembers { get; set; }

        public IEnumerable<CalculatedDimension> AvailableCalculatedDimensions { get; set; }

        /// <summary>
        /// When true, members are rejected except constant variable members, which stay allowed.
        /// </summary>
        public bool AllowOnlyDimensionReferences { get; set; }

        public OlapElementTokenParser(OlapReport report)
        {
            Contract.RequiresNotNull(report, nameof(report));
            this.report = report;
        }

        public OlapElementTokenParser(OlapReportSpec reportSpec)
        {
            Contract.RequiresNotNull(reportSpec, nameof(reportSpec));
            this.reportSpec = reportSpec;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            Contract.RequiresNotNull(parser, nameof(parser));

            var olapToken = parser.DiscardToken();
            var olapElement = FindOlapElement(olapToken);

            if (olapElement == null)
            {
                // Reported positions add one to StartIndex, giving one-based positions: a token at
                // index 0 is reported at position 1.
                throw DslParser<T>.NewDslParserException(
                    $"Unrecognised dimension or member '{olapToken.Value}' at position {olapToken.StartIndex+1}.", olapToken);
            }
            if (AllowOnlyDimensionReferences && olapElement is Member && !(olapElement is ConstantVariableMember))
            {
                throw DslParser<T>.NewDslParserException(
                    $"Only dimensions can be referenced, not members such as '{olapToken.Value}' at position {olapToken.StartIndex+1}.", olapToken);
            }
            // These two checks run whatever AllowOnlyDimensionReferences says, since member set
            // variables and constant variable dimensions are never accepted by this parser.
            if(olapElement is MemberSetVariableMember)
            {
                throw DslParser<T>.NewDslParserException(
                    $"Member Set variables such as '{olapToken.Value}' at position {olapToken.StartIndex+1} " +
                    $"cannot be used in calculation expressions.", olapToken);
            }
            if(olapElement is ConstantVariableDimension)
            {
                throw DslParser<T>.NewDslParserException(
                    $"Constant variable dimensions such as '{olapToken.Value}' at position {olapToken.StartIndex+1} " +
                    $"cannot be used in calculation expressions, only the constant members within such dimensions can be used.", olapToken);
            }

            return ExpressionFromOlapElement(parser, olapElement, olapToken);
        }

        /// <summary>
        /// Subclasses that override this overload bypass the calculated-member and
        /// calculated-dimension lookup below unless they call it themselves.
        /// </summary>
        protected virtual OlapElement FindOlapElement(DslToken<T> olapToken)
        {
            var uniqueName = UniqueNameFromToken(olapToken);
            return FindOlapElement(uniqueName);
        }

        /// <summary>
        /// Computes the unique name from a calculation token. This can be different to the DSL token if 
        /// the token has special characters to support properties etc.
        /// </summary>
        protected virtual string UniqueNameFromToken(DslToken<T> olapToken)
        {
            return olapToken.Value;
        }

        /// <summary>
        /// Name matching against calculated elements ignores case (ordinal); matching in the schema
        /// or spec is left to their own FindOlapElement. The report field decides the source, so an
        /// instance built from a spec never touches a schema.
        /// </summary>
        protected OlapElement FindOlapElement(string uniqueName)
        {
            return 
                // Calculated members have priority, so that a calculated member can have the same unique name
                // as a real member.
                AvailableCalculatedMembers?.FirstOrDefault(
                    m => string.Equals(uniqueName, m.UniqueName, StringComparison.OrdinalIgnoreCase))  
                ?? AvailableCalculatedDimensions?.FirstOrDefault(
                    d => string.Equals(uniqueName, d.UniqueName, StringComparison.OrdinalIgnoreCase))
                ??  
                (report == null ?
                    reportSpec.FindOlapElement(uniqueName)
                    :
                    report.Schema.FindOlapElement(report.CubeUniqueName, uniqueName));
        }

        /// <summary>
        /// The default wraps the element as a constant; subclasses override it to validate the
        /// element first.
        /// </summary>
        protected virtual Expression ExpressionFromOlapElement(
            DslParser<T> parser, OlapElement olapElement, DslToken<T> olapToken)
        {
            return Expression.Constant(olapElement);
        }

        public static string RegexPattern = RegexSyntaxPatterns.AmbiguousDimensionOrMemberPattern;
    }
}
