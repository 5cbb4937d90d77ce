/*
 * Extension methods for walking an API JSON result: the Data, records and pageData properties,
 * plus limit, offset and total read as nullable integers.
 */
using Newtonsoft.Json.Linq;
using System;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.ResultParsers
{
	public static class ApiResultParser
	{
		public static JToken Data(this JToken token)
		{
			return token["Data"];
		}

		public static JArray Records(this JToken token)
		{
			// Returns null when "records" is missing; a value that is not an array fails the cast
			// with InvalidCastException.
			return (JArray) token["records"];
		}

		public static JToken PageData(this JToken token)
		{
			return token["pageData"];
		}

		public static int? Limit(this JToken pageData)
		{
			return ExtractIntValue(pageData, "limit");
		}

		public static int? Offset(this JToken pageData)
		{
			return ExtractIntValue(pageData, "offset");
		}
		
		public static int? Total(this JToken pageData)
		{
			return ExtractIntValue(pageData, "total");
		}

		/// <summary>
		/// Gives null for a null pageData, a missing key or text that is not an Int32; for example,
		/// "25" gives 25 and "25.5" gives null.
		/// </summary>
		private static int? ExtractIntValue(JToken pageData, string tokenName)
		{
			int? val = null;
			var token = pageData?[tokenName];

			if (token != null)
			{
				if (Int32.TryParse(token.ToString(), out var total))
				{
					val = total;
				}
			}

			return val;
		}
	}
}
