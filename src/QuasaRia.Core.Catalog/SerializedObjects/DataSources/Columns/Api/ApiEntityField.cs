/*
 * Column subtype for API entities that adds two serialized string attributes, stored as
 * selectSyntax and resultPath.
 */
using System.Diagnostics;
using System.Xml.Serialization;
namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api
{
    [XmlType(Namespace = "http://www.quasaria.uk/Catalog")]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class ApiEntityField : Column
    {
        /// <summary>
        /// Null unless set, in which case XmlSerializer omits the attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "selectSyntax")]
        public string SelectClauseSyntax { get; set; }

        [XmlAttribute(AttributeName = "resultPath")]
        public string ResultPath { get; set; }
    }
}
