/*
 * Dictionary that Json.NET writes as a JSON array of key/value pair objects, because of the
 * JsonArray attribute.
 */
namespace QuasaRia.Core.Collections.Dictionaries
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Newtonsoft.Json;

	[JsonArray]
	public class JsonSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializable
	{
		public JsonSerializableDictionary()
		{

		}

		public JsonSerializableDictionary(IDictionary<TKey, TValue> other)
			: base(other)
		{

		}
	}
}
