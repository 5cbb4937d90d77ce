using System.Xml.Serialization;
using QuasaRia.Core.Data;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities;

namespace QuasaRia.Core.Catalog.SerializedObjects.DataSources
{
	/// <summary>
	/// Overrides the data type of one table column.
	/// </summary>
	[XmlRoot(Namespace = "http://www.quasaria.uk/Catalog")]
	public class DataTypeMapping
	{
		[XmlAttribute(AttributeName = "table")]
		public string TableName { get; set; }

		[XmlAttribute(AttributeName = "column")]
		public string ColumnName { get; set; }

		[XmlAttribute(AttributeName = "dataType")]
		public VariantType DataType { get; set; }

		/// <summary>
		/// This is a locator to an external data type semantic, eg because this is eqivalent in purpose to a payment value, 
		/// perhaps it will need to cast into a more portable VariantType, like Double.
		/// </summary>
		[XmlAttribute(AttributeName = "planningType")]
		public string PlanningType { get; set; }
	}
}
