/*
 * Memberless ApiEntityField subtype that component fields derive from; it adds only its own XML
 * type identity.
 */
using QuasaRia.Core.Data.Entities;
using System.Diagnostics;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]

    public class ApiComponentField : ApiEntityField
    {

    }
}
