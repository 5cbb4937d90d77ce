/*
 * Declares two XML-serializable TypedProvider subtypes, DataDictionaryProvider and TableProvider,
 * that add no members. They differ from the base only in type identity, which the debugger display
 * shows as the full type name.
 */
using System.Xml.Serialization;
using QuasaRia.Core.Catalog.SerializedObjects.TypedProviders;
using System.Diagnostics;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.Catalog.NonSerializedObjects;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Catalog.NonSerializedObjects.TypedProviders;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataDictionary
{
    [XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("{GetType().FullName,nq}")]
    public class DataDictionaryProvider : TypedProvider
    {
    }

    [XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("{GetType().FullName,nq}")]
    public class TableProvider : TypedProvider
    {
    }
}
