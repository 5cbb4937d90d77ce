/*
 * Names a segment provider's assembly and type through TypedProvider, and adds no members of its
 * own.
 */
using QuasaRia.Core.Catalog.SerializedObjects.TypedProviders;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Segments
{
    [XmlRoot(
       Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("{GetType().FullName,nq}")]
    public class SegmentProvider : TypedProvider
    {
    }
}
