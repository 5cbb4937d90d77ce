using System;

namespace QuasaRia.Core.Data
{
    /// <summary>
    /// A source of data (database connection, API data source) as the repositories and error
    /// handlers see it.
    /// </summary>
    public interface IDataSource : IDisposable
    {
        string Name { get; }
    }
}
