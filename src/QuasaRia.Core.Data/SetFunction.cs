namespace QuasaRia.Core.Data
{
    /// <summary>
    /// Aggregates passed to AggregateColumn; None is a measure with no aggregator.
    /// </summary>
    public enum SetFunction
    {
        Sum, Count, None, Max
    }
}
