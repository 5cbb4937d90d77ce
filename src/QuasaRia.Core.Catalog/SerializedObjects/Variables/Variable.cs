/*
 * Describes a cube variable read from XML: its name, caption, data type, control type, two flags
 * and its list of selectable values.
 */
using QuasaRia.Core.Controls;
using QuasaRia.Core.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects.Variables
{
    [XmlRoot(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    [DebuggerDisplay("Name = {Name}, Caption = {Caption}")]
    public class Variable
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// A missing attribute leaves this false, so a variable allows only one selected value
        /// unless the XML says otherwise.
        /// </summary>
        [XmlAttribute(AttributeName = "allowMultipleSelectedValues")]
        public bool AllowMultipleSelectedValues { get; set; }

        /// <summary>
        /// A missing visible attribute reads as true.
        /// </summary>
        [XmlAttribute(AttributeName = "visible")]
        public bool Visible { get; set; } = true;

        /// <summary>
        /// A missing dataType or controlType attribute leaves that property at its enum default.
        /// </summary>
        [XmlAttribute(AttributeName = "dataType")]
        public VariantType DataType { get; set; }

        [XmlAttribute(AttributeName = "controlType")]
        public ControlType ControlType { get; set; }

        /// <summary>
        /// The list starts empty, so a variable with no Values element has an empty list rather
        /// than null.
        /// </summary>
        [XmlArray(ElementName = "Values")]
        [XmlArrayItem(ElementName = "Value", Type = typeof(VariableValue))]
        public List<VariableValue> Values { get; set; } = new List<VariableValue>();
    }
}
