/*
 * Declares a plugin that lists library object providers, lists the objects a given provider makes
 * available, and subscribes to a set of library objects, returning library objects.
 */
using System.Collections.Generic;

using QuasaRia.Core.Library;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Calculations;

namespace QuasaRia.Core.Olap.Library
{
    public interface ILibraryClientPlugin
    {
        IEnumerable<LibraryObjectProvider> LibraryProviders { get; }
        IEnumerable<AvailableLibraryObject> AvailableLibraryObjects(LibraryObjectProvider libraryObjectProvider);
        IEnumerable<ILibraryObject> Subscribe(IEnumerable<ILibraryObject> libraryObjects);      
    }
}
