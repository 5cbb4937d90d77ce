/*
 * Compiles the expressions of a calculated member or calculated dimension once, then evaluates
 * tuples against them. Either initialiser builds an ordered list of conditional expressions and
 * compiles each one into a CalculationExpression, stored in a map keyed by that expression.
 * Evaluate picks the first expression whose conditions match the source tuple and runs its
 * compiled form with the caller's context. One initialiser must run before either Evaluate
 * overload, because both fields stay null until then.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Reports.Calculations.Exceptions;
using QuasaRia.Core.Reports.Olap;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.Core.Olap.Reports.Calculations
{
    public class CalculationProcessor
    {
        /// <summary>
        /// Keyed by the value equality of ConditionalExpression, so two entries with the same text
        /// and the same conditions share one compiled expression.
        /// </summary>
        Dictionary<ConditionalExpression, CalculationExpression> expressionMap;
        List<ConditionalExpression> conditionalExpressions;

        public void Initialise(CalculatedMember calcMember, OlapReportSpec reportSpec)
        {
            Contract.RequiresNotNull(calcMember, "calcMember");

            conditionalExpressions = new List<ConditionalExpression>(calcMember.ConditionalCalculations);
            // The default expression goes last, so Evaluate picks any matching conditional
            // calculation ahead of it.
            conditionalExpressions.Add(calcMember.DefaultExpression);

            CompileExpressions(calcMember.UniqueName, reportSpec);
        }

        public void Initialize(CalculatedDimension calcDim, OlapReportSpec reportSpec)
        {
            Contract.RequiresNotNull(calcDim, "calcDim");
            Contract.RequiresNotNull(reportSpec, "reportSpec");

            conditionalExpressions = new List<ConditionalExpression>(calcDim.Expressions);
            CompileExpressions(calcDim.UniqueName, reportSpec);
        }

        public Variant Evaluate(CalculationContext calcContext, out CalculationError error)
        {
            Contract.RequiresNotNull(calcContext, "calcContext");

            Variant result = Variant.Null;
            error = null;

            // An entry with null Conditions matches every tuple, which lets the default expression
            // act as the fallback. If nothing matches, the result stays Variant.Null and error
            // stays null.
            var calcExp = conditionalExpressions.FirstOrDefault(cnd => cnd.Conditions == null || cnd.Hit(calcContext.SourceTuple));

            if (calcExp != null && expressionMap.TryGetValue(calcExp, out CalculationExpression exp))
            {
                // The compiled expression is reused across calls, so its context is assigned just
                // before each evaluation.
                exp.Context = calcContext;
                result = exp.Evaluate(out error);
            }

            return result;
        }

        public Variant Evaluate(CalculatedDimension calculatedDimension, Elements.Tuples.TypedOlapTuple<Elements.Members.Member> labelElements, out CalculationError error)
        {
            CalculationContext context = new CalculationContext();
            context.SourceTuple = labelElements;

            // Copy constant variables.
            foreach (Elements.Dimensions.Variables.ConstantVariableDimension constVarDim in calculatedDimension.DimensionDependencies.OfType<Elements.Dimensions.Variables.ConstantVariableDimension>().Where(d => d.VariantType.IsNumericType()))
            {
                foreach (Elements.Members.Variables.IVariableMember member in constVarDim.Members)
                {
                    // Only numeric constant variable dimensions are copied. Each member's value is
                    // converted to decimal and keyed by the member's unique name.
                    context.ValueOperands.Add(member.UniqueName, member.VariableValue.GetValueAsDecimal());
                }
            }

            return Evaluate(context, out error);
        }

        private void CompileExpressions(string calcUniqueName, OlapReportSpec reportSpec)
        {
            expressionMap = new Dictionary<ConditionalExpression, CalculationExpression>();

            // Process all expressions.
            foreach (ConditionalExpression conditionalExpression in conditionalExpressions)
            {
                CalculationExpression calcExp = new CalculationExpression(conditionalExpression.Expression);
                // The entry is stored before compiling, so a failed compile still leaves it in the
                // map. The wrapped exception then ends initialisation.
                expressionMap[conditionalExpression] = calcExp;

                try
                {
                    calcExp.Compile(reportSpec);

                }
                catch (Exception ex)
                {
                    throw new CalculationException($"Calculation {calcUniqueName} failed to compile with expression {conditionalExpression.Expression}.", ex);
                }

            }
        }
    }
}
