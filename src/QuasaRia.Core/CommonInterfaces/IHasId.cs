using System;

namespace QuasaRia.Core.CommonInterfaces
{
    /// <summary>
    /// An object with an id.
    /// </summary>
    public interface IHasId
    {
        Guid Id { get; }
    }
}
