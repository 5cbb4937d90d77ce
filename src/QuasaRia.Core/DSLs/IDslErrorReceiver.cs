namespace QuasaRia.Core.DSLs
{
    /// <summary>
    /// Receives the error (or null) of an evaluated DSL value.
    /// </summary>
    public interface IDslErrorReceiver
    {
        void SetDslError(DslError error);
    }
}
