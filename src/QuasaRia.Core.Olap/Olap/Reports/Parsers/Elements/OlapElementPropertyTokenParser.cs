/*
 * Turns a keyword(argument) expression into an expression that yields a text description of a
 * dimension, a member or a selection. Parse drops the keyword and reads the argument through the
 * DslParser. A constant argument is described at once into a string constant. A typed non-constant
 * argument is wrapped in a call to one of the private instance methods found by reflection, so it
 * is described only when the expression runs. The wording comes from the protected descriptionType
 * field, which subclasses set, and is mapped to a CaptionType by the overridable
 * DescriptionTypeToCaptionType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Reports.Olap.Captions;

namespace QuasaRia.Core.Olap.Reports.Parsers.Elements
{
    /// <summary>
    /// Base parser for the description keywords. A subclass sets descriptionType either in Parse
    /// before calling base.Parse or in its constructor.
    /// </summary>
    public class OlapElementPropertyTokenParser<T>
        : ITokenParser<T>
        where T : System.Enum
    {
        protected T openParenthesisToken;
        protected T closeParenthesisToken;
        /// <summary>
        /// Read both at parse time (error text, member calls) and at evaluation time (dimension and
        /// list descriptions), through the parser instance captured in the expression.
        /// </summary>
        protected DescriptionType descriptionType;

        //Reflections to call methods within this class as part of the expression
        private static readonly MethodInfo DimensionOrVariableDescriptionMethod = typeof(OlapElementPropertyTokenParser<T>).GetMethod("DimensionOrVariableDescription", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// These three are looked up by name string with NonPublic and Instance flags, so renaming
        /// a target method leaves its field null and the matching Expression.Call below then fails.
        /// </summary>
        private static readonly MethodInfo MemberDescriptionMethod = typeof(OlapElementPropertyTokenParser<T>).GetMethod("MemberDescription", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo SingleDimensionSelectionTextMethod = typeof(OlapElementPropertyTokenParser<T>).GetMethod("SingleDimensionSelectionText", BindingFlags.Instance | BindingFlags.NonPublic);

        public OlapElementPropertyTokenParser(T openParenthesisToken, T closeParenthesisToken)
        {
            this.openParenthesisToken = openParenthesisToken;
            this.closeParenthesisToken = closeParenthesisToken;
        }

        public virtual Expression Parse(DslParser<T> parser)
        {
            Expression methodCallExpression = null;
            // The parser itself becomes a constant so that the compiled calls run on this same
            // object and see its descriptionType.
            Expression thisExpression = Expression.Constant(this);

            // Discard the Caption token
            parser.DiscardToken();

            // The argument is read only when an opening token follows the keyword; otherwise
            // nothing more is consumed and null is returned.
            if (parser.LookaheadFirst.Token.Equals(this.openParenthesisToken))
            {
                parser.DiscardToken(this.openParenthesisToken);

                // ParseNextToken may yield null, and that case falls through to the exception
                // below.
                Expression parsedExpression = parser.ParseNextToken();
                if (parsedExpression != null)
                {
                    if (parsedExpression is ConstantExpression constantExpression)
                    {
                        // The Parser is not sure what type the parameter should be so it
                        // tries to evaluate it as anything. When the expression is a
                        // constant, the type is different to some expectd types 
                        // e.g. Dimension instead of DimensionDynamicParameter so it's
                        // necessary to evaluate it here.

                        methodCallExpression = Expression.Constant(ParseAsConstant(constantExpression));
                    }
                    else if (typeof(Dimension).IsAssignableFrom(parsedExpression.Type))
                    {
                        // The dimension path passes no description type, so
                        // DimensionOrVariableDescription reads the field when the expression is
                        // evaluated.
                        methodCallExpression = Expression.Call(thisExpression, DimensionOrVariableDescriptionMethod, parsedExpression);
                    }
                    else if (typeof(Member).IsAssignableFrom(parsedExpression.Type))
                    {
                        // The member path fixes the description type as a constant at parse time.
                        methodCallExpression = Expression.Call(thisExpression, MemberDescriptionMethod, parsedExpression, Expression.Constant(this.descriptionType));
                    }
                    else if (typeof(SingleDimensionSelection).IsAssignableFrom(parsedExpression.Type))
                    {
                        methodCallExpression = Expression.Call(thisExpression, SingleDimensionSelectionTextMethod, parsedExpression);
                    }
                }

                // A missing argument throws here, and so does a non-constant argument that is not
                // a Dimension, Member or SingleDimensionSelection.
                if (methodCallExpression == null)
                {
                    throw new DslParserException("Unrecognised or no parameter passed to " + Enum.GetName(typeof(DescriptionType), this.descriptionType) + ".");
                }

                // The closing token must come straight after the single argument.
                parser.DiscardToken(this.closeParenthesisToken);
            }

            return methodCallExpression;
        }

        /// <summary>
        /// Tries the recognised kinds in turn, and a later check runs only while caption is still
        /// null or empty. The parsed flag separates a recognised value whose text is empty (for
        /// example an empty selection list, returned as "") from an unsupported value, which
        /// throws.
        /// </summary>
        private string ParseAsConstant(ConstantExpression constantExpression)
        {
            string caption = null;
            bool parsed = false;

            if (constantExpression.Value is Dimension)
            {
                caption = this.DimensionOrVariableDescription(constantExpression.Value as Dimension);
                parsed = true;
            }

            if (string.IsNullOrEmpty(caption))
            {
                if (constantExpression.Value is Member)
                {
                    caption = this.MemberDescription(constantExpression.Value as Member, this.descriptionType);
                    parsed = true;
                }
            }

            if (string.IsNullOrEmpty(caption))
            {
                var singleDimensionSelection = constantExpression.Value as SingleDimensionSelection;
                if (singleDimensionSelection != null)
                {
                    caption = this.SingleDimensionSelectionText(singleDimensionSelection);
                    parsed = true;
                }
            }

            if (string.IsNullOrEmpty(caption))
            {
                var olapItemList = constantExpression.Value as IEnumerable<OlapElement>;
                if (olapItemList != null)
                {
                    caption = this.OlapItemListText(olapItemList);
                    parsed = true;
                }
            }

            if (string.IsNullOrEmpty(caption))
            {
                var selectionList = constantExpression.Value as IEnumerable<SingleDimensionSelection>;
                if (selectionList != null)
                {
                    var selTexts = new List<string>();
                    selectionList.ForEach(s => selTexts.Add(SingleDimensionSelectionText(s)));
                    // Each selection is rendered on its own, so two selections come out as "A & B
                    // and Not C".
                    caption = string.Join(" and ", selTexts);
                    parsed = true;
                }
            }

            if (!parsed)
            {
                throw new DslParserException(
                string.Format("{0} does not take {1} as a parameter.",
                Enum.GetName(typeof(DescriptionType), this.descriptionType),
                constantExpression.Value));
            }

            return caption;
        }

        /// <summary>
        /// A RelatedMemberDimension is described through its VariableMember. If that gives null or
        /// empty text, the dimension's own description is used instead.
        /// </summary>
        private string DimensionOrVariableDescription(Dimension dimension)
        {
            string caption = null;
            if (dimension is RelatedMemberDimension)
            {
                caption = this.MemberDescription(((RelatedMemberDimension)dimension).VariableMember, this.descriptionType);
            }

            if (string.IsNullOrEmpty(caption))
            {
                caption = this.DimensionDescription(dimension, this.descriptionType);
            }

            return caption;
        }

        /// <summary>
        /// Derived classes can override this method to customise how member
        /// descriptions are presented
        /// </summary>
        /// <param name="member">Member used to return the 
        /// description</param>
        /// <param name="descriptionType">The description type (code, 
        /// caption etc...)</param>
        protected virtual string MemberDescription(Member member, DescriptionType descriptionType)
        {
            string caption = String.Empty;
            // For DimensionAndMemberCaptions the dimension caption comes before the member caption
            // with a space between, for example "Region" and "North" give "Region North".
            if (descriptionType == DescriptionType.DimensionAndMemberCaptions)
            {
                caption = member.Dimension.Description(CaptionType.Caption) + " " +
                    member.Description(CaptionType.Caption);
            }
            else
            {
                // Any other type goes through DescriptionTypeToCaptionType, which throws for types
                // that have no mapping.
                caption = member.Description(this.DescriptionTypeToCaptionType(descriptionType));
            }

            return caption;
        }

        private string DimensionDescription(Dimension dimension, DescriptionType descriptionType)
        {
            string caption = String.Empty;

            // A dimension has no member to pair with, so DimensionAndMemberCaptions is rejected
            // here; this includes a dimension met inside a list.
            if (descriptionType != DescriptionType.DimensionAndMemberCaptions)
            {
                caption = dimension.Description(this.DescriptionTypeToCaptionType(descriptionType));
            }
            else
            {
                throw new DslParserException("Cannot pass a dimension to DimensionAndMemberCaptions");
            }

            return caption;
        }

        private string OlapItemListText(IEnumerable<OlapElement> olapItemList)
        {
            // Whitespace dimensions are removed before counting so that separators fall only
            // between the items that are shown.
            var trimmedOlapItemList = olapItemList.Where(oil => !(oil is WhitespaceDimension)).ToList();

            StringBuilder memberListText = new StringBuilder();
            for (int i = 0; i < trimmedOlapItemList.Count(); i++)
            {
                if (trimmedOlapItemList[i] is Dimension dimension)
                {
                    memberListText.Append(this.DimensionDescription(dimension, this.descriptionType));
                }
                else if (trimmedOlapItemList[i] is Member member)
                {
                    DescriptionType descriptionTypeToShow = this.descriptionType;

                    // With DimensionAndMemberCaptions only the first item gets the dimension
                    // prefix and later members show just their caption, so the result reads
                    // "Region North, South & East".
                    if (i > 0 && this.descriptionType == DescriptionType.DimensionAndMemberCaptions)
                    {
                        descriptionTypeToShow = DescriptionType.Caption;
                    }

                    memberListText.Append(this.MemberDescription(member, descriptionTypeToShow));
                }

                // If this is not the end of the list, add the necessary list separators
                if (i != trimmedOlapItemList.Count() - 1)
                {
                    // If this is the last item then we want to insert an ampersand instead of a comma
                    // (e.g. A, B & C instead of "A, B, C" or "A & B")

                    if (i == trimmedOlapItemList.Count() - 2)
                    {
                        // Worked example for three items: i=0 adds ", ", i=1 (Count-2) adds " & ",
                        // and i=2 adds nothing, giving "A, B & C". Two items give "A & B", one
                        // gives "A", and an empty list gives "".
                        memberListText.Append(" & ");
                    }
                    else
                    {
                        memberListText.Append(", ");
                    }
                }
            }

            return memberListText.ToString();
        }

        private string SingleDimensionSelectionText(SingleDimensionSelection selection)
        {
            // A negated selection is prefixed with "Not ", for example "Not A & B".
            return (selection.Negate ? "Not " : string.Empty) + OlapItemListText(selection.SelectedMembers);
        }

        /// <summary>
        /// Derived classes can override this method to customise how the
        /// description type is presented. e.g. the <see cref="VariableCaptionTokenParser{T}"/>
        /// will implement VariableCaption as a CaptionType.CodeAndCaption
        /// </summary>
        /// <param name="descriptionType">The description type to convert
        ///</param>
        protected virtual CaptionType DescriptionTypeToCaptionType(DescriptionType descriptionType)
        {
            CaptionType captionType;
            // Only Code, Caption and CodeAndCaption map directly. VariableBaseTokenParser
            // overrides this method to map its two variable types as well.
            switch (descriptionType)
            {
                case DescriptionType.Code:
                    captionType = CaptionType.Code;
                    break;
                case DescriptionType.Caption:
                    captionType = CaptionType.Caption;
                    break;
                case DescriptionType.CodeAndCaption:
                    captionType = CaptionType.CodeAndCaption;
                    break;
                default:
                    // DimensionAndMemberCaptions lands here too, but MemberDescription handles
                    // that type before it ever calls this method.
                    throw new DslParserException("DescriptionType." + Enum.GetName(typeof(DescriptionType), descriptionType) + " does not have a corresponding CaptionType");
            }

            return captionType;
        }
    }
}
