using System;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// The user a repository call is made for.
    /// </summary>
    public interface IRepositoryUser
    {
        Guid Id { get; }

        string Name { get; }
    }
}
