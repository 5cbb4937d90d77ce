/*
 * Memberless subtype of ApiEntityField that inherits the selectSyntax and resultPath attributes
 * unchanged.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.GenericClasses;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class ApiEntityMultiValueField : ApiEntityField
    {
    }
}
