using System;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// An object stored in the repository.
    /// </summary>
    public interface IRepositoryObject
    {
        Guid Id { get; set; }

        string Name { get; set; }
    }
}
