/*
 * Holds the state for evaluating one calculation: decimal operand values, the source and injection
 * tuples, and the last error reported through IDslErrorReceiver. OperandKey builds the key strings
 * for members and tuples, ValueOperandAsDslDecimal reads numeric operands by those keys, and
 * MemberOperand turns a source tuple member into a typed DSL value.
 */
using QuasaRia.Core.DSLs;
using QuasaRia.Core.DSLs.DataTypes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Tuples;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace QuasaRia.Core.Olap.Reports.Calculations;

[DebuggerDisplay("Inject: {InjectionTuple} - Operands: {ValueOperands.Count}")]
public class CalculationContext : IDslErrorReceiver
{
    /// <summary>
    /// Keys compare case-insensitively under the invariant culture, so keys that differ only in
    /// letter case refer to one entry.
    /// </summary>
    public Dictionary<string, decimal> ValueOperands { get; private set; } = new Dictionary<string, decimal>(StringComparer.InvariantCultureIgnoreCase);
    public TypedOlapTuple<Member> InjectionTuple { get; set; }
    public TypedOlapTuple<Member> SourceTuple { get; set; }
    public DslError Error { get; set; }

    public static string OperandKey(Member member)
    {
        var key = member.UniqueName;

        if (member is DimensionMember dm)
        {
            // Dimension members are keyed by the dimension unique name, a dot, then the code value
            // run through EnsureSquareBrackets, not by the member's own unique name.
            key = string.Join(".", member.Dimension.UniqueName, dm.CodeValue.GetValueAsString().EnsureSquareBrackets());
        }
        else if (member is CalculationSyntaxMember csm)
        {
            key = csm.OperandKey;
        }

        return key;
    }

    public static string OperandKey(TypedOlapTuple<Member> tuple)
    {
        var builder = new StringBuilder();

        // Member keys are joined with no separator, in tuple order.
        foreach (var member in tuple)
            builder.Append(OperandKey(member));

        return builder.ToString();
    }

    public DslDecimal ValueOperandAsDslDecimal(string operandKey)
    {
        if (!this.ValueOperands.TryGetValue(operandKey, out var operandValue))
        {
            if (operandKey.Contains("|Subtotal"))
            {
                // Example: for "A|Subtotal.[x]" the cut at the last '[' gives the start
                // "A|Subtotal." and the end "[x]". The first stored key with both wins, and with
                // no match the default pair yields 0.
                var index = operandKey.LastIndexOf('[');
                var startsWith = operandKey.Substring(0, index);
                var endsWith = operandKey.Substring(index);
                operandValue = this.ValueOperands.FirstOrDefault(kvp => kvp.Key.StartsWith(startsWith) && kvp.Key.EndsWith(endsWith)).Value;
            }
            else
            {
                // Any other missing key reads as zero.
                operandValue = 0;
            }
        }

        return new DslDecimal(operandValue);
    }

    public IDslDataType MemberOperand(Dimension dimension)
    {
        Contracts.Contract.RequiresNotNull(dimension, nameof(dimension));

        IDslDataType dsl = null;

        // SourceTuple must be set before this call, and only the first member of the given
        // dimension counts.
        var member = this.SourceTuple.FirstOrDefault(m => m.Dimension == dimension);

        if (member == null || member is NullMember)
        {
            dsl = DslDataTypeHelper.VariantTypeToNullDslDataType(dimension.VariantType);
        }
        else if (member is EmptyStringMember)
        {
            dsl = DslString.Empty;
        }
        else
        {
            dsl = DslDataTypeHelper.VariantToDslDataType(dimension.VariantType, member.CodeValue);
        }

        return dsl;
    }

    public void SetDslError(DslError error)
    {
        this.Error = error;
    }
}
