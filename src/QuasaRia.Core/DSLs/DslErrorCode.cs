namespace QuasaRia.Core.DSLs
{
    /// <summary>
    /// The kinds of error a DSL value can carry; None means the value has no error.
    /// </summary>
    public enum DslErrorCode
    {
        None = 0,
        DivideByZero,
        OutOfRange,
        InvalidTypesForOp,
        InvalidArguments
    }
}
