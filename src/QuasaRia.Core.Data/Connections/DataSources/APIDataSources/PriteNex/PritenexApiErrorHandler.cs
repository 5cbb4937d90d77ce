/*
 * Turns a failed API HTTP response into a typed exception, and every public overload ends by
 * throwing. The async ThrowError reads the response into an HttpRequestResponse and passes it to
 * DeserializeErrors. That method builds an error collection from a 504 status, a JSON body or an
 * HTML page title, then drops entries with no code. The first entry whose code is known picks a
 * specific exception. Otherwise ThrowPritenexApiErrorException throws a generic exception listing
 * every remaining error.
 */
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex.Errors;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Web;
using Newtonsoft.Json;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex
{
	public static class PritenexApiErrorHandler
	{
		/// <summary>
		/// Code given to errors built here from a JSON parse failure or an HTML title; no switch
		/// case matches it, so those errors reach the generic exception.
		/// </summary>
		private const string FCErrorCode = "FC_ERROR_CODE";
		private const string AggregateRecordLimit = "AGGREGATE_RECORD_LIMIT";
		private const string MultiFactorRequiredErrorCode = "MULTI_FACTOR_REQUIRED";
		private const string InvalidCredentialsErrorCode = "BAD_USER_CREDENTIALS";
		private const string CannotSelectLookupColumnErrorCode = "TABLELOOKUP_RELATED_FIELDS_MUST_BE_PRIM_SEC_LOOKUP_FIELDS";
		private const string JoinCollapseError = "JOIN_COLLAPSE_ERROR";
		private const string InefficientQueryCancelled = "INEFFICIENT_QUERY_CANCELLED";
		private const string NotAuthorizedToRead = "NOT_AUTHORIZED_TO_READ";
		/// <summary>
		/// Not a code sent by the API: DeserializeErrors adds it itself for an HTTP 504 so that the
		/// switch can route timeouts.
		/// </summary>
		private const string GatewayTimeout = "GatewayTimeout";

		/// <summary>
		/// Throws a plain PritenexException under the data source's name.
		/// </summary>
		public static void ThrowError(IDataSource dataSource, string message)
		{
			ThrowError(dataSource.Name, message);
		}

		public static void ThrowError(string dataSourceName, string message)
		{
			throw new Errors.PritenexException(message, dataSourceName);
		}
		
		public static async Task ThrowError(IDataSource dataSource, HttpResponseMessage apiResponse, string requestBody)
		{
			// The request body travels with the response, so each exception below can report both
			// sides of the call.
			HttpRequestResponse requestResponse = await HttpRequestResponse.Create(apiResponse, requestBody);
			var pritenexErrors = DeserializeErrors(requestResponse);

			// Collection order decides: the first entry with a known code throws, and any later
			// entries are never examined. Entries with unknown codes are skipped.
			foreach (PritenexApiError error in pritenexErrors.ErrorMessages)
			{
				string message = $"{error.ErrorCode} - {error.ErrorDescription}";

				switch (error.ErrorCode)
				{
					// This exception does not receive the combined code-and-description message.
					case AggregateRecordLimit:
						throw new PritenexTooManyRecordsRequestedException(dataSource.Name, requestResponse);

					case MultiFactorRequiredErrorCode:
						throw new PritenexMultiFactorAuthenticationRequiredException(message, dataSource.Name,
							requestResponse);

					case InvalidCredentialsErrorCode:
						throw new PritenexInvalidCredentialsException(message, dataSource.Name,
							requestResponse);

					case CannotSelectLookupColumnErrorCode:
						throw new PritenexCannotSelectColumnException(message, dataSource.Name,
							requestResponse);

					// Three codes share one exception, which takes the whole data source rather
					// than only its name. A 504 response always lands here, because
					// DeserializeErrors returns only the synthetic GatewayTimeout entry for it.
					case JoinCollapseError:
					case InefficientQueryCancelled:
					case GatewayTimeout:
						throw new PritenexApiTooLargeQueryException(dataSource, requestResponse);

					case NotAuthorizedToRead:
						throw new PritenexReadPermissionException(message, dataSource.Name,
							requestResponse);
				}
			}

			// Reached when the collection is empty or none of its codes matched.
			ThrowPritenexApiErrorException(dataSource.Name, pritenexErrors, requestResponse);
		}

		private static void ThrowPritenexApiErrorException(string dataSourceName, PritenexApiErrorCollection errors,
			HttpRequestResponse requestResponse)
		{
			var exceptionMessage = "An error occurred while calling the Pritenex API.";
			// With no entries the message is only the fixed sentence; otherwise each "code -
			// description" pair goes on its own line after it.
			if (errors.ErrorMessages.Any())
			{
				var errorOutput =
					errors.ErrorMessages.Select(e => $"{e.ErrorCode} - {e.ErrorDescription}")
						.JoinNonNullOrWhitespace(System.Environment.NewLine);
				exceptionMessage += $"{System.Environment.NewLine}{errorOutput}{System.Environment.NewLine}";
			}

			throw new PritenexApiErrorException(exceptionMessage, dataSourceName, requestResponse);
		}

		private static PritenexApiErrorCollection DeserializeErrors(HttpRequestResponse requestResponse)
		{
			var pritenexApiErrorCollection = new PritenexApiErrorCollection();

			// A 504 returns before the body is read, so gateway content never becomes an API
			// error.
			if (requestResponse.ResponseStatus == HttpStatusCode.GatewayTimeout)
			{
				pritenexApiErrorCollection.ErrorMessages.Add(new PritenexApiError()
				{
					ErrorCode = GatewayTimeout,
					ErrorDescription = "A Gateway Timeout (HTTP Status 504) occurred."
				});
				return pritenexApiErrorCollection;
			}
			
			// Without content the collection stays empty, which later yields the generic
			// exception.
			if (requestResponse.HasResponseContent)
			{
				// Lower-casing plus Contains lets both "Application/JSON" and
				// "application/problem+json" take the JSON branch.
				var mediaType = requestResponse.ResponseContentType.MediaType.ToLowerInvariant();
				if (mediaType.Contains("json"))
				{
					try
					{
						pritenexApiErrorCollection =
							JsonConvert.DeserializeObject<PritenexApiErrorCollection>(requestResponse.ResponseContent);
					}
					catch (JsonReaderException jre)
					{
						var errorMessage = $"An error occurred while deserializing the PriteNexApiErrorCollection.  Content: {requestResponse.ResponseContent}";
						IocContainer.Instance.Get<IOldLogger>().Error<PritenexApiDataSource>(errorMessage, jre);
						pritenexApiErrorCollection.ErrorMessages.Add(new PritenexApiError()
						{
							ErrorCode = FCErrorCode,
							ErrorDescription = errorMessage
						});
					}
				}
				else if (mediaType.Contains("html"))
				{
					// Takes the text between title tags, ignoring case and leading whitespace. For
					// example, "<title> 502 Bad Gateway</title>" gives "502 Bad Gateway". With no
					// match, Value is empty and nothing is added.
					var title = Regex.Match(requestResponse.ResponseContent, @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", RegexOptions.IgnoreCase).Groups["Title"]?.Value;
					if (!string.IsNullOrWhiteSpace(title))
					{
						pritenexApiErrorCollection.ErrorMessages.Add(new PritenexApiError()
						{
							ErrorCode = FCErrorCode,
							ErrorDescription = title
						});
					}
				}
				
				// Runs for every content type, so the switch and the message only see entries that
				// carry a code.
				RemoveNullErrorMessages(pritenexApiErrorCollection);
			}

			return pritenexApiErrorCollection;
		}

		/// <summary>
		/// Removes null entries and entries whose code is null or empty.
		/// </summary>
		private static void RemoveNullErrorMessages(PritenexApiErrorCollection pritenexApiErrorCollection)
		{
			if (pritenexApiErrorCollection.ErrorMessages.Any())
			{
				// ToList takes a snapshot, because removing from the list while enumerating it
				// directly would throw.
				foreach (PritenexApiError error in pritenexApiErrorCollection.ErrorMessages.ToList())
				{
					if (string.IsNullOrEmpty(error?.ErrorCode))
					{
						pritenexApiErrorCollection.ErrorMessages.Remove(error);
					}
				}
			}
		}
	}
}
