namespace QuasaRia.Core.Data
{
    /// <summary>
    /// An entity that lives in a database schema.
    /// </summary>
    public interface IHasSchema
    {
        string Schema { get; }
    }
}
