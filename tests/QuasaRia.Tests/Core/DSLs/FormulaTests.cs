using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using QuasaRia.Core.Data;
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.BuiltInFunctions.Conditional;
using QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Arithmetic;
using QuasaRia.Core.DSLs.BuiltInFunctions.Operators.Comparisons;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Extensions;
using Xunit;

namespace QuasaRia.Tests.Core.DSLs
{
    // A small formula language joined as the calculation language joins 001's DSL: token enum
    // attributes, infix operators rewritten to calls, result handed to an IDslErrorReceiver.
    public enum FormulaToken
    {
        SequenceTerminator,
        Invalid,
        [Display(Name = "If")]
        [DslTokenMatch(@"\bIf\b", 3)]
        [DslParserMapping(typeof(IfTokenParser<FormulaToken>))]
        If,
        [Display(Name = "Division")]
        [DslTokenOperator]
        [DslTokenMatch(@"\/", 4)]
        [DslParserMapping(typeof(DivisionTokenParser<FormulaToken>))]
        Division,
        [Display(Name = "Greater Than Comparison")]
        [DslTokenOperator]
        [DslTokenMatch(@"\>", 6)]
        [DslParserMapping(typeof(GreaterThanTokenParser<FormulaToken>))]
        GreaterThan,
        [DslTokenMatch(@",", 4)] Comma,
        [DslTokenMatch(@"\(", 4)] OpenParenthesis,
        [DslTokenMatch(@"\)", 4)] CloseParenthesis,
        [DslTokenMatch(@"""(?:[^""]|"""")*""", 7)] Text,
        [DslTokenMatch(@"\d+(\.\d+)?", 7)] Number,
        [DslTokenMatch(@"\s+", 9)] Whitespace
    }

    public class FormulaContext : IDslErrorReceiver
    {
        public DslError Error { get; private set; }

        public void SetDslError(DslError error) => Error = error;
    }

    public class FormulaEvaluator : DslEvaluator<FormulaToken, FormulaContext, Variant>
    {
        public FormulaEvaluator()
        {
            tokenizer = new Tokenizer();
            parser = new Parser();
        }

        private class Tokenizer : DslTokenizer<FormulaToken>
        {
            public Tokenizer() : base(FormulaToken.SequenceTerminator, FormulaToken.Invalid) => AddTokenDefinitions();
        }

        private class Parser : DslParser<FormulaToken>
        {
            private static readonly FormulaToken[] stops = { FormulaToken.Division, FormulaToken.GreaterThan, FormulaToken.Comma };

            public Parser() : base(FormulaToken.SequenceTerminator, FormulaToken.Whitespace)
            {
                AddParser(FormulaToken.Number, DecimalConstantParser);
                AddParser(FormulaToken.Text, StringConstantParser);
                foreach (FormulaToken token in EnumExtensions.GetValues<FormulaToken>())
                {
                    var mapping = token.GetAttribute<DslParserMappingAttribute>();
                    if (mapping != null)
                    {
                        var tokenParser = (ITokenParser<FormulaToken>)Activator.CreateInstance(mapping.ParserType, FormulaToken.OpenParenthesis, FormulaToken.CloseParenthesis, FormulaToken.Comma);
                        AddParser(token, () => tokenParser.Parse(this));
                    }
                }
            }

            // "a > b" becomes "> ( a , b )".
            public override Expression Parse(IEnumerable<DslToken<FormulaToken>> tokens, ParameterExpression param)
            {
                var toks = tokens.Where(t => t.Token != FormulaToken.Whitespace).ToList();
                for (int i = 0; i < toks.Count; i++)
                {
                    var op = toks[i];
                    if (!op.IsOperator)
                        continue;
                    int start = DslTokenizer<FormulaToken>.FindStartOfOperand(toks, i, new[] { FormulaToken.Comma }, FormulaToken.OpenParenthesis, FormulaToken.CloseParenthesis);
                    toks.Insert(start, op);
                    toks.Insert(start + 1, new DslToken<FormulaToken>(FormulaToken.OpenParenthesis, "(", op));
                    i += 2;
                    toks[i] = new DslToken<FormulaToken>(FormulaToken.Comma, ",");
                    int end = DslTokenizer<FormulaToken>.FindEndOfOperand(toks, i + 1, stops, FormulaToken.OpenParenthesis, FormulaToken.CloseParenthesis, FormulaToken.SequenceTerminator);
                    toks.Insert(end, new DslToken<FormulaToken>(FormulaToken.CloseParenthesis, ")", op));
                }
                return base.Parse(toks, param);
            }

            protected override Expression CombineExpressions(List<Expression> expressions)
            {
                ResultType = expressions.Single().Type;
                var toVariant = typeof(DslDataTypeHelper).GetMethod(nameof(DslDataTypeHelper.DslDataTypeToVariant));
                return Expression.Call(toVariant, Expression.Convert(expressions.Single(), typeof(IDslDataType)), InputParameter);
            }
        }
    }

    public class FormulaTests
    {
        [Fact]
        public void IfWithComparisonPicksTheTrueBranch()
        {
            var evaluator = new FormulaEvaluator();
            evaluator.Compile(@"If(2 > 1, ""a"", ""b"")");

            var context = new FormulaContext();
            Assert.Equal("a", evaluator.Evaluate(context).GetValueAsString());
            Assert.Equal(typeof(DslString), evaluator.ResultType);
            Assert.Null(context.Error);
        }

        [Fact]
        public void DivideByZeroGivesItsDslError()
        {
            var evaluator = new FormulaEvaluator();
            evaluator.Compile("1 / 0");

            var context = new FormulaContext();
            Variant result = evaluator.Evaluate(context);

            Assert.True(result.HasErrorDivisionByZero);
            Assert.Equal(DslErrorCode.DivideByZero, context.Error.ErrorCode);
        }

        [Fact]
        public void UnknownTermIsAParseError()
        {
            var error = Assert.Throws<DslParserException>(() => new FormulaEvaluator().Compile("If(2 > 1, $, 3)"));
            Assert.Equal("If(2 > 1, $, 3)", error.Expression);
        }
    }
}
