using QuasaRia.Core.DSLs.DataTypes;

namespace QuasaRia.Core.DSLs
{
    /// <summary>
    /// A DSL value: either empty, a value, or an error, which is checked before the value.
    /// </summary>
    public interface IDslDataType
    {
        bool HasError { get; }

        bool HasValue { get; }

        DslError Error { get; }

        DslErrorCode ErrorCode { get; }

        /// <summary>
        /// The value as a dynamic object of its own type.
        /// </summary>
        dynamic DynamicValue { get; }

        DslString ToDslString();
    }
}
