using System;

namespace QuasaRia.Core.GenericModels
{
    /// <summary>
    /// The name and id of a repository item.
    /// </summary>
    public class NameAndId
    {
        public string Name { get; set; }

        public Guid Id { get; set; }
    }
}
