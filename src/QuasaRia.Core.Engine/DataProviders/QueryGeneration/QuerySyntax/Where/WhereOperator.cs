namespace QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where
{
    /// <summary>
    ///     A custom 'where' clause operator.
    /// </summary>
    public enum WhereOperator
    {
        Equal,
        NotEqual,
        In,
        NotIn,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }
}
