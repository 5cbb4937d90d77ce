namespace QuasaRia.Core.Data
{
    /// <summary>
    /// Auto leaves the choice of join to the query builder.
    /// </summary>
    public enum JoinType
    {
        Auto,
        Left,
        Inner,
        Right
            
    }
}
