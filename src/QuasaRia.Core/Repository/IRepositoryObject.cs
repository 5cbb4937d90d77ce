using System;
using QuasaRia.Core.CommonInterfaces;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// An object stored in the repository.
    /// </summary>
    public interface IRepositoryObject : INameable
    {
        Guid Id { get; set; }

        new string Name { get; set; }
    }
}
