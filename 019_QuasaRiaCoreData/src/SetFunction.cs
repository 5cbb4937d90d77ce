namespace QuasaRia.Core.Data
{
    /// <summary>
    /// Aggregates passed to AggregateColumn.
    /// </summary>
    public enum SetFunction
    {
        Sum, Count
    }
}
