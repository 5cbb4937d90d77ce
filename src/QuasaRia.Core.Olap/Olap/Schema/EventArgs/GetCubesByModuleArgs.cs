/*
 * Schema event that groups cubes by module; handlers add names and captions to the Result
 * collection, which is created up front.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Olap.Schema.Modules;

namespace QuasaRia.Core.Olap.Schema.EventArgs
{
    public class GetCubesByModuleArgs : SchemaInterceptorEventArgs
    {
        public MultiValueDictionary<Module, NameAndCaption> Result { get; } =
            new MultiValueDictionary<Module, NameAndCaption>();
    }
}
