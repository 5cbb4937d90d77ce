/*
 * A DataDimension under its own type name. It adds no members, so it reads and behaves as a
 * DataDimension does.
 */
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Planning
{
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}, Table = {Table}")]
    public class PlanningSubstituteDimension : DataDimension
    {

    }
}
