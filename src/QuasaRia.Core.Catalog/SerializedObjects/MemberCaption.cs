/*
 * Names the code column and an optional caption column for dimension members. Reset does nothing,
 * and Clone is a shallow copy of two strings.
 */
using System;
using System.Xml.Serialization;

namespace QuasaRia.Core.Catalog.SerializedObjects
{
    [XmlType(
        Namespace = CatalogXmlNavigator.XmlNamespace)]
    public class MemberCaption : CatalogObject, ICloneable
    {
        [XmlAttribute(AttributeName = "codeColumn")]
        public string CodeColumn { get; set; }

        [XmlAttribute(AttributeName = "captionColumn")]
        public string CaptionColumn { get; set; }

        /// <summary>
        /// False when the caption column is blank or equals the code column; e.g. "Id" and "Id"
        /// gives false, "Id" and "Name" gives true.
        /// </summary>
        [XmlIgnore]
        public bool HasMemberCaptions => !string.IsNullOrWhiteSpace(CaptionColumn) && (CodeColumn != CaptionColumn);

        public override void ResetNonPersistables(ICatalogProvider catalogProvider, object state)
        {
        }

        public object Clone() => MemberwiseClone();
    }
}
