/*
 * Represents a three-state DSL logical value (true, false or null) that can instead carry a
 * DslError, and converts decimals, strings and Variants into it. Errors flow through every logical
 * operator and comparison: DslDataTypeHelper.CheckForError picks the first operand error and wraps
 * it in a new DslBoolean, so an error beats any value. And, Or and Xor skip null operands, and
 * only an input with no values yields Null. Comparison operators return DslBoolean rather than
 * bool, and ordering treats errors like null, placing them before false and true.
 */
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using System;
using System.Diagnostics;
using System.Linq;

namespace QuasaRia.Core.DSLs.DataTypes
{
  /// <summary>
  /// Nullable boolean state.
  /// </summary>
  [DebuggerDisplay("{DebuggerDisplay,nq}")]
  public readonly struct DslBoolean :
    IEquatable<DslBoolean>,
    IComparable<DslBoolean>,
    IDslDataType
  {
    /// <summary>
    /// A null value with a null error is the DSL null state; every error-state instance built here
    /// also has a null value.
    /// </summary>
    private readonly bool? value;
    private readonly DslError error;

    // We need a copy of the class constructor static context for the linq expressions that reference
    // static field initializers.  This c# issue was raised, but Microsoft dismissed it as not being a bug.
    // https://developercommunity.visualstudio.com/content/problem/205668/missing-class-constructor-call-when-referenced-fro.html
    private static readonly DslBoolean nullValue = default;

    /// <summary>
    /// The default struct, with no value and no error, is the null state.
    /// </summary>
    public static DslBoolean Null => nullValue; // Note: nullable bool value.
    public static DslBoolean True { get; } = new DslBoolean(true);
    public static DslBoolean False { get; } = new DslBoolean(false);

    public bool? Value => value;
    /// <summary>
    /// This is false for both the null and the error states, not only for a false value.
    /// </summary>
    public bool IsTrue => HasValue && value.Value;
    public object DynamicValue => value;
    /// <summary>
    /// The error is checked too, so an instance built with an error never reports a value.
    /// </summary>
    public bool HasValue => value.HasValue && !HasError;
    public DslError Error => error;
    /// <summary>
    /// A null error maps to None, so default and value-built instances report no error.
    /// </summary>
    public DslErrorCode ErrorCode => error?.ErrorCode ?? DslErrorCode.None;
    public bool HasError => ErrorCode != DslErrorCode.None;
    public bool HasErrorDivideByZero => ErrorCode == DslErrorCode.DivideByZero;
    public bool HasErrorOutOfRange => ErrorCode == DslErrorCode.OutOfRange;
    public bool HasErrorInvalidTypesForOperation => ErrorCode == DslErrorCode.InvalidTypesForOp;
    public bool HasErrorInvalidArguments => ErrorCode == DslErrorCode.InvalidArguments;

    // Note: We can't have any unquoted text DSL comments here because they'll be included
    // as part of the DSL function names when DSL DataType Functions are parsed by the engine.
    private string DebuggerDisplay =>
      $"{this.GetType().Name}: Value: {(this.value.HasValue ? this.value.ToString() : "null")} Error: {this.error}";

    public DslBoolean(Boolean value)
    {
      this.value = value;
      error = null;
    }

    public DslBoolean(Boolean? value)
    {
      this.value = value;
      error = null;
    }

    /// <summary>
    /// A decimal error is passed on unchanged and a null decimal gives null; for example 0.5
    /// becomes true and 0 becomes false.
    /// </summary>
    public DslBoolean(DslDecimal v)
    {
      if (v.HasError)
      {
        value = null;
        error = v.Error;
      }
      else if (v.HasValue)
      {
        // We follow the Microsoft Excel convention of 0.0 being false and all other numbers being true.
        value = v.Value.Value != 0.0M;
        error = null;
      }
      else
      {
        value = null;
        error = null;
      }
    }

    public DslBoolean(DslString v)
    {
      if (v.HasError)
      {
        value = null;
        error = v.Error;
      }
      else if (v.HasValue)
      {
        // Input is trimmed and lower-cased first, so ' Yes ' matches 'yes' and becomes true, and
        // numeric text is parsed by Decimal.TryParse under the current culture.
        var lowerValue = v.Value.Trim().ToLowerInvariant();
        var result = Decimal.TryParse(lowerValue, out var parsedValue);
        // The true branch is tested first: '2' parses to a nonzero number and gives true, while
        // '0.0' falls through to the false branch.
        if (lowerValue == "true" || lowerValue == "yes" || (result && parsedValue != 0.0m))
        {
          value = true;
          error = null;
        }
        else if (lowerValue.Length == 0 || lowerValue == "false" || lowerValue == "no" || (result && parsedValue == 0.0M))
        {
          value = false;
          error = null;
        }
        else
        {
          // Any other text does not match these branches and becomes an
          // InvalidTypesForOp error.
          value = null;
          error = new DslError(DslErrorCode.InvalidTypesForOp, $"Could not convert the value '{v}' to a true/false value.");
        }
      }
      else
      {
        value = null;
        error = null;
      }
    }

    public DslBoolean(QuasaRia.Core.Data.Variant v)
    {
      // The Variant error is mapped by ErrorCodeFromVariant, which throws
      // ArgumentOutOfRangeException if none of its four known error flags is set.
      if (v.HasError)
      {
        value = null;
        error = new DslError(v.ErrorCodeFromVariant(), "No further error information available.");
      }
      else if (v.HasValue)
      {
        // Any exception from the conversion is caught and kept as the inner exception of an
        // InvalidTypesForOp error instead of being thrown.
        try
        {
          value = v.GetValueAsBoolean();
          error = null;
        }
        catch (Exception ex)
        {
          value = null;
          error = new DslError(DslErrorCode.InvalidTypesForOp, $"Could not convert the value '{v}' to a true/false value.", ex);
        }
      }
      else
      {
        value = null;
        error = null;
      }
    }

    public DslBoolean(DslError error)
    {
      value = null;
      this.error = error;
    }

    /// <summary>
    /// Null maps to DslString.Null, a value to bool text such as 'True', and an error is carried
    /// into the DslString.
    /// </summary>
    public DslString ToDslString()
    {
      if (!HasError)
      {
        if (!HasValue)
        {
          return DslString.Null;
        }
        else
        {
          return new DslString(value.ToString());
        }
      }
      else
      {
        return new DslString(error);
      }
    }

    /// <summary>
    /// Null gives an empty string and true gives 'True'; every error renders as the same '#ERROR'
    /// text as DslDataTypeHelper.DslDataTypeErrorToString.
    /// </summary>
    public override string ToString()
    {
      if (!HasError)
      {
        if (!this.value.HasValue)
        {
          return String.Empty;
        }
        else
        {
          return this.value.ToString();
        }
      }
      else
      {
        // Note: When updating this, don't forget to sync this up with
        // DslDataTypeHelper.DslDataTypeErrorToString!!!
        return "#ERROR";
      }
    }

    /// <summary>
    /// Logic And
    /// </summary>
    public static DslBoolean LogicalAnd(params DslBoolean[] args)
    {
      // Errors are checked before values, and the error of the first failing argument in order is
      // the one returned.
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), args.Select(a=>a.Error).ToArray()))
      {
        return errorResult;
      }
      // Null arguments are ignored: And(true, null) is true, while all-null or no arguments give
      // Null.
      var enumerable = args.Where(a => a.HasValue).Select(a => a.Value.Value);
      if (enumerable.Any())
      {
        return new DslBoolean(enumerable.All(v => v));
      } 
      else
      {
        return Null;
      }
    }

    /// <summary>
    /// Logic Or
    /// </summary>
    public static DslBoolean LogicalOr(params DslBoolean[] args)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), args.Select(a => a.Error).ToArray()))
      {
        return errorResult;
      }
      // As in And, nulls are skipped, so Or(false, null) is false rather than null.
      var enumerable = args.Where(a => a.HasValue).Select(a => a.Value.Value);
      if (enumerable.Any())
      {
        return new DslBoolean(enumerable.Any(v => v));
      }
      else
      {
        return Null;
      }
    }

    /// <summary>
    /// Logic Exclusive Or
    /// </summary>
    public static DslBoolean LogicalXor(params DslBoolean[] args)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), args.Select(a => a.Error).ToArray()))
      {
        return errorResult;
      }
      var enumerable = args.Where(a => a.HasValue).Select(a => a.Value.Value);
      if (enumerable.Any())
      {
        // The result is true when the count of true values is odd: Xor(true, true, true) counts 3,
        // and 3 % 2 is 1, so it is true.
        return new DslBoolean((enumerable.Count(v => v) % 2) == 1);
      }
      else
      {
        return Null;
      }
    }

    /// <summary>
    /// Logic Not
    /// </summary>
    public DslBoolean LogicalNot()
    {
      // An error instance is returned as is, keeping its error; null stays null.
      if (!HasError)
      {
        if (!HasValue)
        {
          return Null;
        }
        else
        {
          return new DslBoolean(!this.value.Value);
        }
      }
      else
      {
        return this;
      }
    }

    /// <summary>
    /// CompareTo returns -1 if this less then other, 0 if the same, 1 if greater.
    /// Use the relational comparison operators for an easier way of returning booleans.
    /// </summary>
    public int CompareTo(DslBoolean other)
    {
      // HasValue is false for errors, so an error compares like null: equal to null and below any
      // value. The bool ordering puts false before true.
      if (other.HasValue)
      {
        if (HasValue)
        {
          return this.value.Value.CompareTo(other.value.Value);
        }
        else
        {
          // Null sorts before any value.
          return -1;
        }
      }
      else
      {
        // Any value sorts after null.
        return HasValue ? 1 : 0;
      }
    }

    /// <summary>
    /// The operators return DslBoolean so that an operand error can be returned; when both operands
    /// have errors, the first operand's error wins.
    /// </summary>
    public static DslBoolean operator <(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }

      // Because null sorts below values, Null < False gives True.
      return new DslBoolean(first.CompareTo(second) < 0);
    }

    public static DslBoolean operator >(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }

      return new DslBoolean(first.CompareTo(second) > 0);
    }

    public static DslBoolean operator <=(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }

      return new DslBoolean(first.CompareTo(second) <= 0);
    }

    public static DslBoolean operator >=(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }

      return new DslBoolean(first.CompareTo(second) >= 0);
    }

    /// <summary>
    /// Two nulls compare equal, so Null == Null gives True, not Null.
    /// </summary>
    public static DslBoolean operator ==(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }
      return new DslBoolean(first.CompareTo(second) == 0);
    }

    public static DslBoolean operator !=(DslBoolean first, DslBoolean second)
    {
      if (DslDataTypeHelper.CheckForError(out DslBoolean errorResult, e => new DslBoolean(e), first.Error, second.Error))
      {
        return errorResult;
      }
      return new DslBoolean(first.CompareTo(second) != 0);
    }

    #region Object and IEquatable overrides.  
    /// <summary>
    /// Objects that are not DslBoolean, and a null obj, are not equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Unlike ==, this returns a plain bool with no error propagation, so an error instance
      // equals Null.
      return obj is DslBoolean other && this.CompareTo(other) == 0;
    }

    public bool Equals(DslBoolean other)
    {
      return this.CompareTo(other) == 0;
    }

    /// <summary>
    /// Null and error states both hash to 0, which fits Equals treating them as equal.
    /// </summary>
    public override int GetHashCode()
    {
      if (!HasValue)
      {
        return 0;
      }
      else
      {
        return value.Value.GetHashCode();
      }
    }
    #endregion
  }
}
