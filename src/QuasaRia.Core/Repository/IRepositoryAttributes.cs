using System;

namespace QuasaRia.Core.Repository
{
    /// <summary>
    /// The audit and soft-delete fields the repository keeps for objects and folders.
    /// </summary>
    public interface IRepositoryAttributes
    {
        Guid Id { get; set; }

        string Name { get; }

        bool Deleted { get; set; }

        string DeletedBy { get; set; }

        DateTime? DateDeleted { get; set; }

        string ModifiedBy { get; set; }

        DateTime DateModified { get; set; }

        int Version { get; set; }
    }
}
