namespace QuasaRia.Core.Data
{
    /// <summary>
    /// A data source whose queries are written in a SQL dialect; IHasSqlDialectHelpers reads
    /// view and calculated column expressions for that dialect.
    /// </summary>
    public interface IHasSqlDialect
    {
        SqlDialect SqlDialect { get; }
    }
}
