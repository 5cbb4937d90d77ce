using QuasaRia.Core.Extensions;
using QuasaRia.Core.Library;
using System;
using System.Linq;

namespace QuasaRia.Core.Olap.Library
{
    /// <summary>
    /// Attribute containing information about which <see cref="LibraryObjectProvider"/> a class belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class LibraryObjectProviderAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the library object provider.
        /// </summary>
        /// <value>
        /// The library object provider.
        /// </value>
        public LibraryObjectProvider LibraryObjectProvider { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryObjectProviderAttribute"/> class.
        /// </summary>
        /// <param name="libraryObjectProvider">The library object provider.</param>
        public LibraryObjectProviderAttribute(LibraryObjectProvider libraryObjectProvider)
        {
            // AllowMultiple lets one class carry several of these, one for each provider it
            // belongs to.
            LibraryObjectProvider = libraryObjectProvider;
        }

        /// <summary>
        /// Gets an array of library object providers that a type belongs to.
        /// </summary>
        /// <remarks>Without any attribute on the type, the result holds only <see cref="LibraryObjectProvider.Unknown"/>.</remarks>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static LibraryObjectProvider[] GetLibraryObjectProviders(Type type)
        {
            // Unknown stays the result only when the type has none of these attributes; it is
            // never mixed with real providers.
            LibraryObjectProvider[] libraryObjectProviders = new[] { LibraryObjectProvider.Unknown };
            // inherit is false, matching Inherited = false, so a subclass must declare its own
            // providers.
            object[] attributes = type.GetCustomAttributes(typeof(LibraryObjectProviderAttribute), inherit: false);
            if (attributes.IsNotNullOrEmpty())
            {
                libraryObjectProviders = attributes.Cast<LibraryObjectProviderAttribute>().Select(a => a.LibraryObjectProvider).ToArray();
            }

            return libraryObjectProviders;
        }
    }
}
