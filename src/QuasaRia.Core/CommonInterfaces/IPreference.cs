using System;

namespace QuasaRia.Core.CommonInterfaces
{
    /// <summary>
    /// A stored user preference.
    /// </summary>
    public interface IPreference : ICloneable
    {
        Guid Id { get; }
    }
}
