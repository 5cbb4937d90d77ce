using System.Collections.Generic;

namespace QuasaRia.Core.Data
{
    /// <summary>
    /// A table or view whose columns are cached in the repository.
    /// </summary>
    public interface IEntity
    {
        string Name { get; }

        IEnumerable<IColumn> Columns { get; }
    }
}
