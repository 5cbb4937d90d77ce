/*
 * Compiles the tokens of a calculation expression into a LINQ expression tree whose input
 * parameter is a CalculationContext and whose value is a Variant. Parse rewrites the token list in
 * fixed stages before handing it to the base DslParser: whitespace is dropped, unary operators
 * become prefix calls, multiplication, division and remainder are wrapped in parentheses, every
 * remaining infix operator becomes a prefix call of the form op(lhs, rhs), and runs of adjacent
 * member references become a CrossDimensional call. The base parser then dispatches each token to
 * the parser registered for it in AddParsers. Parsers for OLAP element tokens are built per report
 * or report spec and share the dimension-only flag and calculated-member lists. OLAP element
 * results are replaced by value lookups on the context, and CombineExpressions requires a single
 * result and converts it to Variant.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Parsers.Elements;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Members;
using QuasaRia.Core.Olap.Reports.Parsers.Elements.Other;
using QuasaRia.Core.Reports.Olap;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    /// <summary>
    /// One instance holds per-report token parsers and mutable settings, so it is built for one
    /// report or report spec and configured before Parse is called.
    /// </summary>
    internal class CalculationParser : DslParser<CalculationToken>
    {
        private static readonly PropertyInfo dimensionUniqueNameProperty = typeof(Dimension).GetProperty("UniqueName");

        /// <summary>
        /// Resolved once by reflection; GetMethod yields null when no matching overload exists, and
        /// building a call with that null would fail only when an expression is compiled.
        /// </summary>
        private static readonly MethodInfo calculationContextMemberOperandMethod =
            typeof(CalculationContext).GetMethod("MemberOperand", new[] { typeof(Dimension) });

        private static readonly MethodInfo calculationContextValueOperandAsDslDecimalMethod =
            typeof(CalculationContext).GetMethod("ValueOperandAsDslDecimal", new[] { typeof(string) });

        /// <summary>
        /// The static OperandKey(Member) overload turns a member expression into the key that
        /// ValueOperandAsDslDecimal looks up.
        /// </summary>
        private static readonly MethodInfo calculationContextMemberOperandKeyMethod =
            typeof(CalculationContext).GetMethod("OperandKey", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(Member) }, null);

        /// <summary>
        /// The static OperandKey overload for member tuples, used by
        /// ValueExpressionForOlapMemberTuple in the same way as the Member overload.
        /// </summary>
        private static readonly MethodInfo calculationContextTupleOperandKeyMethod =
            typeof(CalculationContext).GetMethod("OperandKey", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(TypedOlapTuple<Member>) }, null);

        /// <summary>
        /// Converts any IDslDataType result to a Variant; CombineExpressions passes the context
        /// parameter as the error receiver.
        /// </summary>
        private static readonly MethodInfo dslDataTypeHelperDslDataTypeToVariantMethod =
            typeof(DslDataTypeHelper).GetMethod("DslDataTypeToVariant", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(IDslDataType), typeof(IDslErrorReceiver) }, null);

        private readonly ILogger<CalculationParser> logger = StaticLoggerFactory.CreateLogger<CalculationParser>();

        private bool allowOnlyDimensionReferences;

        /// <summary>
        /// Holds the parsers for tokens that need the report to resolve names; the constructors
        /// fill it and AddParsers registers lambdas that read from it, so both constructors must
        /// fill it before AddParsers runs.
        /// </summary>
        private readonly Dictionary<CalculationToken, ITokenParser<CalculationToken>> specialParsers =
            new Dictionary<CalculationToken, ITokenParser<CalculationToken>>();

        /// <summary>
        /// Computed on first use and shared by every instance, because the operator set depends
        /// only on the enum's attributes.
        /// </summary>
        private static readonly Lazy<CalculationToken[]> stopTokens =
            new Lazy<CalculationToken[]>(() => StopTokens());

        public bool AllowOnlyDimensionReferences
        {
            get { return allowOnlyDimensionReferences; }
            // The flag is copied into the four element parsers at the moment it is set; the date
            // parsers do not receive it.
            set
            {
                allowOnlyDimensionReferences = value;

                ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.FieldOrItemIdentifier])).AllowOnlyDimensionReferences = value;
                ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.MemberRange])).AllowOnlyDimensionReferences = value;
                ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.DimensionSelections])).AllowOnlyDimensionReferences = value;
                ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.DimensionValue])).AllowOnlyDimensionReferences = value;
            }
        }

        /// <summary>
        /// Builds parsers bound to a live report; the other report-based constructors chain here
        /// and then add calculated members or dimensions.
        /// </summary>
        public CalculationParser(OlapReport report) : base(CalculationToken.SequenceTerminator, CalculationToken.Whitespace)
        {
            specialParsers[CalculationToken.FieldOrItemIdentifier] = new OlapElementTokenParser<CalculationToken>(report);
            specialParsers[CalculationToken.MemberRange] = new MemberRangeTokenParser<CalculationToken>(report);
            specialParsers[CalculationToken.DimensionValue] = new DimensionValueTokenParser(report);
            specialParsers[CalculationToken.DimensionSelections] = new DimensionSelectionsTokenParser(report);
            specialParsers[CalculationToken.AsOfDate] = new AsOfDateTokenParser<CalculationToken>(
                CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, AsOfDateTokenParser<CalculationToken>.ReturnType.Date, report);
            specialParsers[CalculationToken.BucketingDate] = new BucketingDateTokenParser<CalculationToken>(
                CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, BucketingDateTokenParser<CalculationToken>.ReturnType.Date);

            AddParsers();
        }

        /// <summary>
        /// Calculated members become resolvable by both single identifiers and member ranges.
        /// </summary>
        public CalculationParser(OlapReport report, IEnumerable<CalculatedMember> calculatedMembers)
            : this(report)
        {
            ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.FieldOrItemIdentifier]))
                .AvailableCalculatedMembers = calculatedMembers;
            ((MemberRangeTokenParser<CalculationToken>)(specialParsers[CalculationToken.MemberRange]))
                .AvailableCalculatedMembers = calculatedMembers;
        }

        /// <summary>
        /// Only single identifiers can resolve calculated dimensions; the range parser is left
        /// unchanged.
        /// </summary>
        public CalculationParser(OlapReport report, IEnumerable<CalculatedDimension> calculatedDimensions)
            : this(report)
        {
            ((OlapElementTokenParser<CalculationToken>)(specialParsers[CalculationToken.FieldOrItemIdentifier]))
                .AvailableCalculatedDimensions = calculatedDimensions;
        }

        /// <summary>
        /// Same parser set as the report constructor but bound to a report spec; the
        /// calculated-member lists are not set on this path.
        /// </summary>
        public CalculationParser(OlapReportSpec reportSpec) : base(CalculationToken.SequenceTerminator, CalculationToken.Whitespace)
        {
            specialParsers[CalculationToken.FieldOrItemIdentifier] = new OlapElementTokenParser<CalculationToken>(reportSpec);
            specialParsers[CalculationToken.MemberRange] = new MemberRangeTokenParser<CalculationToken>(reportSpec);
            specialParsers[CalculationToken.DimensionValue] = new DimensionValueTokenParser(reportSpec);
            specialParsers[CalculationToken.DimensionSelections] = new DimensionSelectionsTokenParser(reportSpec);
            specialParsers[CalculationToken.AsOfDate] = new AsOfDateTokenParser<CalculationToken>(
                CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, AsOfDateTokenParser<CalculationToken>.ReturnType.Date, reportSpec);
            specialParsers[CalculationToken.BucketingDate] = new BucketingDateTokenParser<CalculationToken>(
                CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, BucketingDateTokenParser<CalculationToken>.ReturnType.Date);

            AddParsers();
        }

        /// <summary>
        /// The order of the rewriting stages matters: unary signs must be turned into calls before
        /// precedence and binary rewriting, so that a leading '-' is not taken as an infix operator
        /// with an empty left side, and precedence parentheses must exist before binary rewriting
        /// decides where each left operand starts.
        /// </summary>
        public override Expression Parse(IEnumerable<DslToken<CalculationToken>> tokens, ParameterExpression param)
        {
            Contract.RequiresNotNull(tokens, nameof(tokens));
            Contract.RequiresNotNull(tokens, nameof(param));

            logger.LogDebugOnly(() => "Parsing Tokens: " + string.Join(" ", tokens));

            // Removing whitespace first lets the later index arithmetic treat neighbouring tokens
            // as adjacent, for example two member references separated only by a space.
            var nonSpaceTokens = tokens.Where(t => t.Token != CalculationToken.Whitespace);

            logger.LogTraceOnly("Tokens without whitespace: {tokens}", () => string.Join(" ", nonSpaceTokens));

            var unaryOpTokens = TurnUnaryOperatorsIntoFunctions(nonSpaceTokens);

            logger.LogTraceOnly("Tokens with unary operators as functions: {tokens}", () => string.Join(" ", unaryOpTokens));

            var precTokens = ApplyOperatorPrecedence(unaryOpTokens);

            logger.LogTraceOnly("Tokens with precedence: {tokens}", () => string.Join(" ", precTokens));

            var binaryOpTokens = TurnBinaryOperatorsIntoFunctions(precTokens);

            logger.LogTraceOnly("Tokens with binary operators as functions: {tokens}", () => string.Join(" ", binaryOpTokens));

            var crossTokens = TurnCrossDimensionalIntoFunction(binaryOpTokens);

            logger.LogTraceOnly("Tokens with cross dim functions: {tokens}", () => string.Join(" ", crossTokens));

            // Square brackets survive to this point only when the tokenizer could not fold them
            // into a member reference, so they are rejected up front with a targeted message
            // instead of the generic invalid-term error.
            var unmatchedSquareBracket = crossTokens.FirstOrDefault(t => t.Token == CalculationToken.OpenSquareBracket || t.Token == CalculationToken.CloseSquareBracket);

            if (unmatchedSquareBracket != null)
            {
                // Make special error here to inform the user about the problem.
                throw NewDslParserException("A square bracket may be missing, or a member reference is not correctly specified (e.g. '[Year].[2024]').", unmatchedSquareBracket);
            }

            var result = base.Parse(crossTokens, param);

            logger.LogTraceOnly("Result Linq Expression: {result}", () => result.ToString());
            logger.LogTraceOnly("Result Data Type: {type}", () => this.ResultType.FullName);

            return result;
        }

        /// <summary>
        /// Any element the base parser produces, such as a member or a dimension, is replaced by
        /// the expression that reads its value from the context, so operators and functions receive
        /// values rather than elements.
        /// </summary>
        public override Expression ParseNextToken()
        {
            var result = base.ParseNextToken();

            if (result != null)
            {
                if (typeof(OlapElement).IsAssignableFrom(result.Type))
                {
                    result = ValueExpressionForOlapElement(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Passing false returns the element expression untouched, for parsers that need the member
        /// or dimension itself.
        /// </summary>
        public override Expression ParseNextToken(bool useValueForOlapElement)
        {
            if (!useValueForOlapElement)
            {
                return base.ParseNextToken();
            }

            return ParseNextToken();
        }

        /// <summary>
        /// A constant dimension becomes context.MemberOperand(dimension) converted to the DSL type
        /// matching the dimension's VariantType; any other element becomes
        /// context.ValueOperandAsDslDecimal(OperandKey(element)), so its expression type must fit
        /// the Member overload for Expression.Call to accept it.
        /// </summary>
        public Expression ValueExpressionForOlapElement(Expression olapElementExpression)
        {
            Expression result;

            if (typeof(Dimension).IsAssignableFrom(olapElementExpression.Type))
            {
                // See if this is a constant expression.
                ConstantExpression constExpression = olapElementExpression as ConstantExpression;

                if (constExpression != null)
                {
                    // OK, this is a constant expression
                    MethodCallExpression mcExpr = Expression.Call(inputParameter, calculationContextMemberOperandMethod, constExpression);

                    // Now determine the type
                    Type iType = DslDataTypeHelper.VariantTypeToDslDataType(((Dimension)constExpression.Value).VariantType);

                    result = Expression.Convert(mcExpr, iType);
                }
                else
                {
                    // A dimension known only at run time cannot be typed here, because the
                    // conversion target is taken from the constant's VariantType.
                    throw new DslParserException($"Can't determine the data type of the dimension represented by the expression '{olapElementExpression}'.");
                }
            }
            else
            {
                Expression urStrExpression = Expression.Call(calculationContextMemberOperandKeyMethod, olapElementExpression);

                result = Expression.Call(inputParameter, calculationContextValueOperandAsDslDecimalMethod, urStrExpression);
            }

            return result;
        }

        /// <summary>
        /// Tuples always read as DSL decimals, through the tuple overload of OperandKey.
        /// </summary>
        public Expression ValueExpressionForOlapMemberTuple(Expression olapMemberTupleExpression)
        {
            Expression urStrExpression = Expression.Call(calculationContextTupleOperandKeyMethod, olapMemberTupleExpression);

            return Expression.Call(inputParameter, calculationContextValueOperandAsDslDecimalMethod, urStrExpression);
        }

        /// <summary>
        /// The fixed registrations cover literals, punctuation and report-bound tokens; the loop
        /// below then adds a parser for each token marked with DslParserMappingAttribute.
        /// </summary>
        private void AddParsers()
        {
            // A null result tells the caller there is nothing more to parse at the end of the
            // sequence.
            AddParser(CalculationToken.SequenceTerminator, () => null);
            AddParser(CalculationToken.InvalidToken, UnexpectedTokenParser);
            AddParser(CalculationToken.Text, StringConstantParser);
            AddParser(CalculationToken.Decimal, DecimalConstantParser);
            AddParser(CalculationToken.Whitespace, WhitespaceParser);
            AddParser(CalculationToken.True, TrueParser);
            AddParser(CalculationToken.False, FalseParser);
            AddParser(CalculationToken.NullString, NullStringParser);
            AddParser(CalculationToken.NullDecimal, NullDecimalParser);
            AddParser(CalculationToken.NullDate, NullDateParser);
            AddParser(CalculationToken.NullBoolean, NullBooleanParser);
            AddParser(CalculationToken.OpenParenthesis, OpenParenthesisParser);
            AddParser(CalculationToken.CloseParenthesis, CloseParenthesisParser);
            AddParser(CalculationToken.Comma, CommaParser);
            // Brackets reaching the parser are errors; normally Parse rejects them before this
            // point.
            AddParser(CalculationToken.OpenSquareBracket, UnexpectedTokenParser);
            AddParser(CalculationToken.CloseSquareBracket, UnexpectedTokenParser);
            AddParser(CalculationToken.FieldOrItemIdentifier, () => specialParsers[CalculationToken.FieldOrItemIdentifier].Parse(this));
            AddParser(CalculationToken.MemberRange, () => specialParsers[CalculationToken.MemberRange].Parse(this));
            AddParser(CalculationToken.DimensionValue, () => specialParsers[CalculationToken.DimensionValue].Parse(this));
            AddParser(CalculationToken.DimensionSelections, () => specialParsers[CalculationToken.DimensionSelections].Parse(this));
            AddParser(CalculationToken.AsOfDate, () => specialParsers[CalculationToken.AsOfDate].Parse(this));
            AddParser(CalculationToken.BucketingDate, () => specialParsers[CalculationToken.BucketingDate].Parse(this));

            foreach (CalculationToken token in EnumExtensions.GetValues<CalculationToken>())
            {
                DslParserMappingAttribute attrib = token.GetAttribute<DslParserMappingAttribute>();

                if (attrib != null)
                {
                    // The mapped parser type must have a constructor taking the open, close and
                    // comma tokens, otherwise Activator.CreateInstance throws while the parser is
                    // being built.
                    ITokenParser<CalculationToken> parser = (ITokenParser<CalculationToken>)Activator.CreateInstance(attrib.ParserType,
                        CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, CalculationToken.Comma);

                    // parser is declared inside the loop body, so each lambda captures its own
                    // instance rather than the last one created.
                    AddParser(token, () => parser.Parse(this));
                }
            }
        }

        private Expression UnexpectedTokenParser()
        {
            DslToken<CalculationToken> token = DiscardToken();

            // StartIndex is zero-based, so one is added to report a position that counts from 1.
            string message = $"The term '{token.Value}' at position {token.StartIndex + 1} is not valid.";

            if (token.Value.StartsWith("\""))
            {
                message += " It looks like you may have an unmatched double quotation mark.";
            }

            throw NewDslParserException(message, token);
        }

        /// <summary>
        /// Returning null lets callers such as OpenParenthesisParser skip the token without
        /// treating it as a result.
        /// </summary>
        private Expression WhitespaceParser()
        {
            DiscardToken();
            return null;
        }

        private Expression TrueParser()
        {
            // The constant is created before the token is discarded; every literal parser consumes
            // exactly one token.
            var result = Expression.Constant(DslBoolean.True);
            DiscardToken();
            return result;
        }

        private Expression FalseParser()
        {
            var result = Expression.Constant(DslBoolean.False);
            DiscardToken();
            return result;
        }

        private Expression NullStringParser()
        {
            var result = Expression.Constant(DslString.Null);
            DiscardToken();
            return result;
        }

        private Expression NullDecimalParser()
        {
            var result = Expression.Constant(DslDecimal.Null);
            DiscardToken();
            return result;
        }

        private Expression NullDateParser()
        {
            var result = Expression.Constant(DslDateTime.Null);
            DiscardToken();
            return result;
        }

        private Expression NullBooleanParser()
        {
            var result = Expression.Constant(DslBoolean.Null);
            DiscardToken();
            return result;
        }

        /// <summary>
        /// Wrapping an expression in parentheses yields that single inner expression; the
        /// parentheses add no node to the tree.
        /// </summary>
        private Expression OpenParenthesisParser()
        {
            Expression result = null;
            DslToken<CalculationToken> tknOpenParenthesis = DiscardToken();

            // The loop parses inner tokens until the matching ')'. A second expression inside the
            // same parentheses is reported as an error.
            while (LookaheadFirst.Token != CalculationToken.CloseParenthesis)
            {
                Expression next = ParseNextToken();

                if (result != null && next != null)
                {
                    throw NewDslParserException($"The parentheses at position {tknOpenParenthesis.StartIndex + 1} contain more than one result, and it is not clear how to combine them. Are you missing a 'plus' sign?", tknOpenParenthesis);
                }

                // Null results, such as from whitespace, keep the earlier result instead of
                // clearing it.
                result = next ?? result;

                if (LookaheadFirst.Token == CalculationToken.SequenceTerminator)
                {
                    throw NewDslParserException($"The open parenthesis at position {tknOpenParenthesis.StartIndex + 1} does not have a matching close parenthesis.", tknOpenParenthesis);
                }
            }

            // For '()' the loop never runs, so result stays null and the position reported is that
            // of the close parenthesis.
            if (result == null)
            {
                throw NewDslParserException($"Empty parentheses found in the expression at position {LookaheadFirst.StartIndex + 1} .", LookaheadFirst);
            }

            // Consumes the matching ')', which the loop only looked at.
            DiscardToken();

            return result;
        }

        /// <summary>
        /// Reached only when a ')' is met where an operand was expected. A ')' inserted by the
        /// rewriting stages carries the operator token as its ReferenceToken, so hitting one here
        /// is reported as that operator having no right operand.
        /// </summary>
        private Expression CloseParenthesisParser()
        {
            DslToken<CalculationToken> token = DiscardToken();

            var refToken = token.ReferenceToken;

            if (refToken != null)
            {
                throw NewDslParserException($"The {refToken.Token.GetDisplayName()} operator '{refToken.Value}' at position {refToken.StartIndex + 1} is missing a right operand.", refToken);
            }
            else
            {
                throw NewDslParserException($"The close parenthesis at position {token.StartIndex + 1} was not expected. Are you missing a parameter?", token);
            }
        }

        private Expression CommaParser()
        {
            DslToken<CalculationToken> token = DiscardToken();

            throw NewDslParserException($"The comma at position {token.StartIndex + 1} was not expected. Are you missing a parameter?", token);
        }

        /// <summary>
        /// Example: for a + b * c, the '*' has its left operand starting at b and its right operand
        /// ending after c, and the token before b is '+', so '(' is inserted before b and ')' after
        /// c, giving a + (b * c). This makes '*', '/' and '%' bind before the binary rewriting that
        /// follows.
        /// </summary>
        private IEnumerable<DslToken<CalculationToken>> ApplyOperatorPrecedence(IEnumerable<DslToken<CalculationToken>> tokens)
        {
            var toks = tokens.ToList();
            CalculationToken[] tokensToPrecede = { CalculationToken.Multiplication, CalculationToken.Division, CalculationToken.Remainder };

            for (int i = 0; i != toks.Count; i++)
            {
                var tok = toks[i];

                if (tokensToPrecede.Contains(tok.Token))
                {
                    // lhsIdx equal to i means there is no left operand, in which case nothing is
                    // inserted.
                    int lhsIdx = DslTokenizer<CalculationToken>.FindStartOfOperand(toks, i, stopTokens.Value, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis);

                    if (lhsIdx < i)
                    {
                        int rhsIdx = DslTokenizer<CalculationToken>.FindEndOfOperand(toks, i + 1, stopTokens.Value, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, CalculationToken.SequenceTerminator);

                        CalculationToken precedingToken = lhsIdx > 0 ? toks[lhsIdx - 1].Token : CalculationToken.InvalidToken;
                        CalculationToken endToken = toks[rhsIdx].Token;

                        // A product already enclosed by '(' and ')' is left alone, so repeated
                        // parentheses are not stacked.
                        if (precedingToken != CalculationToken.OpenParenthesis || endToken != CalculationToken.CloseParenthesis)
                        {
                            // Parentheses are skipped when the product already spans from the
                            // first token up to the final token.
                            if (lhsIdx != 0 || rhsIdx != toks.Count - 1)
                            {
                                toks.Insert(lhsIdx, new DslToken<CalculationToken>(CalculationToken.OpenParenthesis, "(", tok));
                                // The insertion before the operator shifts the operator and the
                                // right operand's end one place right, so both indices are bumped
                                // before the ')' goes in.
                                i++;
                                rhsIdx++;
                                toks.Insert(rhsIdx, new DslToken<CalculationToken>(CalculationToken.CloseParenthesis, ")", tok));
                            }
                        }
                    }
                }
            }

            return toks;
        }

        /// <summary>
        /// Example: - 5 becomes ( - ( 5 ) ). An outer '(' is inserted before the sign and a '('
        /// after it, then two ')' after the operand, so the sign reads as a prefix call with one
        /// argument wrapped in its own group.
        /// </summary>
        private IEnumerable<DslToken<CalculationToken>> TurnUnaryOperatorsIntoFunctions(IEnumerable<DslToken<CalculationToken>> tokens)
        {
            var toks = tokens.ToList();
            CalculationToken[] signTokens = { CalculationToken.Addition, CalculationToken.Subtraction };

            int i = 0;

            while (i != toks.Count)
            {
                var thisTok = toks[i];

                if (thisTok.IsOperator)
                {
                    int idxStart = DslTokenizer<CalculationToken>.FindStartOfOperand(toks, i, stopTokens.Value, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis);

                    if (idxStart == i)
                    {
                        // This is a unary operator, so there is nothing to the left of it.
                        toks.Insert(i, new DslToken<CalculationToken>(CalculationToken.OpenParenthesis, "(", thisTok)); // add '(' before the operator
                        i++;
                        // After the first insertion i points at the sign, so i + 1 is the slot
                        // directly after it.
                        toks.Insert(i + 1, new DslToken<CalculationToken>(CalculationToken.OpenParenthesis, "(", thisTok)); // add '(' right after
                        i++;

                        // Move past the sign tokens, left to right
                        int secondIdx = i + 1;

                        // Consecutive signs such as '- - 5' are skipped so the operand end is
                        // searched from the first non-sign token; each skipped sign is met again
                        // later in the loop, finds nothing to its left, and is wrapped the same
                        // way.
                        while (signTokens.Contains(toks[secondIdx].Token))
                        {
                            secondIdx++;
                        }

                        int endIdx = DslTokenizer<CalculationToken>.FindEndOfOperand(toks, secondIdx, stopTokens.Value, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, CalculationToken.SequenceTerminator);

                        toks.Insert(endIdx, new DslToken<CalculationToken>(CalculationToken.CloseParenthesis, ")", thisTok));
                        // Both ')' are inserted at the same index, so they sit side by side and
                        // close the inner and the outer group.
                        toks.Insert(endIdx, new DslToken<CalculationToken>(CalculationToken.CloseParenthesis, ")", thisTok));
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }

            return toks;
        }

        /// <summary>
        /// Example: a + b becomes + ( a , b ): a copy of the operator and '(' go in front of the
        /// left operand, the original operator becomes ',', and ')' follows the right operand.
        /// </summary>
        private IEnumerable<DslToken<CalculationToken>> TurnBinaryOperatorsIntoFunctions(IEnumerable<DslToken<CalculationToken>> tokens)
        {
            var toks = tokens.ToList();

            int i = 0;

            while (i != toks.Count)
            {
                var thisTok = toks[i];

                if (thisTok.IsOperator)
                {
                    // Only ',' stops the leftward search, so a left operand reaches back over
                    // earlier operators and already rewritten calls; a + b - c thus becomes - ( +
                    // ( a , b ) , c ), which evaluates left to right.
                    int idxStart = DslTokenizer<CalculationToken>.FindStartOfOperand(toks, i, new[] { CalculationToken.Comma }, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis);

                    // A prefix operator created by the unary stage has nothing to its left inside
                    // its group, so it is skipped here.
                    if (idxStart < i)
                    {
                        toks.Insert(idxStart, thisTok);
                        toks.Insert(idxStart + 1, new DslToken<CalculationToken>(CalculationToken.OpenParenthesis, "(", thisTok));
                        // After the two insertions the original operator sits two places further
                        // right; i is moved onto it before it is replaced by the comma.
                        i += 2;
                        toks[i] = new DslToken<CalculationToken>(CalculationToken.Comma, ",");

                        int endIdx = DslTokenizer<CalculationToken>.FindEndOfOperand(toks, i + 1, stopTokens.Value, CalculationToken.OpenParenthesis, CalculationToken.CloseParenthesis, CalculationToken.SequenceTerminator);

                        toks.Insert(endIdx, new DslToken<CalculationToken>(CalculationToken.CloseParenthesis, ")", thisTok));
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }

            return toks;
        }

        /// <summary>
        /// Every token type carrying DslTokenOperatorAttribute, plus the comma, ends an operand
        /// when the rewriting stages scan for operand boundaries.
        /// </summary>
        private static CalculationToken[] StopTokens()
        {
            return ((CalculationToken[])Enum.GetValues(typeof(CalculationToken)))
                .Where(token => token.GetAttribute<DslTokenOperatorAttribute>() != null).Concat(new[] { CalculationToken.Comma }).ToArray();
        }

        /// <summary>
        /// Example: three adjacent member references A B C followed by '+' become CrossDimensional
        /// ( A , B , C ) '+'. The new token's span runs from A's start to C's end, so error
        /// positions cover the whole group.
        /// </summary>
        private IEnumerable<DslToken<CalculationToken>> TurnCrossDimensionalIntoFunction(IEnumerable<DslToken<CalculationToken>> tokens)
        {
            var newTokens = new List<DslToken<CalculationToken>>();

            CalculationToken[] operablesTokens = { CalculationToken.FieldOrItemIdentifier, CalculationToken.MemberRange };
            var enumer = tokens.GetEnumerator();

            if (enumer.MoveNext())
            {
                DslToken<CalculationToken> tok = enumer.Current;

                while (enumer.MoveNext())
                {
                    DslToken<CalculationToken> lookahead = enumer.Current;

                    // tok is the pending token not yet written out; only when it and the next
                    // token are both identifiers or ranges does a cross-dimensional group start.
                    if (operablesTokens.Contains(tok.Token) && operablesTokens.Contains(lookahead.Token))
                    {
                        DslToken<CalculationToken> xDim = new DslToken<CalculationToken>(CalculationToken.CrossDimensional, tok.Value + lookahead.Value,
                            tok.StartIndex, lookahead.EndIndex);
                        newTokens.Add(xDim);
                        newTokens.Add(new DslToken<CalculationToken>(CalculationToken.OpenParenthesis, "(", xDim));
                        newTokens.Add(tok);
                        newTokens.Add(new DslToken<CalculationToken>(CalculationToken.Comma, ",", xDim));
                        newTokens.Add(lookahead);
                        tok = lookahead;

                        bool hadEnd = false;

                        while (!hadEnd && enumer.MoveNext())
                        {
                            lookahead = enumer.Current;

                            if (operablesTokens.Contains(lookahead.Token))
                            {
                                newTokens.Add(new DslToken<CalculationToken>(CalculationToken.Comma, ",", xDim));
                                newTokens.Add(lookahead);
                                // The span is widened in place on the token already added, since
                                // DslToken is a reference that the list shares.
                                xDim.EndIndex = lookahead.EndIndex;
                            }
                            else
                            {
                                // The first token after the run is not written here; it becomes
                                // the pending tok so the outer loop handles it, including starting
                                // a new group.
                                hadEnd = true;
                            }

                            tok = lookahead;
                        }

                        newTokens.Add(new DslToken<CalculationToken>(CalculationToken.CloseParenthesis, ")", xDim));
                    }
                    else
                    {
                        newTokens.Add(tok);
                        tok = lookahead;
                    }
                }

                // Writes the last pending token once the input runs out.
                newTokens.Add(tok);
            }

            return newTokens;
        }

        /// <summary>
        /// Expression tokens outside any call produce one expression each, so more than one means
        /// operands sit side by side with no operator, and that is rejected.
        /// </summary>
        protected override Expression CombineExpressions(List<Expression> expressions)
        {
            Expression result = null;

            if (expressions.Any())
            {
                if (expressions.Count > 1)
                {
                    throw new DslParserException("The calculation expression produces more than one result, and it is not clear how to combine them. Are you missing a 'plus' sign?");
                }

                result = expressions.First();
                this.ResultType = result.Type;

                if (typeof(OlapElement).IsAssignableFrom(result.Type))
                {
                    BinaryExpression namedBinaryExpression = result as BinaryExpression;
                    // A result that is an element constant, or a binary expression with one on its
                    // left, reports the source data type of its dimension, or of the member's
                    // dimension, as the ResultType.
                    ConstantExpression namedConstantExpression = (namedBinaryExpression != null ? namedBinaryExpression.Left : result) as ConstantExpression;

                    if (namedConstantExpression != null)
                    {
                        OlapElement element = (OlapElement)namedConstantExpression.Value;
                        Member member = element as Member;
                        Dimension dimension = member != null ? member.Dimension : (Dimension)element;

                        ResultType = dimension.DataSourceDataType;
                    }

                    // The element is then replaced by its value lookup, so the final type check
                    // below sees a value type.
                    result = ValueExpressionForOlapElement(result);
                }

                if (result.Type != typeof(Variant))
                {
                    if (typeof(IDslDataType).IsAssignableFrom(result.Type))
                    {
                        // The cast to IDslDataType selects the helper overload; the context
                        // parameter is passed as the error receiver.
                        UnaryExpression newExpr = Expression.Convert(result, typeof(IDslDataType));
                        result = Expression.Call(
                            dslDataTypeHelperDslDataTypeToVariantMethod, newExpr, inputParameter);
                    }
                    else
                    {
                        // Other result types need a Variant constructor taking exactly that type,
                        // otherwise the calculation is rejected.
                        ConstructorInfo cInf = typeof(Variant).GetConstructor(new[] { result.Type });

                        if (cInf == null)
                        {
                            throw new DslParserException("Cannot convert the result of the calculation expression from "
                                + result.Type.FullName + " to Variant.");
                        }

                        result = Expression.New(cInf, result);
                    }
                }
            }

            return result;
        }
    }
}
