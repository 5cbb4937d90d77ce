/*
 * Turns a single-dimension selection into a short display string by dispatching on its runtime
 * type. GetExpression tests five concrete selection types in order and hands each one to a
 * matching private overload. Plain single-dimension selections go through ExpressionParser, the
 * variable kinds read a value from their dimension's variable member, and as-of-date selections
 * format their stored date.
 */
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using System;


namespace QuasaRia.WebReader.Components.Helpers
{
    /// <summary>
    /// Converts a selection (output from selector like MemberNavigatorSelector) to an expression for displaying.
    /// </summary>
    public class SelectionExpressionRenderer
    {
        public static string GetExpression(ISelectionHasSingleDimension selection)
        {
            if (selection is SingleDimensionSelection singleDimensionSelection)
            {
                return GetExpressionConcrete(singleDimensionSelection);
            }
            else if (selection is AsOfDateVariableSelection asOfDateVariableSelection)
            {
                return GetExpressionConcrete(asOfDateVariableSelection);
            }
            else if (selection is RelatedMemberVariableSelection relatedMemberVariableSelection)
            {
                return GetExpressionConcrete(relatedMemberVariableSelection);
            }
            else if (selection is BucketingFixedDateVariableSelection bucketingFixedDateVariableSelection)
            {
                return GetExpressionConcrete(bucketingFixedDateVariableSelection);
            }
            else if (selection is BOMPartVariableSelection bomPartVariableSelection)
            {
                return GetExpressionConcrete(bomPartVariableSelection);
            }
            else
            {
                // Any other implementation of ISelectionHasSingleDimension throws, with the
                // unmatched type's full name as the message. A null selection also fails here: no
                // pattern matches null, and GetType is then called on it.
                throw new NotImplementedException(selection.GetType().FullName);
            }
        }

        private static string GetExpressionConcrete(BOMPartVariableSelection bomPartVariableSelection)
        {
            // The dimension is cast to BOMPartVariableDimension, so a mismatched dimension throws
            // InvalidCastException. A missing variable member or part member yields an empty
            // string through the null-conditional chain.
            return ((BOMPartVariableDimension)bomPartVariableSelection.Dimension).VariableMember?.PartMember?.CodeValue.ToString() ?? "";
        }

        private static string GetExpressionConcrete(BucketingFixedDateVariableSelection selection)
        {
            // There are no null checks here, so the variable member must be present. Its code
            // value is shown as a date in the current culture's short date pattern ("d").
            return ((BucketingFixedDateVariableDimension)selection.Dimension).VariableMember.CodeValue.GetValueAsDateTime().ToString("d");
        }

        private static string GetExpressionConcrete(RelatedMemberVariableSelection relatedMemberVariableSelection)
        {
            return ((RelatedMemberDimension)relatedMemberVariableSelection.Dimension).VariableMember?.EffectiveMember?.CodeValue.ToString() ?? "";
        }

        private static string GetExpressionConcrete(AsOfDateVariableSelection asOfDateVariableSelection)
        {
            // Uses the same current-culture short date pattern as the bucketing case.
            return asOfDateVariableSelection.AsOfDateTime.ToString("d");
        }

        private static string GetExpressionConcrete(SingleDimensionSelection singleDimensionSelection)
        {
            return ExpressionParser.ToExpression(singleDimensionSelection);
        }
    }
}
