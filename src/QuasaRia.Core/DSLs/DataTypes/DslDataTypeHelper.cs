using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.DSLs.DataTypes
{
  /// <summary>
  /// A set of functions to give us some commonality between our specifc
  /// DSL Data Type classes.
  /// </summary>
  public static class DslDataTypeHelper
  {
    /// <summary>
    /// Resolves the static object.Equals(object, object), the fallback for types without == or
    /// IEquatable.
    /// </summary>
    static readonly MethodInfo objectEqualsMethod = typeof(object).GetMethod("Equals", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(object), typeof(object) }, null);

    /// <summary>
    /// Must stay in step with the "#ERROR" text returned by DslBoolean.ToString.
    /// </summary>
    internal const string DslDataTypeErrorToString = "#ERROR";

    #region Conversions

    /// <summary>
    /// Since our session cache (stored session state) can only handle a 
    /// limited number of .NET built in datatypes, we use this helper function
    /// to convert the result of a dsl calculation (MemberFormula) to the appropriate Variant value,
    /// including the Variant error state if the calculation resulted in an error.
    /// </summary>
    public static Variant DslDataTypeToVariant(IDslDataType dslDataType, IDslErrorReceiver errorReceiver)
    {
      if (errorReceiver != null)
      {
        // The receiver gets the error even when it is null, which lets the receiver clear a
        // previous error.
        errorReceiver.SetDslError(dslDataType.Error);
      }

      if (!dslDataType.HasError)
      {
        if (!dslDataType.HasValue)
        {
          return Variant.Null;
        } 
        else
        {
          // Dynamic dispatch picks the Variant constructor matching the value's runtime type.
          return new Variant(dslDataType.DynamicValue);
        }
      }
      else
      {
        // Error codes without a Variant equivalent, including None, throw inside
        // DslErrorToVariant.
        return DslErrorToVariant(dslDataType.Error.ErrorCode);
      }
    }

    /// <summary>
    /// This method converts from QuasaRia DataType variant type enums to the
    /// equivalent Dsl DataType classes.  This can be useful when you cannot
    /// know what your data type is at compile time.
    /// </summary>
    public static Type VariantTypeToDslDataType(VariantType variantType)
    {
      switch (variantType)
      {
        case VariantType.String:
          return typeof(DslString);
        case VariantType.Integer:
        // All numeric Variant kinds map to DslDecimal, so converting back yields Decimal, not
        // Integer or Double.
        case VariantType.Decimal:
        case VariantType.Double:
          return typeof(DslDecimal);
        case VariantType.Date:
        case VariantType.DateTime:
          return typeof(DslDateTime);
        case VariantType.Boolean:
          return typeof(DslBoolean);

        default:
          throw new ArgumentOutOfRangeException($"Can't convert from VariantType '{variantType}' to a DslDataType.");
      }
    }

    /// <summary>
    /// This method converts from Dsl DataType classes to the equivalent
    /// QuasaRia DataType variant type enums.
    /// </summary>
    public static VariantType DslDataTypeToVariantType(Type dslDataType)
    {
      if (dslDataType == typeof(DslString))
      {
        return VariantType.String;
      }
      else if (dslDataType == typeof(DslDecimal))
      {
        return VariantType.Decimal;
      }
      else if (dslDataType == typeof(DslDateTime))
      {
        // DslDateTime maps back to Date, so a DateTime round trip does not return DateTime.
        return VariantType.Date;
      }
      else if (dslDataType == typeof(DslBoolean))
      {
        return VariantType.Boolean;
      }

      throw new ArgumentOutOfRangeException("Can't convert from DslDataType '" + dslDataType.FullName + "' to a VariantType.");
    }

    /// <summary>
    /// This method returns an instance of an IDslDataType set to null,
    /// bound to the passed in variant DataType.  This is useful when
    /// you have situations where data is missing and you need to assume
    /// the null.
    /// </summary>
    public static IDslDataType VariantTypeToNullDslDataType(VariantType variantType)
    {
      switch (variantType)
      {
        case VariantType.String:
          return DslString.Null;
        case VariantType.Integer:
        case VariantType.Decimal:
        case VariantType.Double:
          return DslDecimal.Null;
        case VariantType.Date:
        case VariantType.DateTime:
          return DslDateTime.Null;
        case VariantType.Boolean:
          return DslBoolean.Null;

        default:
          throw new ArgumentOutOfRangeException($"Calculations referencing dimensions with data type '{variantType}' are not supported.");
      }
    }

    /// <summary>
    /// This method takes a variant, and the expected variant data type, and converts it
    /// to a DSL data type, with extra DSL data type information.
    /// </summary>
    public static IDslDataType VariantToDslDataType(VariantType variantType, Variant variant)
    {
      switch (variantType)
      {
        case VariantType.String:
          return new DslString(variant);
        case VariantType.Integer:
        case VariantType.Decimal:
        case VariantType.Double:
          return new DslDecimal(variant);
        case VariantType.Date:
        case VariantType.DateTime:
          return new DslDateTime(variant);
        case VariantType.Boolean:
          return new DslBoolean(variant);

        default:
          throw new ArgumentOutOfRangeException($"Calculations referencing dimensions with data type '{variant.DataType}' are not supported.");
      }
    }
    #endregion

    /// <summary>
    /// This method lets us handle == not using C#'s operator if a supplied
    /// type doesn't have Equals and == defined for it.
    /// </summary>
    public static Expression EqualityExpression(Expression left, Expression right)
    {
      Expression binaryExpression = null;

      // A user-defined == is preferred. DslBoolean's == returns DslBoolean, so the resulting
      // expression is not of type bool.
      var equalityMethod = left.Type.GetMethod("op_Equality", BindingFlags.Public | BindingFlags.Static);                         
      if(equalityMethod != null)
      {
        binaryExpression = Expression.Equal(left, right);
      }            
      else
      {
        // The first IEquatable<> found is used, with right passed as the argument. right must
        // match that interface's type argument.
        var equatableInterface = left.Type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEquatable<>));
        if (equatableInterface != null)
        {
          equalityMethod = equatableInterface.GetMethod("Equals");
          binaryExpression = Expression.Call(left, equalityMethod, right);
        }
        else
        {
          // object.Equals takes object parameters, so value-type operands must already be
          // converted to object for Expression.Call to accept them.
          binaryExpression = Expression.Call(objectEqualsMethod, left, right);
        }
      }

      return binaryExpression;
    }

    /// <summary>
    /// This helper method gives us a uniform way of dealing with Dsl DataTypes, for showing their names in various
    /// error messages.
    /// </summary>
    public static string DisplayName(Type type)
    {
      if (type == typeof(DslString))
      {
        return "text string";
      }
      else if (type == typeof(DslDecimal))
      {
        return "number";
      }
      else if (type == typeof(DslDateTime))
      {
        return "date";
      }
      else if (type == typeof(DslBoolean))
      {
        return "logical value";
      }
      else
      {
        // Types other than the four DSL types fall back to the DisplayName extension.
        return type.DisplayName();
      }
    }    

    /// <summary>
    /// Maps the error state of a variant to the equivalent DSL error code.
    /// </summary>
    internal static DslErrorCode ErrorCodeFromVariant(this Variant v)
    {
      if (!v.HasError)
      {
        return DslErrorCode.None;
      }
      else if (v.HasErrorDivisionByZero)
      {
        return DslErrorCode.DivideByZero;
      }
      else if (v.HasErrorOutOfRange)
      {
        return DslErrorCode.OutOfRange;
      }
      else if (v.HasErrorInvalidTypesForOperation)
      {
        return DslErrorCode.InvalidTypesForOp;
      }
      else if (v.HasErrorInvalidArguments)
      {
        return DslErrorCode.InvalidArguments;
      }

      // A variant error with no matching flag throws rather than being reported as None.
      throw new ArgumentOutOfRangeException($"Don't know how to map Variant error code to DslDataTypeErrorCode.");
    }

    /// <summary>
    /// Utility function to abstract checking our data types for error values, and return either the default
    /// or the error boxed in the requested DslDataType via lambda.
    /// </summary>
    internal static bool CheckForError<T>(out T errorResult, Func<DslError, T> newFunc, params DslError[] errors) where T:IDslDataType
    {
      // Only the first real error is used, in argument order. Null entries and entries with code
      // None are skipped.
      var firstError = errors.FirstOrDefault(e => (e != null) && (e.ErrorCode != DslErrorCode.None));
      // With no error, errorResult is default(T), and callers must rely on the return value
      // instead.
      errorResult = (firstError != null) ? newFunc(firstError) : default;

      return (firstError != null);
    }

    /// <summary>
    /// This private function handles translating our error states to variant error state. 
    /// </summary>
    private static Variant DslErrorToVariant(DslErrorCode error)
    {
      switch (error)
      {
        case DslErrorCode.DivideByZero:
          return Variant.DivideByZero;
        case DslErrorCode.OutOfRange:
          return Variant.OutOfRange;
        case DslErrorCode.InvalidTypesForOp:
          return Variant.InvalidTypesForOp;
        case DslErrorCode.InvalidArguments:
          return Variant.InvalidArguments;
        default:
          throw new ArgumentOutOfRangeException($"Don't know how to map DslDataTypeErrorCode {error} to a Variant.");
      }
    }
  }
}
