using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;

namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
{
	//--------------------------------------------------------------------------------
	/// <summary>
	/// A json converter for reading an aging date bucketing dimension's bucket members from json
	/// into a flat list.
	/// </summary>
	//--------------------------------------------------------------------------------
	public class AgingDateBucketingDimensionMembersConverter : JsonConverter
	{
		//--------------------------------------------------------------------------------
		/// <summary>
		/// Tells whether we can read JSON.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override bool CanRead
		{
			get
			{
				return true;
			}
		} // CanRead

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Tells whether we can write JSON.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override bool CanWrite
		{
			get
			{
				// Write is turned off, so the serializer writes the list normally and this
				// converter only handles reading.
				return false;
			}
		} // CanWrite

		public override bool CanConvert(Type objectType)
		{
			// This converter only claims the exact List type, which matches the field it is
			// attached to.
			return objectType == typeof(List<AgingDateBucketMember>);
		}

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Reads JSON and converts it to an AgingDateBucketingDimension member collection.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
				JsonSerializer serializer)
		{
			// Special case, if the JSON token is a null, we don't try to cast it.
			if (reader.TokenType == JsonToken.Null)
			{
				// A JSON null returns null, which replaces the initialized list on the dimension,
				// so later code that uses members can fail on null.
				return null;
			}
            
			// The data is read as an array of AgingDateBucketMember and copied into a new list, so
			// any existing list is ignored and not reused.
			return new List<AgingDateBucketMember>((AgingDateBucketMember[]) serializer.Deserialize(reader, typeof (AgingDateBucketMember[])));
		} // ReadJson()

		//--------------------------------------------------------------------------------
		/// <summary>
		/// Writing is not supported.
		/// </summary>
		//--------------------------------------------------------------------------------
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// This is never reached because CanWrite is false.
			throw new NotSupportedException();
		} // WriteJson()
	} // public class AgingDateBucketingDimensionMembersConverter

} // namespace QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates
