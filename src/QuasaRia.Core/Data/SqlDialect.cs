namespace QuasaRia.Core.Data
{
    /// <summary>
    /// The SQL dialect an expression is written in; Generic is the catch-all used when a dialect has none.
    /// </summary>
    public enum SqlDialect
    {
        Generic = 0,
        TSql,
        Standard,
        Native,
        SqlLite,
        Hana
    }
}
