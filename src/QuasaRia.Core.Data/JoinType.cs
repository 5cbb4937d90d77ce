namespace QuasaRia.Core.Data
{
    /// <summary>
    /// Auto leaves the choice of join to the query builder; Unconstrained relates two tables
    /// without filtering either by the other.
    /// </summary>
    public enum JoinType
    {
        Auto,
        Left,
        Inner,
        Right,
        Full,
        Unconstrained
    }
}
