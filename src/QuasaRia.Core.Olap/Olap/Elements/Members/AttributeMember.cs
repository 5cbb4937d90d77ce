/*
 * Normalizes an attribute member's code value to its dimension's data-source type before storing
 * it. Conversion happens only when that type differs from the value's type and the conversion
 * succeeds.
 */
namespace QuasaRia.Core.Olap.Elements.Members
{
	using Core.Data;

	using Dimensions.Attributes;

	using Newtonsoft.Json;

	[JsonObject(MemberSerialization.OptIn)]
	public class AttributeMember: Member
	{
		public override Core.Data.Variant CodeValue
		{
			get => base.CodeValue;
			set
			{
				Core.Data.Variant variant = value;

				if (Dimension is AttributeDimension attributeDimension)
				{
					System.Type dataType = attributeDimension.DataSourceDataType;

					// When the types already match or TryConvert fails, the incoming variant is
					// stored unchanged.
					if (variant.DataType.ToDotNetType() != dataType && variant.TryConvert(dataType, out object variantConverted))
					{
						variant = new Core.Data.Variant((dynamic)variantConverted);
					}
				}

				base.CodeValue = variant;
			}
		}
	}
}
