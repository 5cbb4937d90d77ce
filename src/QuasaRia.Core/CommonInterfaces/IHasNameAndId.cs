using System;

namespace QuasaRia.Core.CommonInterfaces
{
    /// <summary>
    /// An object with a name and an id.
    /// </summary>
    public interface IHasNameAndId
    {
        Guid Id { get; }

        string Name { get; }
    }
}
