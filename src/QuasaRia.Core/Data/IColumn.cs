namespace QuasaRia.Core.Data
{
    /// <summary>
    /// A column of an <see cref="IEntity"/>.
    /// </summary>
    public interface IColumn
    {
    }
}
