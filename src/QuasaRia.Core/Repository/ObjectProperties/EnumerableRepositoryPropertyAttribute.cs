using System;

namespace QuasaRia.Core.Repository.ObjectProperties
{
    /// <summary>
    /// An attribute that indicates a QuasaRia repository object property should be stored as a single repository property with comma-separated values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class EnumerableRepositoryPropertyAttribute : RepositoryPropertyAttribute
    {
        /// <summary>
        /// Creates a new QuasaRia repository property attribute.
        /// </summary>
        /// <param name="propertyName">Name of this repository property.</param>
        public EnumerableRepositoryPropertyAttribute(string propertyName) : base(propertyName) { }
    }
}
