using System;
using System.Reflection;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Repository.ObjectProperties
{
    /// <summary>
    /// An attribute that indicates a QuasaRia repository object property should be stored as a single repository property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class RepositoryPropertyAttribute : Attribute
    {
        /// <summary>
        /// Name of this repository property.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// Creates a new QuasaRia repository property attribute.
        /// </summary>
        /// <param name="propertyName">Name of this repository property.</param>
        public RepositoryPropertyAttribute(string propertyName)
        {
            // A null or empty name is rejected, so every PropertyName is non-empty.
            Contract.RequiresNotNullOrEmpty(propertyName, nameof(propertyName));
            
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the <see cref="RepositoryPropertyAttribute"/> attribute for the given member, null if not present.
        /// </summary>
        /// <param name="memberInfo">Member information with which to get the <see cref="RepositoryPropertyAttribute"/> attribute from.</param>
        /// <returns><see cref="RepositoryPropertyAttribute"/> attribute for the given member, null if not present.</returns>
        public static RepositoryPropertyAttribute GetAttribute(MemberInfo memberInfo) => memberInfo.GetCustomAttribute<RepositoryPropertyAttribute>();
    }
}
